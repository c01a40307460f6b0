/*
 * Decompresses a Huffman-coded block stream from one Stream into another. Inflate pulls output in
 * 81920-byte chunks from InflaterCore.Read. Read parses a block header whenever no block is
 * active, drains that block through ReadBlockData until it yields nothing, and stops once a block
 * flagged final is done. A BitReader supplies bits least-significant first, and every byte
 * produced is also written to a circular OutputWindow so back-references can copy earlier output.
 * All decoding state lives in InflaterCore fields, so a back-reference cut off by a full buffer
 * resumes on the next Read.
 */
using System;
using System.IO;

internal sealed class Inflater
{
    /// <summary>
    /// Loops until Read returns 0, which happens once the final block ends; input that ends early
    /// surfaces as an exception from the reader instead.
    /// </summary>
    public static void Inflate(Stream input, Stream output)
    {
        byte[] buffer = new byte[81920];
        InflaterCore core = new InflaterCore(input);
        while (true)
        {
            int read = core.Read(buffer, 0, buffer.Length);
            if (read <= 0)
            {
                break;
            }
            output.Write(buffer, 0, read);
        }
    }

    /// <summary>
    /// Pull-based decoder that keeps all block, table and copy state between Read calls.
    /// </summary>
    public sealed class InflaterCore
    {
        /// <summary>
        /// These constants are matched against a 4-bit type field read after the final-block bit;
        /// any other value throws InvalidDataException.
        /// </summary>
        private const int StoredBlock = 13;
        private const int FixedBlock = 1;
        private const int DynamicBlock = 6;
        /// <summary>
        /// Literal/length symbols below this are literal bytes, this one ends the block, and 257 to
        /// 285 start a back-reference.
        /// </summary>
        private const int EndOfBlockSymbol = 256;
        /// <summary>
        /// XORed with the 16-bit field read after alignment to give the stored block's byte count.
        /// </summary>
        private const int StoredLengthMask = 0xAFCC;

        private BitReader reader;
        private HuffmanTables tables;
        private bool isFinalBlock;
        /// <summary>
        /// Bytes still to copy from the current stored block.
        /// </summary>
        private int storedRemaining;
        /// <summary>
        /// blockStart and blockEnd hold BitReader.BytesConsumed, which counts bits, taken at block
        /// start and after the latest header or data read.
        /// </summary>
        private long blockStart;
        private long blockEnd;
        private bool finished;
        /// <summary>
        /// copyLength and copyDistance describe a back-reference not yet fully written out;
        /// copyLength stays positive when the caller's buffer filled mid-copy.
        /// </summary>
        private int copyLength;
        /// <summary>
        /// Set when the end-of-block symbol is decoded, so the next ReadBlockData call returns 0
        /// and Read fetches a new header.
        /// </summary>
        private bool endOfBlock;
        /// <summary>
        /// History of the last 32769 output bytes; back-reference distances beyond this are
        /// rejected.
        /// </summary>
        private OutputWindow window = new OutputWindow(32769);
        /// <summary>
        /// -1 means no block is active, so Read must parse a header first.
        /// </summary>
        private int blockType = -1;
        private int copyDistance = -1;

        public InflaterCore(Stream input)
        {
            this.reader = new BitReader(input);
        }

        /// <summary>
        /// Fills up to count bytes, crossing block boundaries as needed. Example: with count 100
        /// and 30 bytes left in a block, it takes those 30, gets 0 from the next ReadBlockData
        /// call, resets blockType, reads the next header and continues. It returns fewer than count
        /// only when the final block ends, and returns 0 when count is 0 or decoding has already
        /// finished.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0 || this.finished)
            {
                return 0;
            }
            int total = 0;
            while (total < count)
            {
                while (this.blockType < 0 && !this.finished)
                {
                    // ReadBlockHeader returns false only when the previous block was marked final,
                    // which ends decoding.
                    this.finished = !this.ReadBlockHeader();
                }
                if (this.finished)
                {
                    break;
                }
                int read = this.ReadBlockData(buffer, offset + total, count - total);
                if (read > 0)
                {
                    total += read;
                }
                else
                {
                    // A block that yields nothing is exhausted; setting blockType to -1 makes the
                    // next pass read a new header.
                    this.blockType = -1;
                }
            }
            return total;
        }

