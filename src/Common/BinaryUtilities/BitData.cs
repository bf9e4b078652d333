/*
 * Holds a fixed-size bit vector in an array of 64-bit words and implements the DataStore
 * operations on it. Almost all work goes through a few private helpers. GetBits and SetBits move
 * up to 64 bits at any offset. Field reads a chunk of a field and treats bits past the field's end
 * as zero. WriteField, Read, Write, Compare, MaskedMatch and BitwiseOp loop over fields 64 bits at
 * a time with these helpers. Other DataStore arguments are turned into BitData by AsBitData, and
 * the public reads and writes check ranges or indices before touching any word.
 */
using System;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace Intel.DAL.Common.BinaryUtilities
{
    /// <summary>A bit vector: bit i of a value is position i.</summary>
    [Serializable]
    public class BitData : DataStore
    {
        /// <summary>
        /// Number of bits in use. Bit i lives at bit i%64 of words[i/64], so words has (size+63)/64
        /// entries.
        /// </summary>
        private int size;
        private ulong[] words;

        /// <summary>size bits, all zero.</summary>
        public BitData(int size)
        {
            Allocate(size);
        }

        /// <summary>From "0x…" hex (4 bits a digit), "0b…" binary (1 bit a digit) or decimal (as many bits as needed, at least 1).</summary>
        public BitData(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            // Surrounding whitespace is ignored, and the prefix test ignores case, so "0X" and
            // "0B" also work.
            string text = value.Trim();
            bool hex = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
            if (hex || text.StartsWith("0b", StringComparison.OrdinalIgnoreCase))
            {
                // The width comes from the digit count, leading zeros included: "0x00F" gives 12
                // bits and "0b101" gives 3.
                int bitsPerDigit = hex ? 4 : 1;
                int digits = text.Length - 2;
                Allocate(bitsPerDigit * digits);
                for (int d = 0; d < digits; d++)
                {
                    // Digits are taken from the right, so digit d fills bits from bitsPerDigit*d
                    // upward; for "0xA5", '5' fills bits 3..0 and 'A' fills bits 7..4. A binary
                    // digit above 1, or any non-hex character, fails the check below.
                    int digit = HexDigit(text[text.Length - 1 - d]);
                    if (digit < 0 || digit >= (1 << bitsPerDigit))
                    {
                        throw new ArgumentException("Malformed value '" + value + "'.", nameof(value));
                    }
                    SetBits((long)bitsPerDigit * d, bitsPerDigit, (ulong)digit);
                }
                return;
            }
            BigInteger number;
            // NumberStyles.None accepts only decimal digits, so signs, group separators and inner
            // spaces are rejected.
            if (!BigInteger.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number))
            {
                throw new ArgumentException("Malformed value '" + value + "'.", nameof(value));
            }
            // GetBitLength gives the minimal width, for example 9 bits for "300"; zero has length
            // 0, hence the floor of 1 bit.
            Allocate(Math.Max(1, checked((int)number.GetBitLength())));
            byte[] bytes = number.ToByteArray(true, false);
            // Unsigned little-endian bytes are copied 8 bits at a time, and the last byte is cut
            // to what still fits: for "300" the bytes 0x2C and 0x01 fill bits 7..0 and the single
            // bit 8.
            for (int i = 0; i < bytes.Length && 8L * i < size; i++)
            {
                SetBits(8L * i, (int)Math.Min(8, size - 8L * i), bytes[i]);
            }
        }

        /// <summary>The low 32 bits.</summary>
        public static explicit operator uint(BitData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            // A store narrower than 32 bits is zero-extended, and a zero-bit store gives 0.
            return (uint)data.GetBits(0, Math.Min(32, data.size));
        }

        public override int BitSize { get { return size; } }

        /// <summary>Fills count bits from start; bit k of the fill is bit k%32 of pattern.</summary>
        public void Initialize(int start, int count, uint pattern)
        {
            CheckRange(start, count);
            // The pattern is doubled into one 64-bit word. Every chunk below starts a multiple of
            // 64 bits after start, so fill bit k always lines up with pattern bit k%32, and
            // SetBits trims the last chunk.
            ulong repeated = pattern | ((ulong)pattern << 32);
            for (long j = 0; j < count; j += 64)
            {
                SetBits(start + j, (int)Math.Min(64, count - j), repeated);
            }
        }

        public override DataStore Read(long offset, long length)
        {
            CheckRange(offset, length);
            if (length > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Too many bits for one BitData.");
            }
            BitData result = new BitData((int)length);
            result.WriteField(0, length, this, offset, length);
            return result;
        }

        public override DataStore Read(IndexList indices)
        {
            CheckIndices(indices);
            BitData result = new BitData(indices.Count);
            long position = 0;
            for (int k = 0; k < indices.RangeCount; k++)
            {
                // Ascending ranges are copied in 64-bit chunks. A descending range, such as the
                // one parsed from "0:7", is copied bit by bit: result bit position+j comes from
                // index first-j, so the bits come out reversed.
                long first = indices.ranges[2 * k], last = indices.ranges[2 * k + 1], length = indices.RangeLength(k);
                if (first <= last)
                {
                    result.WriteField(position, length, this, first, length);
                }
                else
                {
                    for (long j = 0; j < length; j++)
                    {
                        result.SetBits(position + j, 1, GetBits(first - j, 1));
                    }
                }
                position += length;
            }
            return result;
        }

        public override void Write(DataStore data, long offset, int length)
        {
            CheckRange(offset, length);
            BitData source = Source(data, nameof(data));
            // Exactly length bits are written: a shorter source is zero-extended and a longer one
            // is cut.
            WriteField(offset, length, source, 0, source.size);
        }

        public override void Write(DataStore data, IndexList indices)
        {
            CheckIndices(indices);
            BitData source = Source(data, nameof(data));
            long position = 0;
            for (int k = 0; k < indices.RangeCount; k++)
            {
                long first = indices.ranges[2 * k], last = indices.ranges[2 * k + 1], length = indices.RangeLength(k);
                if (first <= last)
                {
                    // Source bits from position onward feed this range. Math.Max keeps the field
                    // length from going negative once the source runs out, so the remaining
                    // written bits become zero.
                    WriteField(first, length, source, position, Math.Max(0, source.size - position));
                }
                else
                {
                    for (long j = 0; j < length; j++)
                    {
                        // Descending ranges are written one bit at a time, walking the indices
                        // downward while reading the source upward.
                        SetBits(first - j, 1, source.Field(0, source.size, position + j, 1));
                    }
                }
                position += length;
            }
        }

        public override int Compare(long offset, int length, DataStore other, int otherOffset, int otherLength)
        {
            CheckRange(offset, length);
            BitData that = AsBitData(other, nameof(other));
            that.CheckRange(otherOffset, otherLength);
            // Fields of different lengths are compared as if both were zero-extended to the longer
            // length, 64 bits at a time from the top, so the first unequal chunk decides. Example:
            // length 70 against 8 compares bits 69..6 first, then bits 5..0.
            for (long high = Math.Max(length, otherLength); high > 0; )
            {
                int n = (int)Math.Min(64, high);
                high -= n;
                ulong mine = Field(offset, length, high, n), theirs = that.Field(otherOffset, otherLength, high, n);
                if (mine != theirs)
                {
                    return mine < theirs ? -1 : 1;
                }
            }
            return 0;
        }

        public override bool MaskedMatch(int offset, int length, DataStore value, DataStore mask)
        {
            CheckRange(offset, length);
            BitData v = AsBitData(value, nameof(value)), m = AsBitData(mask, nameof(mask));
            for (long j = 0; j < length; j += 64)
            {
                int n = (int)Math.Min(64, length - j);
                // XOR marks the bits that differ, and only those the mask sets count. Bits of
                // value and mask past their sizes read as 0, so a short mask leaves the field's
                // higher bits unchecked.
                if (((GetBits(offset + j, n) ^ v.Field(0, v.size, j, n)) & m.Field(0, m.size, j, n)) != 0)
                {
                    return false;
                }
            }
            return true;
        }

        public override bool MaskedMatch(IndexList indices, DataStore value, DataStore mask)
        {
            // The indexed bits are first gathered in position order, so value bit i is matched
            // against the index at position i.
            BitData field = (BitData)Read(indices);
            return field.MaskedMatch(0, field.size, value, mask);
        }

        public override void BitwiseOp(long dstOffset, int dstLength, DataStore a, int aOffset, int aLength, DataStore b, int bOffset, int bLength, EBitwiseOperation op)
        {
            CheckRange(dstOffset, dstLength);
            BitData left = AsBitData(a, nameof(a)), right = AsBitData(b, nameof(b));
            left.CheckRange(aOffset, aLength);
            right.CheckRange(bOffset, bLength);
            // Only AND is handled; any other value throws, after the range checks above have
            // passed.
            if (op != EBitwiseOperation.AND)
            {
                throw new ArgumentOutOfRangeException(nameof(op));
            }
            // The result is built in a separate store and written afterwards, so a or b may be
            // this store, even with fields that overlap the destination. Operands shorter than
            // dstLength are zero-extended.
            BitData result = new BitData(dstLength);
            for (long j = 0; j < dstLength; j += 64)
            {
                int n = (int)Math.Min(64, dstLength - j);
                result.SetBits(j, n, left.Field(aOffset, aLength, j, n) & right.Field(bOffset, bLength, j, n));
            }
            WriteField(dstOffset, dstLength, result, 0, dstLength);
        }

        public override string ToHex()
        {
            // Uses ceil(size/4) digits, and the top digit takes whatever 1 to 4 bits remain. A
            // 9-bit store gives three digits, the first being 0 or 1; a zero-bit store gives just
            // "0x".
            int digits = (size + 3) / 4;
            StringBuilder sb = new StringBuilder(2 + digits).Append("0x");
            for (int d = digits - 1; d >= 0; d--)
            {
                sb.Append("0123456789ABCDEF"[(int)GetBits(4L * d, Math.Min(4, size - 4 * d))]);
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            return ToHex();
        }

        private void Allocate(int bits)
        {
            if (bits < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bits), "Size must not be negative.");
            }
            size = bits;
            // Rounded up to whole words. New words start at zero, which is how BitData(int) gets
            // all-zero bits.
            words = new ulong[(bits + 63) / 64];
        }

        private static int HexDigit(char c)
        {
            // Gives the digit value 0..15, or -1 for any other character; the caller narrows this
            // further for binary.
            return "0123456789ABCDEF".IndexOf(char.ToUpperInvariant(c));
        }

        private static BitData AsBitData(DataStore data, string name)
        {
            if (data == null)
            {
                throw new ArgumentNullException(name);
            }
            // Any other DataStore is read whole and must come back as a BitData.
            BitData bits = data as BitData ?? data.Read(0, data.BitSize) as BitData;
            if (bits == null)
            {
                throw new ArgumentException("The data store cannot be read as BitData.", name);
            }
            return bits;
        }

        // The data to write from, copied when it is this object so that overlapping writes stay correct.
        private BitData Source(DataStore data, string name)
        {
            BitData bits = AsBitData(data, name);
            return ReferenceEquals(bits, this) ? (BitData)Read(0, size) : bits;
        }

        private void CheckRange(long offset, long length)
        {
            // Written as offset > size - length so that the test cannot overflow for a large
            // offset + length.
            if (offset < 0 || length < 0 || offset > size - length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "Bits " + offset + " (+" + length + ") are outside 0.." + (size - 1) + ".");
            }
        }

        private void CheckIndices(IndexList indices)
        {
            if (indices == null)
            {
                throw new ArgumentNullException(nameof(indices));
            }
            // Checking the two endpoints of each range covers every index, since a range's indices
            // lie between its endpoints.
            foreach (long index in indices.ranges)
            {
                if (index < 0 || index >= size)
                {
                    throw new ArgumentOutOfRangeException(nameof(indices), "Index " + index + " is outside 0.." + (size - 1) + ".");
                }
            }
        }

        // Bits j..j+n-1 (n <= 64) of the field offset..offset+length-1; bits past the field are 0.
        private ulong Field(long offset, long length, long j, int n)
        {
            // The chunk is shortened when fewer than n field bits remain: length 70, j 64 and n 64
            // read 6 bits.
            return j >= length ? 0 : GetBits(offset + j, (int)Math.Min(n, length - j));
        }

        // Puts bits 0..length-1 of source's field (srcOffset, srcLength) at dstOffset.
        private void WriteField(long dstOffset, long length, BitData source, long srcOffset, long srcLength)
        {
            for (long j = 0; j < length; j += 64)
            {
                int n = (int)Math.Min(64, length - j);
                SetBits(dstOffset + j, n, source.Field(srcOffset, srcLength, j, n));
            }
        }

        private ulong GetBits(long offset, int n)
        {
            if (n == 0)
            {
                return 0;
            }
            // w picks the word and b the bit within it. A field that crosses a word boundary takes
            // its top bits from words[w+1]; for example, offset 60 with n 8 takes 4 bits from
            // words[0] and 4 bits from words[1].
            int w = (int)(offset >> 6), b = (int)(offset & 63);
            ulong value = words[w] >> b;
            if (b != 0 && b + n > 64)
            {
                value |= words[w + 1] << (64 - b);
            }
            // The 64-bit case is handled apart because C# masks a ulong shift count to 6 bits, so
            // 1UL << 64 would be 1 and the mask would become 0.
            return n == 64 ? value : value & ((1UL << n) - 1);
        }

        private void SetBits(long offset, int n, ulong value)
        {
            if (n == 0)
            {
                return;
            }
            // The mask is built the same way. value is trimmed to n bits so that it cannot
            // overwrite neighbouring bits.
            ulong mask = n == 64 ? ulong.MaxValue : (1UL << n) - 1;
            value &= mask;
            int w = (int)(offset >> 6), b = (int)(offset & 63);
            words[w] = (words[w] & ~(mask << b)) | (value << b);
            if (b != 0 && b + n > 64)
            {
                // mask >> (64 - b) covers the bits that spill over; with offset 60 and n 8 it
                // clears and refills bits 3..0 of words[w+1].
                words[w + 1] = (words[w + 1] & ~(mask >> (64 - b))) | (value >> (64 - b));
            }
        }
    }
}
