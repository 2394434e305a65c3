using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class NoaaMetarDecoderTests
    {
        [Fact]
        public void DecodesAReport()
        {
            string text = NoaaMetarDecoder.DecodeMetar("METAR KJFK 121750Z 27015G25KT 10SM Q1013=");

            Assert.Contains("Location: KJFK\n", text);
            Assert.Contains("Day of month: 12\n", text);
            Assert.Contains("Time: 17:50 UTC\n", text);
            Assert.Contains("Visibility: 10 Statute Miles\n", text);
            Assert.Contains("QNH (Sea-level pressure): 1013 hPa\n", text);
        }

        [Fact]
        public void StopsAtAMalformedLocation()
        {
            string text = NoaaMetarDecoder.DecodeMetar("METAR JFK 121750Z");
            Assert.StartsWith("Invalid report: malformed location token 'JFK'", text);
            Assert.DoesNotContain("Day of month", text);
        }
    }
}