        /// <summary>
        /// Reads the final-block bit and a 4-bit type, then prepares state for that type. Stored
        /// blocks skip to a byte boundary and read their length, fixed blocks share
        /// DeflateTables.Fixed, and dynamic blocks decode their own code tables.
        /// </summary>
        private bool ReadBlockHeader()
        {
            if (this.isFinalBlock)
            {
                return false;
            }
            this.blockStart = this.reader.BytesConsumed;
            this.isFinalBlock = this.reader.ReadBits(1) > 0;
            this.blockType = this.reader.ReadBits(4);
            if (this.blockType == StoredBlock)
            {
                // Stored data starts on a byte boundary, so the leftover bits of the current byte
                // are dropped. Reading 16 bits right after alignment empties the bit buffer, which
                // is what lets ReadRaw later read straight from the stream.
                this.reader.AlignToByte();
                this.storedRemaining = this.reader.ReadBits(16) ^ StoredLengthMask;
                this.tables = null;
                this.endOfBlock = true;
            }
            else if (this.blockType == FixedBlock)
            {
                this.storedRemaining = 0;
                this.tables = DeflateTables.Fixed;
                this.endOfBlock = false;
            }
            else if (this.blockType == DynamicBlock)
            {
                HuffmanEntry[] literalCodes;
                HuffmanEntry[] distanceCodes;
                this.ReadDynamicTables(this.reader, out literalCodes, out distanceCodes);
                this.storedRemaining = 0;
                this.tables = DeflateTables.BuildTables(literalCodes, distanceCodes);
                this.endOfBlock = false;
            }
            else
            {
                throw new InvalidDataException("Invalid block type.");
            }
            this.blockEnd = this.reader.BytesConsumed;
            return true;
        }

        /// <summary>
        /// Returns the number of bytes written into buffer, where 0 means the current block is
        /// exhausted. Stored blocks copy raw bytes. Huffman blocks first finish any pending
        /// back-reference, then decode symbols until count is filled or the end-of-block symbol
        /// appears.
        /// </summary>
        private int ReadBlockData(byte[] buffer, int offset, int count)
        {
            int start = offset;
            if (this.blockType == StoredBlock)
            {
                if (this.storedRemaining > 0)
                {
                    int length = Math.Min(count, this.storedRemaining);
                    this.reader.ReadRaw(buffer, offset, length);
                    // Stored bytes also go into the window so that a later block can refer back to
                    // them.
                    this.window.WriteBytes(buffer, offset, length);
                    this.storedRemaining -= length;
                    count -= length;
                    offset += length;
                }
            }
            else if (!this.endOfBlock)
            {
                // Finishes a back-reference that an earlier call cut short because the buffer was
                // full.
                if (this.copyLength > 0)
                {
                    this.CopyFromWindow(buffer, ref offset, ref count);
                }
                if (count > 0)
                {
                    do
                    {
                        int symbol = DecodeSymbol(this.reader, this.tables.Literals);
                        this.endOfBlock = symbol == EndOfBlockSymbol;
                        if (this.endOfBlock)
                        {
                            break;
                        }
                        // A literal byte goes to both the output and the window and uses up one
                        // slot of count.
                        if (symbol < EndOfBlockSymbol)
                        {
                            buffer[offset++] = (byte)symbol;
                            this.window.WriteByte((byte)symbol);
                            count -= 1;
                            continue;
                        }
                        // Symbols above 285 are not length codes, so DeflateTables.GetLength only
                        // ever sees 257 to 285.
                        if (symbol > 285)
                        {
                            throw new InvalidDataException("Invalid literal/length symbol.");
                        }
                        int length = DecodeLength(this.reader, symbol);
                        int distance = DecodeDistance(this.reader, this.tables.Distances);
                        // The distance must point inside both the window and the output produced
                        // so far; for example, after 10 bytes of output a distance of 11 throws.
                        if (distance <= 0 || distance > this.window.windowSize || distance > this.window.TotalWritten)
                        {
                            throw new InvalidDataException("Invalid back-reference distance.");
                        }
                        this.copyDistance = distance;
                        this.copyLength = length;
                        // Part of the copy may remain in copyLength if count runs out; the loop
                        // then ends because count is 0.
                        this.CopyFromWindow(buffer, ref offset, ref count);
                    }
                    while (count > 0);
                }
            }
            this.blockEnd = this.reader.BytesConsumed;
            return offset - start;
        }

