/// <summary>
/// The trees of one block: auy decodes literals and lengths, auz distances.
/// </summary>
internal sealed class HuffmanTables
{
    public HuffmanNode auy;

    public HuffmanNode auz;
}
