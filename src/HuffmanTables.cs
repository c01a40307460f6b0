/// <summary>
/// The trees of one block: one for literals and lengths, one for distances.
/// </summary>
internal sealed class HuffmanTables
{
    public HuffmanNode Literals;

    public HuffmanNode Distances;
}
