/*
 * Checks the Jeffersonian survey tools on synthetic sections. The tools split a section into
 * quarters, quarter-quarters and lots, find aliquot parts from legal descriptions, cut polygons by
 * lines, and overlay shapes through the SqlGeometry helper. The section helper builds rectangles
 * of a given size in feet, placed in decimal degrees. Areas are checked in acres, and positions
 * are checked by comparing centers and bounding boxes, so every test can assert layout without
 * exact coordinates. Each test makes its own JeffersonianTools and shares no state with the
 * others.
 */
using System;
using System.Linq;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class JeffersonianTests
    {
        /// <summary>
        /// Every section built by Section is in decimal degrees, so the split, section-number and
        /// area calls all pass this unit.
        /// </summary>
        private const GeographyUnit Degrees = GeographyUnit.DecimalDegree;

        // A section of the given size in feet, its south-west corner at 100 W, 40 N.
        private static Feature Section(double widthInFeet, double heightInFeet)
        {
            // Converts feet to meters, divides by the Earth radius to get radians, then converts
            // to degrees: 0.3048 / 6371000 ≈ 4.784e-8 rad ≈ 2.741e-6° per foot, so a 5280 ft side
            // is about 0.01447° tall.
            double degreesPerFootNorth = 0.3048 / 6371000 * 180 / Math.PI;
            // A degree of longitude shrinks by cos 40° ≈ 0.766 at this latitude, giving about
            // 3.578e-6° per foot and 0.01889° for 5280 ft east.
            double degreesPerFootEast = degreesPerFootNorth / Math.Cos(40 * Math.PI / 180);
            double west = -100, south = 40;
            double east = west + widthInFeet * degreesPerFootEast, north = south + heightInFeet * degreesPerFootNorth;
            // The ring runs west-south, west-north, east-north, east-south and repeats its first
            // vertex to close.
            return new Feature(new PolygonShape(new RingShape(new[] { new Vertex(west, south), new Vertex(west, north), new Vertex(east, north), new Vertex(east, south), new Vertex(west, south) })));
        }

        private static double Acres(Feature feature)
        {
            // GetArea is declared on AreaBaseShape, so the shape is cast first; a shape that is
            // not an area shape would throw InvalidCastException here.
            return ((AreaBaseShape)feature.GetShape()).GetArea(Degrees, AreaUnit.Acres);
        }

        private static PointShape Center(Feature feature)
        {
            return feature.GetShape().GetCenterPoint();
        }

        [Fact]
        public void SplitsSectionsIntoQuartersAndNorthernSectionsIntoQuartersAndLots()
        {
            var tools = new JeffersonianTools();
            Feature section = Section(5280, 5280);
            // A 5280 ft square is a one-mile section of 5280² / 43560 = 640 acres, and its section
            // number comes out as 8.
            Assert.Equal(8, tools.GetSectionNumber(section, Degrees));
            // The fifth argument is 5 here; RejectsBadSectionsAndTolerances shows that 100 in its
            // place makes the same call throw.
            JeffersonianSplitResult quarters = tools.Split(section, 8, Degrees, 5, JeffersonianSplitMode.Default, true);
            Assert.Equal(4, quarters.Quarters.Count);
            Assert.Empty(quarters.Lots);
            // 640 acres / 4 = 160 acres per quarter, compared to whole acres (precision 0).
            Assert.All(quarters.Quarters, q => Assert.Equal(160, Acres(q), 0));
            // The named quarters must sit where their names say: NE east of NW, and NE north of
            // SE.
            Assert.True(Center(quarters.NortheastQuarter).X > Center(quarters.NorthwestQuarter).X);
            Assert.True(Center(quarters.NortheastQuarter).Y > Center(quarters.SoutheastQuarter).Y);

            // A section on the north border of its township runs 420 ft long: its quarters are
            // made of regular quarter-quarters and the strip along the north border becomes lots.
            Feature northern = Section(5280, 5700);
            // Adding 420 ft to the north side gives section number 1 instead of 8.
            Assert.Equal(1, tools.GetSectionNumber(northern, Degrees));
            JeffersonianSplitResult split = tools.Split(northern, 3, Degrees, 5, JeffersonianSplitMode.Default, true);
            Assert.Equal(4, split.Quarters.Count);
            Assert.Equal(16, split.QuarterQuarters.Count);
            Assert.Equal(4, split.Lots.Count);
            // Each lot is 420 ft by 1320 ft, the width of a quarter-quarter: 420 × 1320 / 43560 ≈
            // 12.73 acres.
            Assert.All(split.Lots, lot => Assert.Equal(420.0 * 1320 / 43560, Acres(lot), 0));
            // The highest upper-left Y among the quarters is their shared north edge, which every
            // lot's center must lie above.
            double northOfQuarters = split.Quarters.Max(q => q.GetShape().GetBoundingBox().UpperLeftPoint.Y);
            Assert.All(split.Lots, lot => Assert.True(Center(lot).Y > northOfQuarters));
            // The quarters keep their regular 160 acres because the extra strip goes into the
            // lots.
            Assert.Equal(160, Acres(split.NortheastQuarter), 0);

            // IncludeLots folds the lots into their quarters; the western border works the same.
            JeffersonianSplitResult withLots = tools.Split(northern, 3, Degrees, 5, JeffersonianSplitMode.IncludeLots, true);
            Assert.Empty(withLots.Lots);
            // The NE quarter takes the two lots above it: 160 + 2 × 12.73 ≈ 185.45 acres.
            Assert.Equal(160 + 2 * 420.0 * 1320 / 43560, Acres(withLots.NortheastQuarter), 0);
            // Section 18 is made 420 ft wider instead of taller, so its four lots must lie west of
            // the SW quarter's center.
            JeffersonianSplitResult western = tools.Split(Section(5700, 5280), 18, Degrees, 5, JeffersonianSplitMode.Default, true);
            Assert.Equal(4, western.Lots.Count);
            Assert.All(western.Lots, lot => Assert.True(Center(lot).X < Center(western.SouthwestQuarter).X));
        }

        [Fact]
        public void SplitsTheNorthwestCornerSectionIntoQuartersAndLotsAlongBothBorders()
        {
            // Section 6 runs 420 ft long to the north and to the west: its lots are the north
            // strip cut in five and the west strip's four other pieces.
            JeffersonianSplitResult split = new JeffersonianTools().Split(Section(5700, 5700), 6, Degrees, 5, JeffersonianSplitMode.Default, true);
            Assert.Equal(4, split.Quarters.Count);
            Assert.Equal(16, split.QuarterQuarters.Count);
            Assert.Equal(9, split.Lots.Count);
            // The quarters stay at 160 acres even with long strips on two sides.
            Assert.All(split.Quarters, q => Assert.Equal(160, Acres(q), 0));
            // One bounding box around all four quarters gives their common north edge
            // (UpperLeftPoint.Y) and west edge (UpperLeftPoint.X).
            RectangleShape quarters = new MultipolygonShape(split.Quarters.Select(q => (PolygonShape)q.GetShape())).GetBoundingBox();
            // Each lot must lie north of the quarters or west of them, which is the L-shaped
            // border strip.
            Assert.All(split.Lots, lot => Assert.True(Center(lot).Y > quarters.UpperLeftPoint.Y || Center(lot).X < quarters.UpperLeftPoint.X));
        }

        [Fact]
        public void SplitsASectionGivenInFeet()
        {
            // Here the vertices are given in feet directly: a 5280 ft wide, 5700 ft tall section
            // with its corner at the origin.
            var northern = new Feature(new PolygonShape(new RingShape(new[] { new Vertex(0, 0), new Vertex(0, 5700), new Vertex(5280, 5700), new Vertex(5280, 0), new Vertex(0, 0) })));
            JeffersonianSplitResult split = new JeffersonianTools().Split(northern, 3, GeographyUnit.Feet, 5, JeffersonianSplitMode.Default, true);
            Assert.Equal(4, split.Quarters.Count);
            Assert.Equal(4, split.Lots.Count);
            // The four lots lie north of y = 5280, the top of the regular one-mile square.
            Assert.All(split.Lots, lot => Assert.True(Center(lot).Y > 5280));
        }

        [Fact]
        public void FindsAliquotPartsFromLegalDescriptions()
        {
            var tools = new JeffersonianTools();
            Feature section = Section(5280, 5280);
            // The quarters come from SplitIntoQuaters and serve only to check where each aliquot
            // part falls.
            JeffersonianSplitResult quarters = tools.SplitIntoQuaters(section, Degrees, 5);

            Feature quarterOfQuarter = tools.FindAliquotPart(section, "NE/4 SW/4", Degrees, 5, JeffersonianSplitMode.Default);
            // "NE/4 SW/4" is a quarter of a quarter: 640 / 16 = 40 acres, lying inside the SW
            // quarter and east of its center.
            Assert.Equal(40, Acres(quarterOfQuarter), 0);
            Assert.True(quarters.SouthwestQuarter.GetShape().Contains(Center(quarterOfQuarter)));
            Assert.True(Center(quarterOfQuarter).X > Center(quarters.SouthwestQuarter).X);

            // "LESS" takes the difference (through the SqlGeometry helper), "AND" the union.
            Feature lessEast = tools.FindAliquotPart(section, "N/2 LESS NE/4", Degrees, 5, JeffersonianSplitMode.Default);
            // N/2 (320 acres) less NE/4 (160 acres) leaves 160 acres, which must fall in the NW
            // quarter.
            Assert.Equal(160, Acres(lessEast), 0);
            Assert.True(quarters.NorthwestQuarter.GetShape().Contains(Center(lessEast)));
            // S/2 (320 acres) joined with NE/4 (160 acres) gives 480 acres.
            Assert.Equal(480, Acres(tools.FindAliquotPart(section, "S/2 AND NE/4", Degrees, 5, JeffersonianSplitMode.Default)), 0);
            // "N10AC" comes out at 10 acres, checked to three decimals rather than whole acres.
            Assert.Equal(10, Acres(tools.FindAliquotPart(section, "N10AC", Degrees, 5, JeffersonianSplitMode.Default)), 3);
            // Bracketed text between the parts is left out.
            Assert.Equal(40, Acres(tools.FindAliquotPart(section, "NE/4 (OF THE) SW/4", Degrees, 5, JeffersonianSplitMode.Default)), 0);
        }

        [Fact]
        public void CutsKeepEveryPiece()
        {
            // A cut along the east edge leaves the polygon whole; a cut through a C's arms keeps
            // both arms.
            var square = new PolygonShape("POLYGON ((0 0, 0 10, 10 10, 10 0, 0 0))");
            // A line lying on the square's east edge splits off nothing, so the full 10 × 10 = 100
            // m² comes back.
            MultipolygonShape alongEdge = square.CutByLine(new LineShape("LINESTRING (10 10, 10 0)"), GeographyUnit.Meter, CutDirection.Vertically);
            Assert.Equal(100, alongEdge.GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6);
            var c = new PolygonShape("POLYGON ((0 0, 0 10, 10 10, 10 7, 3 7, 3 3, 10 3, 10 0, 0 0))");
            MultipolygonShape arms = c.CutByLine(new LineShape("LINESTRING (5 10, 5 0)"), GeographyUnit.Meter, CutDirection.Vertically);
            // The line x = 5 crosses both arms of the C: the left piece is 5 × 10 less the 2 × 4
            // notch, which is 42 m², and each arm is 5 × 3 = 15 m².
            Assert.Equal(3, arms.Polygons.Count);
            // The three pieces add up to the C's 100 − 7 × 4 = 72 m², so no area is lost or
            // doubled.
            Assert.Equal(c.GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), arms.GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6);
            // Short lines near a diamond's tips cut off just the tips.
            var diamond = new PolygonShape("POLYGON ((0 1, 1 0, 2 1, 1 2, 0 1))");
            // At y = 1.8 the diamond spans x 0.8 to 1.2, so the line cuts off a triangle of base
            // 0.4 and height 0.2, which is 0.04 m². The remaining 1.96 m² comes first.
            MultipolygonShape top = diamond.CutByLine(new LineShape("LINESTRING (0.8 1.8, 1.2 1.8)"), GeographyUnit.Meter, CutDirection.Horizontally);
            Assert.Equal(new[] { 1.96, 0.04 }, top.Polygons.Select(p => Math.Round(p.GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6)));
            MultipolygonShape right = diamond.CutByLine(new LineShape("LINESTRING (1.8 1.2, 1.8 0.8)"), GeographyUnit.Meter, CutDirection.Vertically);
            // The vertical cut at x = 1.8 mirrors the horizontal one and gives the same two areas
            // in the same order.
            Assert.Equal(new[] { 1.96, 0.04 }, right.Polygons.Select(p => Math.Round(p.GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6)));
        }

        [Fact]
        public void RejectsBadSectionsAndTolerances()
        {
            var tools = new JeffersonianTools();
            // The only change from a valid call is 100 in the fifth argument, which is rejected
            // with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => tools.Split(Section(5280, 5280), 8, Degrees, 100, JeffersonianSplitMode.Default, true));
            Assert.Throws<ArgumentNullException>(() => tools.SplitNorthSouth(null, Degrees, 5));
            Assert.True(tools.CanSplit(Section(5280, 5280), Degrees));
            // A small triangle given as WKT cannot be split, while the regular one-mile square
            // can.
            Assert.False(tools.CanSplit(new Feature("POLYGON ((0 0, 0.01 0.02, 0.02 0, 0 0))"), Degrees));
        }

        [Fact]
        public void SqlGeometryHelperOverlaysComeBackAsShapes()
        {
            // RectangleShape takes the upper-left then the lower-right corner: left spans x 0 to
            // 10 and right spans x 5 to 15, both y 0 to 10.
            var left = new RectangleShape(0, 10, 10, 0);
            var right = new RectangleShape(5, 10, 15, 0);
            // Each rectangle is 100 m² and they overlap on x 5 to 10, so both the difference and
            // the intersection are 5 × 10 = 50 m².
            Assert.Equal(50, SqlTypesGeometryHelper.GetDifference(left, right).GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6);
            Assert.Equal(50, ((AreaBaseShape)SqlTypesGeometryHelper.GetIntersection(left, right)).GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6);
            // A line's intersection with the rectangle comes back as a MultilineShape clipped to x
            // 0 to 10.
            var crossing = (MultilineShape)SqlTypesGeometryHelper.GetIntersection(new LineShape("LINESTRING (-5 5, 20 5)"), left);
            Assert.Equal("MULTILINESTRING ((0 5, 10 5))", crossing.GetWellKnownText());
            // A shape minus itself leaves nothing, and the helper returns null rather than an
            // empty shape.
            Assert.Null(SqlTypesGeometryHelper.GetDifference(left, left));
        }
    }
}
