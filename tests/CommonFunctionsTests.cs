/*
 * Checks the CommonFunctions readers against hand-built values: bit ranges of a BitArray, one byte
 * or a byte range read least significant first, signed two's complement reads over one and two
 * bytes, and single bits of a byte.
 */
using CommonModule;
using System.Collections;
using System.Collections.Generic;
using Xunit;

namespace Tests
{
    public class CommonFunctionsTests
    {
        [Fact]
        public void BitsToIntReadsTheRangeWithItsFirstBitLowest()
        {
            // 0b0110_1000: bits 3, 5 and 6 set.
            BitArray bits = new BitArray(new byte[] { 0x68 });

            // Range 3-5 is read from bit 5 down to bit 3 as 1, 0, 1, giving 5.
            Assert.Equal(0b101, CommonFunctions.BitsToInt(bits, "3-5"));
            // Bits 6, 5 and 4 read as 1, 1, 0 give 6.
            Assert.Equal(0b110, CommonFunctions.BitsToInt(bits, "4-6"));
        }

        [Fact]
        public void CalculateValueFromBytesReadsOneByteOrARangeLeastSignificantFirst()
        {
            List<byte> frame = new List<byte> { 0x05, 0x00, 0x10, 0x27, 0x20, 0x4E, 0xFE, 0xFF };

            Assert.Equal(0x10, CommonFunctions.CalculateValueFromBytes(frame, "2", "false", "little"));
            // Bytes 0x10 then 0x27 form 0x2710, which is 10000.
            Assert.Equal(10000, CommonFunctions.CalculateValueFromBytes(frame, "2-3", "false", "little"));
            // Unsigned, so 0xFFFE stays 65534 though its top bit is set.
            Assert.Equal(65534, CommonFunctions.CalculateValueFromBytes(frame, "6-7", "false", "little"));
        }

        [Fact]
        public void CalculateValueFromBytesReadsSignedValuesAsTwosComplementOverTheirWidth()
        {
            List<byte> frame = new List<byte> { 0xFE, 0xFF, 0x80, 0x7F };

            // 0xFFFE has bit 15 set over a 16-bit width, so 65534 - 65536 gives -2.
            Assert.Equal(-2, CommonFunctions.CalculateValueFromBytes(frame, "0-1", "true", "little"));
            // Over one byte the width is 8, so 0x80 becomes 128 - 256, which is -128.
            Assert.Equal(-128, CommonFunctions.CalculateValueFromBytes(frame, "2", "true", "little"));
            Assert.Equal(127, CommonFunctions.CalculateValueFromBytes(frame, "3", "true", "little"));
        }

        [Fact]
        public void IsBitSetTellsOneBitOfAByte()
        {
            // 0x41 is 0100 0001, so only bits 0 and 6 are set.
            Assert.True(CommonFunctions.IsBitSet(0x41, 0));
            Assert.True(CommonFunctions.IsBitSet(0x41, 6));
            Assert.False(CommonFunctions.IsBitSet(0x41, 1));
            Assert.False(CommonFunctions.IsBitSet(0x41, 7));
        }
    }
}
