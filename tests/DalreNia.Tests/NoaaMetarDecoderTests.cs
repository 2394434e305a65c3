/*
 * Tests that the METAR decoder turns report tokens into one labelled line each. It also checks
 * that decoding stops at a bad location token, and that runway groups and a header-only report are
 * handled.
 */
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class NoaaMetarDecoderTests
    {
        [Fact]
        public void DecodesAReport()
        {
            // KJFK gives the location, and 121750Z gives day 12 and 17:50 UTC. 10SM is the
            // visibility, Q1013 is the pressure, and = ends the report.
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
            // A three-letter location is rejected, and no later token is decoded.
            string text = NoaaMetarDecoder.DecodeMetar("METAR JFK 121750Z");
            Assert.StartsWith("Invalid report: malformed location token 'JFK'", text);
            Assert.DoesNotContain("Day of month", text);
        }

        [Fact]
        public void DecodesRunwayGroupsAndAHeaderOnlyReport()
        {
            string text = NoaaMetarDecoder.DecodeMetar("METAR KJFK 121750Z R24/1200 8829//95 882901//");
            Assert.Contains("Runway 24, touchdown zone visual range is 1200 meters\n", text);
            // In 8829//95, 88 stands for all runways, 2 for wet, 9 for the 51% to 100% coverage,
            // // for depth not reported and 95 for good braking.
            Assert.Contains("All runways: wet or water patches, contamination 51% to 100%, depth of deposit not reported, braking action is good\n", text);
            Assert.Contains("deposit is 1 mm deep, braking action not reported\n", text);

            // With only a header, the time is the last line written.
            Assert.EndsWith("Time: 17:50 UTC\n", NoaaMetarDecoder.DecodeMetar("METAR KJFK 121750Z"));
        }
    }
}
