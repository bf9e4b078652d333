/*
 * Checks the bit-level helpers: IndexList text parsing and printing, slicing, composing and
 * shifting, and BitData literal parsing, comparison, masking, and field reads and writes by offset
 * or by index list. Every value is built from text, so each expected result can be checked by hand
 * against the hex.
 */
using System;
using System.Linq;
using Intel.DAL.Common.BinaryUtilities;
using Xunit;
using static IState.Car.Tests.TestTrees;

namespace IState.Car.Tests
{
    public class BinaryUtilitiesTests
    {
        [Fact]
        public void IndexListText_PutsTheLowestPositionLastAndRoundTrips()
        {
            // Text lists the highest element first, so element 0 of "11:8,3:0" is position 0 and
            // the array comes out ascending.
            IndexList scattered = List("11:8,3:0");
            Assert.Equal(new[] { 0, 1, 2, 3, 8, 9, 10, 11 }, scattered.ToArray());
            Assert.Equal("11:8,3:0", scattered.ToString());
            Assert.Equal(2, scattered.RangeCount);
            // Written the other way, "0:7" makes 7 element 0, so the list counts down and First is
            // 7.
            IndexList descending = List("0:7");
            Assert.Equal(7, descending.First);
            Assert.False(descending.IsAscending);
            Assert.Equal("0:7", descending.ToString());
            Assert.Equal("15,13,6", List("15,13,6").ToString());
            Assert.Equal(0, List("").Count);
            Assert.Throws<ArgumentException>(() => List("3:x"));
        }

        [Fact]
        public void IndexListSliceAndCopy_ComposeMapsAndKeep63BitOffsets()
        {
            IndexList map = List("11:8,3:0");
            // Slice(3, 5) keeps elements 3 through 5 of 0,1,2,3,8,9,10,11, which are 3, 8 and 9,
            // printed "9:8,3"; Slice(6, 8) below throws because there is no element 8.
            Assert.Equal("9:8,3", map.Slice(3, 5).ToString());
            // Slicing by a list composes the maps: "6,1" picks elements 1 and 6, which hold
            // positions 1 and 10.
            Assert.Equal("10,1", map.Slice(List("6,1")).ToString());
            Assert.Equal(4, map.FindIndexPosition(8));
            Assert.Equal(-1, map.FindIndexPosition(5));
            // Copy(8) shifts a run of 2^33 bits starting at 2^40 up by 8, so the offset and the
            // count both need 64-bit values.
            IndexList far = new IndexListOffsetSize63(1L << 40, 1L << 33).Copy(8);
            Assert.Equal(1L << 33, far.LongCount);
            Assert.Equal(((1L << 40) + 8 + (1L << 33) - 1) + ":" + ((1L << 40) + 8), far.ToString());
            Assert.Throws<ArgumentOutOfRangeException>(() => map.Slice(6, 8));
        }

        [Fact]
        public void BitDataValues_ParseCompareAndMatchUnderAMask()
        {
            Assert.Equal(8, Bits("0x0F").BitSize);
            Assert.Equal(3, Bits("0b101").BitSize);
            Assert.Equal("0x12C", Bits("300").ToHex());
            Assert.Equal(300u, (uint)Bits("300"));
            BitData data = Bits("0x5A");
            // 0x5A is 0101 1010, so bits 7:4 equal 0x05, the whole byte is above 0x59, and the low
            // nibble 0xA is below 0xB.
            Assert.Equal(0, data.Compare(4, 4, Bits("0x05"), 0, 8));
            Assert.Equal(1, data.Compare(0, 8, Bits("0x59"), 0, 8));
            Assert.Equal(-1, data.Compare(0, 4, Bits("0xB"), 0, 4));
            // 0x5A masked by 0x0F gives 0x0A, a match; bits 7:4 give 0x5, which masks to 0x1 while
            // 0x4 masks to 0x0.
            Assert.True(data.MaskedMatch(0, 8, Bits("0x0A"), Bits("0x0F")));
            Assert.False(data.MaskedMatch(List("7:4"), Bits("0x4"), Bits("0x3")));
        }

        [Fact]
        public void BitDataAccess_ReadsAndWritesFieldsAndRefusesPastTheEnd()
        {
            BitData data = new BitData(16);
            // Element 0 of "15,13,6" is bit 6, so 0b101 sets bits 6 and 15 and clears 13; the
            // two-bit write from 0 then sets bits 1:0, giving 0x8043.
            data.Write(Bits("0b101"), List("15,13,6"));
            data.Write(Bits("0xF"), 0, 2);
            Assert.Equal("0x8043", data.ToHex());
            Assert.Equal("0x5", data.Read(List("15,13,6")).ToHex());
            data.BitwiseOp(0, 16, data, 0, 16, Bits("0x00FF"), 0, 16, EBitwiseOperation.AND);
            Assert.Equal("0x0043", data.ToHex());
            data.Initialize(8, 4, uint.MaxValue);
            Assert.Equal("0x0F43", data.ToString());
            // Any access reaching bit 16 or beyond in this 16-bit store throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => data.Read(12, 8));
            Assert.Throws<ArgumentOutOfRangeException>(() => data.Write(Bits("0x1"), 16, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => data.Read(List("16")));
        }
    }
}
