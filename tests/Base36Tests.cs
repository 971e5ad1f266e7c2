/*
 * Checks Base36 encoding of zero, of a two-digit value and of a long past 36^7, the round trips
 * through ToShort and ToLong, and that negative input throws.
 */
using System;
using Xunit;

namespace ValnoDor.Tests
{
    public class Base36Tests
    {
        [Fact]
        public void EncodesAndDecodesBothWays()
        {
            Assert.Equal("0", Base36.Encode(0));
            // 71 = 1 × 36 + 35, and digit 35 is written Z.
            Assert.Equal("1Z", Base36.Encode(71));
            Assert.Equal(71, Base36.ToShort("1Z"));
            long big = 36L * 36 * 36 * 36 * 36 * 36 * 36 + 5;
            Assert.Equal(big, Base36.ToLong(Base36.Encode(big)));
        }

        [Fact]
        public void NegativeInputIsRefused()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => Base36.Encode(-1));
        }
    }
}