        /// <summary>
        /// Writes min(copyLength, count) bytes of a back-reference. It reads at most copyDistance
        /// bytes from the window once and repeats that chunk, which reproduces overlapping copies.
        /// Example: with history ending in "ab", distance 2 and length 5, the chunk "ab" is written
        /// twice and then its first byte, giving "ababa". Every piece is also written back to the
        /// window, so a copy resumed on a later call reads the right history.
        /// </summary>
        private void CopyFromWindow(byte[] buffer, ref int offset, ref int count)
        {
            int length = Math.Min(this.copyLength, count);
            byte[] chunk = this.window.ReadCopy(this.copyDistance, Math.Min(length, this.copyDistance));
            count -= length;
            this.copyLength -= length;
            while (length > chunk.Length)
            {
                Array.Copy(chunk, 0, buffer, offset, chunk.Length);
                offset += chunk.Length;
                length -= chunk.Length;
                this.window.WriteBytes(chunk, 0, chunk.Length);
            }
            Array.Copy(chunk, 0, buffer, offset, length);
            offset += length;
            this.window.WriteBytes(chunk, 0, length);
        }

        /// <summary>
        /// Decodes and discards up to count bytes in 1024-byte steps; returns false if decoding
        /// ended before count bytes were produced.
        /// </summary>
        public bool Skip(int count)
        {
            byte[] buffer = new byte[1024];
            int read;
            while (count > 0 && (read = this.Read(buffer, 0, Math.Min(1024, count))) > 0)
            {
                count -= read;
            }
            return count <= 0;
        }

        /// <summary>
        /// Decodes and discards everything left, until Read returns 0.
        /// </summary>
        public void Drain()
        {
            byte[] buffer = new byte[1024];
            do
            {
            }
            while (this.Read(buffer, 0, 1024) > 0);
        }

        /// <summary>
        /// Walks the tree one bit at a time until it reaches a leaf, then returns its symbol.
        /// Reaching a null child means the bits match no code.
        /// </summary>
        private static int DecodeSymbol(BitReader reader, HuffmanNode node)
        {
            while (node != null && !node.IsLeaf)
            {
                node = reader.ReadBits(1) > 0 ? node.One : node.Zero;
            }
            if (node == null)
            {
                throw new InvalidDataException("Invalid Huffman code.");
            }
            return node.Symbol;
        }

        /// <summary>
        /// A length symbol maps to a base length plus extraBits raw bits read right after the
        /// symbol.
        /// </summary>
        private static int DecodeLength(BitReader reader, int symbol)
        {
            int baseLength, extraBits;
            DeflateTables.GetLength(symbol, out baseLength, out extraBits);
            if (extraBits > 0)
            {
                return baseLength + reader.ReadBits(extraBits);
            }
            return baseLength;
        }

        /// <summary>
        /// Decodes a distance symbol with the block's distance tree, rejects codes outside either
        /// table, then adds any extra bits to the base distance.
        /// </summary>
        private static int DecodeDistance(BitReader reader, HuffmanNode tree)
        {
            int code = DecodeSymbol(reader, tree);
            if (code < 0 || code >= DeflateTables.DistanceBase.Length || code >= DeflateTables.DistanceExtra.Length)
            {
                throw new InvalidDataException("Invalid distance code.");
            }
            int baseDistance = DeflateTables.DistanceBase[code];
            int extraBits = DeflateTables.DistanceExtra[code];
            if (extraBits <= 0)
            {
                return baseDistance;
            }
            return baseDistance + reader.ReadBits(extraBits);
        }

