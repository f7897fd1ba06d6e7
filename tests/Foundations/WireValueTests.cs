using VeltaLio;
using Xunit;

namespace VeltaLio.Tests.Foundations
{
    public class WireValueTests
    {
        [Fact]
        public void IntegersAreBigEndianAndParseBack()
        {
            INT_32 value = 0x01020304;
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, value.Convert());

            var parsed = new INT_32();
            parsed.Parse(new byte[] { 9, 0xFF, 0xFF, 0xFF, 0xFE }, 1);
            Assert.Equal(-2, parsed.Data);
        }

        [Fact]
        public void UnicodeStringCarriesItsTotalLengthAndParsesBack()
        {
            STRING_UNICODE text = "Hé";
            var bytes = text.Convert();
            Assert.Equal(new byte[] { 0, 0, 0, 8, 0, (byte)'H', 0, 0xE9 }, bytes);

            var parsed = new STRING_UNICODE();
            parsed.Parse(bytes);
            Assert.Equal("Hé", parsed.Data);
            Assert.Equal(8, parsed.DataLength);
        }

        [Fact]
        public void ShortDataIsRefused()
        {
            // Too short for the length header, or for the length the header gives.
            Assert.Equal("Insufficient Data Length", Assert.Throws<System.Exception>(() => new STRING_UNICODE().Parse(new byte[] { 0, 0 })).Message);
            Assert.Equal("Insufficient Data Length", Assert.Throws<System.Exception>(() => new STRING_UNICODE().Parse(new byte[] { 0, 0, 0, 8, 0, (byte)'H' })).Message);
        }
    }
}
