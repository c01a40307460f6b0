/// <summary>
/// Holds a Huffman code and its length in bits; ReadDynamicTables sets Length first.
/// </summary>
internal struct HuffmanEntry
{
    public int Code;

    public int Length;
}
