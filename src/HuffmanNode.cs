/// <summary>
/// A node of a decoding tree: auu marks a leaf and auv is its symbol; auw and aux are the children
/// for bit 0 and bit 1.
/// </summary>
internal sealed class HuffmanNode
{
    public bool auu;

    public int auv;

    public HuffmanNode auw;

    public HuffmanNode aux;
}
