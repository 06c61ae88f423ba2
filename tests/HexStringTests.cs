/*
 * Checks HexString formatting and parsing against fixed byte arrays and strings.
 */
using evlaTix.DVBLib.Common;
using Xunit;

namespace evlaTix.DVBLib.Tests
{
    public class HexStringTests
    {
        [Fact]
        public void ByteArrayToHexStringWritesBytesCutsLinesAndSplitsBlocks()
        {
            Assert.Equal("AE FF B5 ", HexString.ByteArrayToHexString(new byte[] { 0xAE, 0xFF, 0xB5 }));
            // With arguments 2, "|" and 2, the separator follows every second byte and is doubled
            // after the fourth.
            Assert.Equal("00 01 |02 03 ||04 05 ", HexString.ByteArrayToHexString(new byte[] { 0, 1, 2, 3, 4, 5 }, 2, "|", 2));
        }

        [Fact]
        public void HexStringToByteArrayIgnoresSpacesAndTurnsNonHexPairsToZero()
        {
            Assert.Equal(new byte[] { 0x0A, 0x00, 0xFF }, HexString.HexStringToByteArray("0A ZZ ff"));
        }
    }
}
