/// <summary>
/// A node of a decoding tree; Zero and One are the children for bit 0 and bit 1.
/// </summary>
internal sealed class HuffmanNode
{
    public bool IsLeaf;

    public int Symbol;

    public HuffmanNode Zero;

    public HuffmanNode One;
}
