/// <summary>
/// The deflate format's constant tables (RFC 1951) and the building of decoding trees from code
/// lengths.
/// </summary>
internal static class DeflateTables
{
    /// <summary>
    /// The order in which the code-length code lengths arrive.
    /// </summary>
    internal static readonly int[] CodeLengthOrder = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

    /// <summary>
    /// Base distance and extra bits of each distance code.
    /// </summary>
    internal static readonly int[] DistanceBase = { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577 };

    internal static readonly int[] DistanceExtra = { 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13 };

    private static readonly int[] lengthBase = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };

    private static readonly int[] lengthExtra = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0 };

    /// <summary>
    /// The fixed tables.
    /// </summary>
    internal static readonly HuffmanTables Fixed = BuildTables(FromLengths(FixedLengths(288, 143, 255, 279)), FromLengths(FixedLengths(32, -1, -1, -1)));

    /// <summary>
    /// Base length and extra bits of a length symbol, 257 to 285.
    /// </summary>
    internal static void GetLength(int symbol, out int baseLength, out int extraBits)
    {
        baseLength = lengthBase[symbol - 257];
        extraBits = lengthExtra[symbol - 257];
    }

    /// <summary>
    /// Gives each entry with a length its canonical code: shorter codes first, and within one
    /// length in the order of the symbols.
    /// </summary>
    internal static void AssignCodes(HuffmanEntry[] entries)
    {
        int[] count = new int[16];
        foreach (HuffmanEntry entry in entries)
        {
            count[entry.Length]++;
        }
        count[0] = 0;
        int[] next = new int[16];
        int code = 0;
        for (int bits = 1; bits < 16; bits++)
        {
            code = (code + count[bits - 1]) << 1;
            next[bits] = code;
        }
        for (int i = 0; i < entries.Length; i++)
        {
            if (entries[i].Length > 0)
            {
                entries[i].Code = next[entries[i].Length]++;
            }
        }
    }

    internal static HuffmanEntry[] FromLengths(int[] lengths)
    {
        HuffmanEntry[] entries = new HuffmanEntry[lengths.Length];
        for (int i = 0; i < lengths.Length; i++)
        {
            entries[i].Length = lengths[i];
        }
        AssignCodes(entries);
        return entries;
    }

    /// <summary>
    /// Builds the tree that DecodeSymbol walks: a code's first bit, its most significant, is taken
    /// at the root.
    /// </summary>
    internal static HuffmanNode BuildTree(HuffmanEntry[] entries)
    {
        HuffmanNode root = new HuffmanNode();
        for (int symbol = 0; symbol < entries.Length; symbol++)
        {
            HuffmanNode node = root;
            for (int bit = entries[symbol].Length - 1; bit >= 0; bit--)
            {
                if (((entries[symbol].Code >> bit) & 1) == 1)
                {
                    node = node.One ?? (node.One = new HuffmanNode());
                }
                else
                {
                    node = node.Zero ?? (node.Zero = new HuffmanNode());
                }
            }
            if (node != root)
            {
                node.IsLeaf = true;
                node.Symbol = symbol;
            }
        }
        return root;
    }

    internal static HuffmanTables BuildTables(HuffmanEntry[] literalCodes, HuffmanEntry[] distanceCodes)
    {
        HuffmanTables tables = new HuffmanTables();
        tables.Literals = BuildTree(literalCodes);
        tables.Distances = BuildTree(distanceCodes);
        return tables;
    }

    /// <summary>
    /// Lengths 8 up to the first bound, 9 up to the second, 7 up to the third, 8 after it; with no
    /// bounds, 5 for every code.
    /// </summary>
    private static int[] FixedLengths(int count, int last8, int last9, int last7)
    {
        int[] lengths = new int[count];
        for (int i = 0; i < count; i++)
        {
            lengths[i] = last8 < 0 ? 5 : i <= last8 ? 8 : i <= last9 ? 9 : i <= last7 ? 7 : 8;
        }
        return lengths;
    }
}
