/*
 * Checks TopologyValidator's rule methods against small features built from WKT text and an id.
 * Each rule gets one feature set, or a set to check plus a set to check it against. The returned
 * error features are compared by WKT, id or column values. Results are compared as ordered arrays,
 * so the assertions also fix the order of the errors and the vertex order of any geometry the
 * validator builds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class TopologyValidatorTests
    {
        /// <summary>
        /// Builds a Feature from WKT text and an id, so each test case fits on one line.
        /// </summary>
        private static Feature F(string wkt, string id)
        {
            return new Feature(wkt, id);
        }

        /// <summary>
        /// Turns the error features into WKT strings, so Assert.Equal compares the whole sequence
        /// in order.
        /// </summary>
        private static string[] Wkt(System.Collections.Generic.IEnumerable<Feature> errors)
        {
            return errors.Select(f => f.GetWellKnownText()).ToArray();
        }

        [Fact]
        public void PolygonRulesReportOverlapsGapsAndUncoveredPolygons()
        {
            // left and overlapping share the strip from x 5 to 10, while far lies well away from
            // both.
            var left = F("POLYGON ((0 0, 0 10, 10 10, 10 0, 0 0))", "left");
            var overlapping = F("POLYGON ((5 0, 5 10, 15 10, 15 0, 5 0))", "overlapping");
            var far = F("POLYGON ((100 100, 100 110, 110 110, 110 100, 100 100))", "far");

            // The overlap error is the shared 5 by 10 strip itself, given as a ring starting at (5
            // 10), not either input polygon.
            Assert.Equal(new[] { "POLYGON ((5 10, 10 10, 10 0, 5 0, 5 10))" }, Wkt(TopologyValidator.PolygonsMustNotOverlap(new[] { left, overlapping })));
            Assert.Empty(TopologyValidator.PolygonsMustNotOverlap(new[] { left, far }));

            // Four blocks round a 10 by 10 hole: the hole is the gap.
            var around = new[]
            {
                F("POLYGON ((0 0, 0 30, 10 30, 10 0, 0 0))", "w"),
                F("POLYGON ((10 0, 10 10, 30 10, 30 0, 10 0))", "s"),
                F("POLYGON ((20 10, 20 30, 30 30, 30 10, 20 10))", "e"),
                F("POLYGON ((10 20, 10 30, 20 30, 20 20, 10 20))", "n")
            };
            // Assert.Single requires exactly one gap feature, so the open area outside the four
            // blocks is not reported as a gap.
            Feature gap = Assert.Single(TopologyValidator.PolygonsMustNotHaveGaps(around));
            Assert.Equal("true", gap.ColumnValues["IsGap"]);
            // The gap's area must be 100, correct to 6 decimal places: the 10 by 10 hole spanning
            // 10 to 20 on both axes.
            Assert.Equal(100, ((AreaBaseShape)gap.GetShape()).GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6);
            // A single polygon has nothing to leave a gap against.
            Assert.Empty(TopologyValidator.PolygonsMustNotHaveGaps(new[] { left }));

            var inLeft = F("POINT (5 5)", "p");
            // The polygons that hold no point are returned: left holds (5 5) and far holds
            // nothing.
            Assert.Equal(new[] { "far" }, TopologyValidator.PolygonsMustContainPoint(new[] { left, far }, new[] { inLeft }).Select(f => f.Id).ToArray());
            // inside lies within left, while overlapping reaches x 15, past left's edge at 10, so
            // only overlapping is reported.
            Assert.Equal(new[] { "overlapping" }, TopologyValidator.PolygonsMustBeCoveredByPolygons(new[] { left }, new[] { F("POLYGON ((1 1, 1 2, 2 2, 2 1, 1 1))", "inside"), overlapping }).Select(f => f.Id).ToArray());
        }

        [Fact]
        public void LineRulesReportDanglesCrossingsAndShortSegments()
        {
            var south = F("LINESTRING (0 0, 10 0)", "south");
            var east = F("LINESTRING (10 0, 10 10)", "east");
            var diagonal = F("LINESTRING (10 10, 0 0)", "diagonal");

            // south and east meet at (10 0), leaving (0 0) and (10 10) as free ends; diagonal
            // joins both of these ends.
            Assert.Equal(new[] { "POINT (0 0)", "POINT (10 10)" }, Wkt(TopologyValidator.LinesMustNotHaveDangles(new[] { south, east })));
            Assert.Empty(TopologyValidator.LinesMustNotHaveDangles(new[] { south, east, diagonal }));

            // The bowtie's first and third segments cross at (5 5), while the vee's segments meet
            // only at their shared vertex.
            Assert.Equal(new[] { "POINT (5 5)" }, Wkt(TopologyValidator.LinesMustNotSelfIntersect(new[] { F("LINESTRING (0 0, 10 10, 10 0, 0 10)", "bowtie") })));
            Assert.Empty(TopologyValidator.LinesMustNotSelfIntersect(new[] { F("LINESTRING (0 0, 10 10, 20 0)", "vee") }));
            // Lines that only meet at their ends do not intersect.
            Assert.Equal(new[] { "POINT (5 5)" }, Wkt(TopologyValidator.LinesMustNotIntersect(new[] { F("LINESTRING (0 0, 10 10)", "a"), F("LINESTRING (0 10, 10 0)", "b") })));
            // south and east touch only at their shared end (10 0).
            Assert.Empty(TopologyValidator.LinesMustNotIntersect(new[] { south, east }));

            // A line with two parts is reported by id, while the one-part south line is not.
            Assert.Equal(new[] { "multi" }, TopologyValidator.LinesMustBeSinglePart(new[] { F("MULTILINESTRING ((0 0, 1 1), (2 2, 3 3))", "multi"), south }).Select(f => f.Id).ToArray());
            // Vertices closer than the cluster tolerance are merged at their middle.
            Assert.Equal(new[] { "LINESTRING (0.25 0, 10 0)" }, Wkt(TopologyValidator.LinesMustBeLargerThanClusterTolerance(new[] { F("LINESTRING (0 0, 0.5 0, 10 0)", "short") }, 1)));
        }

        [Fact]
        public void ClusterToleranceCrackingEndsAndMovesTheRingThatHoldsTheVertex()
        {
            // b's first vertex lies 0.14 from a, at a closest point that the on-segment test misses.
            var lines = new[] { F("LINESTRING (4.25 27.02, 15.75 39.82)", "a"), F("LINESTRING (10.6 34.3, 10.6 40)", "b") };
            // The call runs on a task with a 30 second wait, so if it never finishes the test
            // fails instead of blocking.
            var cracking = Task.Run(() => TopologyValidator.LinesMustBeLargerThanClusterTolerance(lines, 0.5));
            Assert.True(cracking.Wait(TimeSpan.FromSeconds(30)));
            // Both lines come back as results, a and b.
            Assert.Equal(2, cracking.Result.Count);

            // The hole's corner (40 40) lies near the triangle's edge: the hole moves, the outer ring stays.
            var holed = F("POLYGON ((0 0, 0 100, 100 100, 100 0, 0 0), (40 40, 40 60, 60 60, 60 40, 40 40))", "holed");
            var triangle = F("POLYGON ((35 35, 45 44.4, 45 35, 35 35))", "triangle");
            // Cracking puts the shared vertex near 40.0748 into both polygons; the results follow
            // the input order.
            string[] cracked = Wkt(TopologyValidator.PolygonsMustBeLargerThanClusterTolerance(new[] { holed, triangle }, 0.5));
            // The outer ring is unchanged, and the hole's first vertex, formerly (40 40), is the
            // moved one.
            Assert.StartsWith("POLYGON ((0 0, 0 100, 100 100, 100 0, 0 0), (40.0748", cracked[0]);
            // The triangle gains the same vertex right after its first vertex (35 35).
            Assert.StartsWith("POLYGON ((35 35, 40.0748", cracked[1]);
        }

        [Fact]
        public void BoundaryCoverReportsTheCoveredBoundaryOffTheCoveringOne()
        {
            var covering = F("POLYGON ((0 0, 0 10, 10 10, 10 0, 0 0))", "covering");
            var covered = F("POLYGON ((0 0, 0 10, 5 10, 5 0, 0 0))", "covered");
            // covered's edge at x 5 runs through covering's inside, and its other edges lie on
            // covering's boundary, so only that edge is returned.
            Assert.Equal(new[] { "LINESTRING (5 10, 5 0)" }, Wkt(TopologyValidator.PolygonsBoundaryMustBeCoveredByBoundaryOfPolygons(new[] { covering }, new[] { covered })));
        }

        [Fact]
        public void PointRulesReportPointsOutsideTheirPolygonsAndLines()
        {
            var square = F("POLYGON ((0 0, 0 10, 10 10, 10 0, 0 0))", "square");
            // (50 5) lies outside the square and is reported, while (5 5) inside is not.
            Assert.Equal(new[] { "POINT (50 5)" }, Wkt(TopologyValidator.PointsMustBeProperlyInsidePolygons(new[] { F("POINT (5 5)", "in"), F("POINT (50 5)", "out") }, new[] { square })));
            // (0 5) lies on the square's left edge, while (5 5) is inside but on no boundary, so
            // only (5 5) is reported.
            Assert.Equal(new[] { "POINT (5 5)" }, Wkt(TopologyValidator.PointsMustBeCoveredByBoundaryOfPolygons(new[] { F("POINT (5 5)", "in"), F("POINT (0 5)", "edge") }, new[] { square })));
            // The end (10 0) has no point on it, while the start (0 0) is covered by q.
            Assert.Equal(new[] { "POINT (10 0)" }, Wkt(TopologyValidator.LinesEndPointMustBeCoveredByPoints(new[] { F("LINESTRING (0 0, 10 0)", "l") }, new[] { F("POINT (0 0)", "q") })));
        }
    }
}