        /// <summary>
        /// Reads a dynamic block's table header: 5 bits for the literal count minus 257, 5 for the
        /// distance count minus 1, and 4 for the code-length count minus 4, so at most 19
        /// code-length lengths arrive, matching the 19-entry array. Those lengths build a tree that
        /// decodes one combined run of lengths, which is then split: with literalCount 260 and
        /// distanceCount 2, entries 0 to 259 go to literals and entries 260 to 261 go to distances.
        /// </summary>
        private void ReadDynamicTables(BitReader reader, out HuffmanEntry[] literalCodes, out HuffmanEntry[] distanceCodes)
        {
            int literalCount = reader.ReadBits(5) + 257;
            int distanceCount = reader.ReadBits(5) + 1;
            int codeLengthCount = reader.ReadBits(4) + 4;
            int[] order = DeflateTables.CodeLengthOrder;
            int[] codeLengths = new int[19];
            // Code-length lengths arrive in the order given by DeflateTables.CodeLengthOrder.
            // Entries that are not sent stay 0.
            for (int i = 0; i < codeLengthCount; i++)
            {
                codeLengths[order[i]] = reader.ReadBits(3);
            }
            HuffmanNode codeLengthTree = DeflateTables.BuildTree(DeflateTables.FromLengths(codeLengths));
            int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);
            literalCodes = new HuffmanEntry[literalCount];
            for (int i = 0; i < literalCount; i++)
            {
                literalCodes[i].Length = lengths[i];
            }
            // Only Length is set here; AssignCodes runs once all lengths for the table are in
            // place.
            DeflateTables.AssignCodes(literalCodes);
            distanceCodes = new HuffmanEntry[distanceCount];
            for (int i = 0; i < distanceCount; i++)
            {
                distanceCodes[i].Length = lengths[i + literalCount];
            }
            DeflateTables.AssignCodes(distanceCodes);
        }

        /// <summary>
        /// Decodes count code lengths. Symbols 0 to 15 are lengths, 16 repeats the previous length
        /// 3 to 6 times, 17 writes 3 to 10 zeros, and 18 writes 11 to 138 zeros. Zero runs only
        /// advance i and rely on the array starting at 0; each run adds repeat minus 1 because the
        /// for loop adds the last 1.
        /// </summary>
        private static int[] ReadCodeLengths(BitReader reader, HuffmanNode tree, int count)
        {
            int[] lengths = new int[count];
            for (int i = 0; i < count; i++)
            {
                int symbol = DecodeSymbol(reader, tree);
                if (symbol < 16)
                {
                    lengths[i] = symbol;
                }
                else if (symbol == 16)
                {
                    int repeat = reader.ReadBits(2) + 3;
                    // A repeat needs a previous length, and no run may go past count; for example,
                    // with count 20 and i at 18, a run of 3 throws.
                    if (i == 0 || i + repeat > count)
                    {
                        throw new InvalidDataException("Invalid code length repeat.");
                    }
                    for (int j = 0; j < repeat; j++)
                    {
                        lengths[i + j] = lengths[i - 1];
                    }
                    i += repeat - 1;
                }
                else if (symbol == 17)
                {
                    int zeros = reader.ReadBits(3) + 3;
                    if (i + zeros > count)
                    {
                        throw new InvalidDataException("Invalid code length repeat.");
                    }
                    i += zeros - 1;
                }
                else if (symbol == 18)
                {
                    int zeros = reader.ReadBits(7) + 11;
                    if (i + zeros > count)
                    {
                        throw new InvalidDataException("Invalid code length repeat.");
                    }
                    i += zeros - 1;
                }
                else
                {
                    throw new InvalidDataException("Invalid code length symbol.");
                }
            }
            return lengths;
        }
    }

    /// <summary>
    /// Reads bits least-significant first from a 32-bit buffer that is refilled one byte at a time.
    /// </summary>
    private sealed class BitReader
    {
        /// <summary>
        /// buffer holds the unread bits starting at bitPos, and bitCount is how many bits have been
        /// loaded into it.
        /// </summary>
        private uint buffer;
        private int bitPos;
        private int bitCount;
        private Stream stream;
        /// <summary>
        /// Counts bits: ReadBits adds count, AlignToByte adds the dropped bits, and ReadRaw adds
        /// eight per byte.
        /// </summary>
        internal long BytesConsumed;

        internal BitReader(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Loads whole bytes until at least count unread bits are buffered, then masks them out.
        /// Example: buffer 0b10110 with bitPos 1 and count 3 gives 0b1011 &amp; 0b111 = 3. Consumed
        /// whole bytes are shifted out so bitPos stays below 8, which leaves room for 16-bit reads.
        /// </summary>
        internal int ReadBits(int count)
        {
            this.BytesConsumed += count;
            for (int missing = count - (this.bitCount - this.bitPos); missing > 0; missing -= 8)
            {
                // ReadByte returns -1 at end of stream, and the checked cast then throws
                // OverflowException.
                this.buffer |= checked((uint)this.stream.ReadByte()) << this.bitCount;
                this.bitCount += 8;
            }
            int value = (int)(this.buffer >> this.bitPos) & ((1 << count) - 1);
            this.bitPos += count;
            // Once every loaded bit is used, the buffer is cleared so the next read starts on a
            // byte boundary.
            if (this.bitCount == this.bitPos)
            {
                this.bitCount = this.bitPos = 0;
                this.buffer = 0u;
                return value;
            }
            if (this.bitPos >= 8)
            {
                this.buffer >>= this.bitPos;
                this.bitCount -= this.bitPos;
                this.bitPos = 0;
            }
            return value;
        }

        /// <summary>
        /// Drops the unread bits of the current byte, counting them in BytesConsumed; an already
        /// empty buffer just stays empty.
        /// </summary>
        internal void AlignToByte()
        {
            if (this.bitCount != this.bitPos)
            {
                this.BytesConsumed += this.bitCount - this.bitPos;
            }
            this.bitCount = this.bitPos = 0;
            this.buffer = 0u;
        }

        /// <summary>
        /// Reads bytes directly from the stream and bypasses the bit buffer, so callers must have
        /// no bits buffered. ReadExactly throws if the stream ends first.
        /// </summary>
        internal void ReadRaw(byte[] data, int offset, int count)
        {
            this.stream.ReadExactly(data, offset, count);
            this.BytesConsumed += count << 3;
        }
    }

    /// <summary>
    /// Circular buffer of the most recent output; position is the next write index, and
    /// TotalWritten counts every byte ever written, including overwritten ones.
    /// </summary>
    private sealed class OutputWindow
    {
        private byte[] data;
        private int position;
        internal int windowSize;
        internal long TotalWritten;

        internal OutputWindow(int size)
        {
            this.windowSize = size;
            this.data = new byte[size];
        }

        internal void WriteByte(byte value)
        {
            this.data[this.position++] = value;
            if (this.position >= this.windowSize)
            {
                this.position = 0;
            }
            this.TotalWritten++;
        }

        /// <summary>
        /// Input of windowSize bytes or more keeps only its last windowSize bytes; otherwise the
        /// write wraps around the end when needed. Example: with windowSize 32769, position 32768
        /// and count 3, 1 byte goes at the end and 2 at the start, leaving position at 2.
        /// </summary>
        internal void WriteBytes(byte[] source, int offset, int count)
        {
            this.TotalWritten += count;
            if (count >= this.windowSize)
            {
                Array.Copy(source, offset + count - this.windowSize, this.data, 0, this.windowSize);
                this.position = 0;
                return;
            }
            if (this.position + count > this.windowSize)
            {
                int firstPart = this.windowSize - this.position;
                int secondPart = this.position + count - this.windowSize;
                Array.Copy(source, offset, this.data, this.position, firstPart);
                Array.Copy(source, offset + firstPart, this.data, 0, secondPart);
                this.position = secondPart;
                return;
            }
            Array.Copy(source, offset, this.data, this.position, count);
            this.position += count;
            if (this.position == this.windowSize)
            {
                this.position = 0;
            }
        }

        /// <summary>
        /// Returns length bytes starting distance bytes before position; callers keep length at
        /// most distance, so the read never reaches slots not yet written. Example: with windowSize
        /// 32769, position 3, distance 5 and length 4, tail is 2, so the last 2 bytes of data are
        /// taken, then data[0] and data[1].
        /// </summary>
        internal byte[] ReadCopy(int distance, int length)
        {
            byte[] result = new byte[length];
            if (this.position >= distance)
            {
                Array.Copy(this.data, this.position - distance, result, 0, length);
            }
            else
            {
                int tail = distance - this.position;
                if (tail >= length)
                {
                    Array.Copy(this.data, this.windowSize - tail, result, 0, length);
                }
                else
                {
                    Array.Copy(this.data, this.windowSize - tail, result, 0, tail);
                    Array.Copy(this.data, 0, result, tail, length - tail);
                }
            }
            return result;
        }
    }
}
