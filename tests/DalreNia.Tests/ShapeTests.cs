/*
 * Checks the geometry types apart from any file. The tests cover conversion to and from well-known
 * text and binary, measurement in chosen units, overlays and spatial predicates, validation, and
 * the exceptions raised for bad arguments. Expected values are worked out by hand from small
 * rectangles and lines, so each number in an assertion can be traced back to the coordinates
 * given.
 */
using System;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class ShapeTests
    {
        /// <summary>
        /// A 100 by 100 square with a 10 by 10 hole at (10, 10), giving 9900 square units of area
        /// and 440 of perimeter.
        /// </summary>
        private const string SquareWithHole = "POLYGON ((0 0, 0 100, 100 100, 100 0, 0 0), (10 10, 20 10, 20 20, 10 20, 10 10))";

        [Fact]
        public void ShapesGoToWellKnownTextAndBinaryAndBack()
        {
            var polygon = (PolygonShape)BaseShape.CreateShapeFromWellKnownData(SquareWithHole);
            Assert.Equal(WellKnownType.Polygon, polygon.GetWellKnownType());
            Assert.Single(polygon.InnerRings);
            // RingOrder.Unknown writes the rings as they were read, so the text matches the input
            // exactly.
            Assert.Equal(SquareWithHole, polygon.GetWellKnownText(RingOrder.Unknown));

            // Byte order is chosen on write, and reading the big-endian form back must give the
            // same topology.
            var fromBigEndian = (PolygonShape)BaseShape.CreateShapeFromWellKnownData(polygon.GetWellKnownBinary(WkbByteOrder.BigEndian));
            Assert.True(fromBigEndian.IsTopologicallyEqual(polygon));

            // Outer rings are written clockwise unless asked otherwise, inner rings the other way.
            var counterclockwise = new PolygonShape(polygon.GetWellKnownBinary(RingOrder.Counterclockwise));
            // Going counterclockwise from (0, 0) with y up, the next corner is (100, 0). The
            // default text goes to (0, 100) instead.
            Assert.Equal(new Vertex(100, 0), counterclockwise.OuterRing.Vertices[1]);
            Assert.Equal(new Vertex(0, 100), new PolygonShape(polygon.GetWellKnownText()).OuterRing.Vertices[1]);

            var line = new LineShape("LINESTRING (1 2, 3 4)");
            Assert.Equal(new Vertex(3, 4), line.Vertices[1]);
            Assert.Equal("POINT (1 2)", new PointShape(1, 2).GetWellKnownText());
            var collection = (GeometryCollectionShape)BaseShape.CreateShapeFromWellKnownData("GEOMETRYCOLLECTION (POINT (1 2), LINESTRING (0 0, 1 1))");
            // Members keep their order, so index 1 is the LINESTRING.
            Assert.IsType<LineShape>(collection.Shapes[1]);

            // A rectangle is written as a polygon and read back as its bounding rectangle.
            var rectangle = new RectangleShape(new RectangleShape(0, 10, 20, 0).GetWellKnownBinary());
            // Width 20 and top 10 confirm the constructor order of left, top, right, bottom.
            Assert.Equal(20, rectangle.Width);
            Assert.Equal(10, rectangle.UpperLeftPoint.Y);
        }

        [Fact]
        public void MeasuresInTheUnitsOffered()
        {
            var square = new RectangleShape(0, 100, 100, 0);
            // 100 m by 100 m is 10000 square metres, which is one hectare.
            Assert.Equal(1, square.GetArea(GeographyUnit.Meter, AreaUnit.Hectares), 9);
            // The 400 m perimeter converted at 0.3048 m per foot.
            Assert.Equal(400 / 0.3048, square.GetPerimeter(GeographyUnit.Meter, DistanceUnit.Feet), 6);
            // With the map in feet, each 100-unit side is 30.48 m.
            Assert.Equal(100 * 100 * 0.3048 * 0.3048, square.GetArea(GeographyUnit.Feet, AreaUnit.SquareMeters), 6);

            var holed = new PolygonShape(SquareWithHole);
            Assert.Equal(9900, holed.GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6);
            Assert.Equal(440, holed.GetPerimeter(GeographyUnit.Meter, DistanceUnit.Meter), 6);

            // Decimal degrees are measured on a sphere of radius 6371 km.
            double kmPerDegree = 6371 * Math.PI / 180;
            var equator = new LineShape(new[] { new Vertex(0, 0), new Vertex(1, 0) });
            Assert.Equal(kmPerDegree, equator.GetLength(GeographyUnit.DecimalDegree, DistanceUnit.Kilometer), 6);
            var oneDegreeCell = new RectangleShape(0, 1, 1, 0);
            // Spherical cell area is R squared, times the longitude span in radians, times the
            // difference of the sines of the two latitudes; here that is sin 1 degree minus sin 0.
            double expectedArea = 6371 * 6371 * (Math.PI / 180) * Math.Sin(Math.PI / 180);
            Assert.Equal(expectedArea, oneDegreeCell.GetArea(GeographyUnit.DecimalDegree, AreaUnit.SquareKilometers), 3);

            // A 3-4-5 triangle gives 5 m, expressed here in feet.
            Assert.Equal(5 / 0.3048, new PointShape(0, 0).GetDistanceTo(new PointShape(3, 4), GeographyUnit.Meter, DistanceUnit.Feet), 9);
            // The nearest point of the vertical line at x 1 is (1, 0), one degree along the
            // equator from the origin.
            Assert.Equal(kmPerDegree, new PointShape(0, 0).GetDistanceTo(new LineShape(new[] { new Vertex(1, -5), new Vertex(1, 5) }), GeographyUnit.DecimalDegree, DistanceUnit.Kilometer), 6);

            // Measured back from the last point (1, 0), a quarter of a degree lands at x 0.75.
            var pointHalfway = equator.GetPointOnALine(StartingPoint.LastPoint, kmPerDegree / 4, GeographyUnit.DecimalDegree, DistanceUnit.Kilometer);
            Assert.Equal(0.75, pointHalfway.X, 9);
        }

        [Fact]
        public void OverlaysAndSpatialTests()
        {
            // left spans x 0 to 10 and right spans x 5 to 15, both over y 0 to 10, so they share a
            // 5-by-10 strip. touching shares only the edge x = 10.
            var left = new RectangleShape(0, 10, 10, 0);
            var right = new RectangleShape(5, 10, 15, 0);
            var farAway = new RectangleShape(100, 110, 110, 100);
            var touching = new RectangleShape(10, 10, 20, 0);

            // The union is 100 + 100 - 50 = 150, and the intersection and the difference are each
            // 50.
            Assert.Equal(150, left.Union(right).GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6);
            Assert.Equal(50, left.GetIntersection((AreaBaseShape)right).GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6);
            Assert.Equal(50, left.GetDifference(right).GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6);
            // Shapes with no common area yield null, as does a shape minus itself.
            Assert.Null(left.GetIntersection((AreaBaseShape)farAway));
            Assert.Null(left.GetDifference(left));
            // The intersection of the two rectangles is written with the same vertex order as a
            // rectangle built directly on that strip.
            Assert.Equal(new RectangleShape(5, 10, 10, 0).GetWellKnownText(), left.GetIntersection(right).GetWellKnownText());

            // A round buffer of 8 segments a quarter is a 32-gon inside the true circle.
            double bufferArea = new PointShape(0, 0).Buffer(10, GeographyUnit.Meter, DistanceUnit.Meter).GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters);
            // A 32-gon inscribed in radius 10 has area one half times n times r squared times
            // sin(2 pi / n). That is about 312.1, against 314.2 for the circle.
            Assert.Equal(0.5 * 32 * 100 * Math.Sin(2 * Math.PI / 32), bufferArea, 6);
            double squareBufferArea = new LineShape(new[] { new Vertex(0, 0), new Vertex(10, 0) }).Buffer(1, 8, BufferCapType.Square, GeographyUnit.Meter, DistanceUnit.Meter).GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters);
            // Square caps extend the 10-unit line by 1 at each end, giving a strip 12 long and 2
            // wide, so the area is 24.
            Assert.Equal(24, squareBufferArea, 6);

            Assert.True(left.Contains(new PointShape(1, 1)));
            Assert.True(new PointShape(1, 1).IsWithin(left));
            Assert.True(left.Intersects(right));
            // Sharing only an edge counts as touching but not as overlapping.
            Assert.True(left.Touches(touching));
            Assert.False(left.Overlaps(touching));
            Assert.True(left.IsDisjointed(farAway));
            Assert.True(new LineShape(new[] { new Vertex(-5, 5), new Vertex(5, 5) }).Crosses(left));

            var lineInside = new LineShape(new[] { new Vertex(-5, 5), new Vertex(20, 5) }).GetIntersection(left);
            // The line from x -5 to 20 is clipped to the square's span of x 0 to 10, leaving a
            // length of 10.
            Assert.Equal(10, lineInside.GetLength(GeographyUnit.Meter, DistanceUnit.Meter), 9);

            var line = new LineShape(new[] { new Vertex(1, 0), new Vertex(2, 0) });
            // A positive 90-degree turn about the origin moves (2, 0) to (0, 2), which is
            // counterclockwise.
            line.Rotate(new PointShape(0, 0), 90);
            Assert.Equal(2, line.Vertices[1].Y, 9);
            Assert.Equal(0, line.Vertices[1].X, 9);
        }

        [Fact]
        public void ValidationTellsWhyAShapeIsInvalid()
        {
            var bowTie = new PolygonShape("POLYGON ((0 0, 10 10, 10 0, 0 10, 0 0))");
            // The simple check passes the bow tie. Only the advanced check finds its crossing
            // edges and names the error.
            Assert.True(bowTie.Validate(ShapeValidationMode.Simple).IsValid);
            ShapeValidationResult result = bowTie.Validate(ShapeValidationMode.Advanced);
            Assert.False(result.IsValid);
            Assert.Contains("Self-intersection", result.ValidationErrors);

            // A one-vertex line and an empty multipolygon fail even the simple check.
            Assert.False(new LineShape(new[] { new Vertex(0, 0) }).Validate(ShapeValidationMode.Simple).IsValid);
            Assert.False(new MultipolygonShape().Validate(ShapeValidationMode.Simple).IsValid);
            // An open ring of three vertices is closed when written, so it is valid.
            Assert.True(new RingShape(new[] { new Vertex(0, 0), new Vertex(1, 0), new Vertex(0, 1) }).Validate(ShapeValidationMode.Advanced).IsValid);
        }

        [Fact]
        public void BadInputIsRejected()
        {
            Assert.Throws<ArgumentException>(() => BaseShape.CreateShapeFromWellKnownData("POLYGON ((0 0, 1"));
            Assert.Throws<ArgumentException>(() => BaseShape.CreateShapeFromWellKnownData(new byte[] { 1, 2, 3 }));
            Assert.Throws<ArgumentException>(() => new PointShape("LINESTRING (0 0, 1 1)"));
            // The cast picks the string overload, which is expected to throw ArgumentNullException
            // rather than plain ArgumentException.
            Assert.Throws<ArgumentNullException>(() => BaseShape.CreateShapeFromWellKnownData((string)null));
            Assert.Throws<ArgumentNullException>(() => new RectangleShape().Intersects(null));
            // An empty line has no bounding box, so asking for one is an invalid operation.
            Assert.Throws<InvalidOperationException>(() => new LineShape().GetBoundingBox());
            // A segment count of 2, passed as the second argument, is expected to be out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => new PointShape().Buffer(1, 2, GeographyUnit.Meter, DistanceUnit.Meter));
        }
    }
}
