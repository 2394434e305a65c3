/*
 * Tests Feature on its own: building it from WKT or a shape with "name:value" column strings,
 * reading its type, box and WKB, and cloning it. It also covers topology tests, overlay operations
 * whose empty results become null, buffering in decimal degrees, and invalid-reason text. The
 * SqlTypesGeometryHelper center, buffer and validity helpers are checked too, and a GeoJSON write
 * then read must give back an equal polygon and the same shape type.
 */
using System;
using System.Collections.Generic;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class FeatureTests
    {
        [Fact]
        public void FeaturesCarryShapesAndColumnValues()
        {
            // Each column string splits at its first colon, so "note:a:b" gives note = "a:b". The
            // space after "Name:" is dropped, and keys are then looked up without regard to case.
            var feature = new Feature("POLYGON ((0 0, 0 10, 10 10, 10 0, 0 0))", "a1", new[] { "Name: Lot 1", "note:a:b" });
            Assert.Equal("Lot 1", feature.ColumnValues["NAME"]);
            Assert.Equal("a:b", feature.ColumnValues["note"]);
            Assert.Equal(WellKnownType.Polygon, feature.GetWellKnownType());
            Assert.Equal(10, feature.GetBoundingBox().Width);
            // In WKB, byte 0 is the byte order and bytes 1–4 the geometry type. In big-endian form
            // a polygon's type 3 sits in byte 4.
            Assert.Equal(3, feature.GetWellKnownBinary(WkbByteOrder.BigEndian)[4]);

            // The named column "name" keeps the stored "Name" value despite the case difference,
            // and all other columns are dropped.
            Feature clone = feature.CloneDeep(new[] { "name" });
            Assert.Equal("a1", clone.Id);
            Assert.Single(clone.ColumnValues);
            Assert.IsType<PolygonShape>(clone.GetShape());

            var fromShape = new Feature(new PolygonShape("POLYGON ((0 0, 0 10, 10 10, 10 0, 0 0))") { Id = "p" }, new Dictionary<string, string> { { "k", "v" } });
            Assert.Equal("p", fromShape.Id);
            Assert.Equal("v", fromShape.ColumnValues["K"]);

            // A column string with no colon cannot be split into name and value.
            Assert.Throws<ArgumentException>(() => new Feature(new PointShape(1, 1), new[] { "no colon" }));
            Assert.Throws<ArgumentNullException>(() => feature.Contains(null));
        }

        [Fact]
        public void FeatureOperationsGoThroughNetTopologySuite()
        {
            // Rectangles span x 0–10 and x 5–15 over y 0–10. The union is 100 + 100 − 50 = 150,
            // the overlap 5 × 10 = 50, and right minus left is x 10–15, also 50.
            var left = new Feature(new RectangleShape(0, 10, 10, 0));
            var right = new Feature(new RectangleShape(5, 10, 15, 0), new[] { "id:2" });

            Assert.Equal(150, ((AreaBaseShape)Feature.Union(new[] { left, right }).GetShape()).GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6);
            Assert.Equal(50, ((AreaBaseShape)left.GetIntersection(right).GetShape()).GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6);
            Assert.Equal(50, ((AreaBaseShape)right.GetDifference(left).GetShape()).GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6);
            // A difference keeps the column values of the feature it is called on.
            Assert.Equal("2", right.GetDifference(left).ColumnValues["id"]);
            // An empty result of any type gives null.
            Assert.Null(left.GetIntersection(new Feature(new RectangleShape(20, 10, 30, 0))));
            Assert.Null(left.GetDifference(left));
            Assert.True(left.Intersects(right));
            Assert.True(left.Contains(new Feature(1, 1)));
            Assert.True(new Feature(1, 1).IsWithin(left));
            // These two share only the edge x = 10, which counts as touching.
            Assert.True(left.Touches(new Feature(new RectangleShape(10, 10, 20, 0))));

            // In decimal degrees the buffer distance becomes degrees of longitude at the center.
            Feature buffered = new Feature(0, 60).Buffer(1000, GeographyUnit.DecimalDegree, DistanceUnit.Meter);
            var box = buffered.GetBoundingBox();
            // 1000 m is about 0.0089932° on a sphere of radius 6371000 m. Dividing by cos 60° =
            // 0.5 gives about 0.017986°, and the box is twice that wide.
            double degrees = 1000 / (6371000 * Math.PI / 180) / Math.Cos(Math.PI / 3);
            Assert.Equal(2 * degrees, box.Width, 9);
            Assert.IsType<MultipolygonShape>(buffered.GetShape());

            // The edges from (0 0) to (10 10) and from (10 0) to (0 10) cross, so the ring is
            // invalid.
            var bowTie = new Feature("POLYGON ((0 0, 10 10, 10 0, 0 10, 0 0))");
            Assert.Contains("Self-intersection", bowTie.GetInvalidReason());
            Assert.Equal(string.Empty, left.GetInvalidReason());
        }

        [Fact]
        public void SqlTypesHelperCentersShrinksAndValidates()
        {
            // Every vertex of a multipoint or a line weighs the same in its center.
            Assert.Equal("POINT (4 0)", SqlTypesGeometryHelper.GetCenterPoint(new MultipointShape("MULTIPOINT (0 0, 4 0, 8 0)")).GetWellKnownText());
            // For (0 0), (4 0) and (8 0), each vertex counts once, so the mean x is 4.
            Assert.Equal("POINT (4 0)", SqlTypesGeometryHelper.GetCenterPoint(new LineShape("LINESTRING (0 0, 4 0, 8 0)")).GetWellKnownText());

            // A negative distance shrinks a shape in decimal degrees too.
            var square = new PolygonShape("POLYGON ((0 0, 0 1, 1 1, 1 0, 0 0))");
            double area = square.GetArea(GeographyUnit.DecimalDegree, AreaUnit.SquareMeters);
            Assert.True(SqlTypesGeometryHelper.Buffer(square, -0.01, GeographyUnit.DecimalDegree, DistanceUnit.Meter).GetArea(GeographyUnit.DecimalDegree, AreaUnit.SquareMeters) < area);
            Assert.True(((AreaBaseShape)new Feature(square).Buffer(-0.01, GeographyUnit.DecimalDegree, DistanceUnit.Meter).GetShape()).GetArea(GeographyUnit.DecimalDegree, AreaUnit.SquareMeters) < area);

            Assert.Equal("", SqlTypesGeometryHelper.GetInvalidReason(new Feature(square)));
        }

        [Fact]
        public void GeoJsonWritesAndReadsFeatures()
        {
            var polygon = new PolygonShape("POLYGON ((0 0, 0 10, 10 10, 10 0, 0 0), (2 2, 3 2, 3 3, 2 3, 2 2))");
            var feature = new Feature(polygon, new Dictionary<string, string> { { "name", "Lot 7" }, { "area", "100" } });

            // The bbox is written as min x, min y, max x, max y of the shape.
            string geoJson = feature.GetGeoJson();
            Assert.Contains("\"type\":\"Feature\"", geoJson);
            Assert.Contains("\"type\":\"Polygon\"", geoJson);
            Assert.Contains("\"name\":\"Lot 7\"", geoJson);
            Assert.Contains("\"bbox\":[0,0,10,10]", geoJson);

            Feature back = Feature.CreateFeatureFromGeoJson(geoJson);
            Assert.Equal("Lot 7", back.ColumnValues["name"]);
            var backPolygon = (PolygonShape)back.GetShape();
            // The comparison is topological, so a different vertex order or start point still
            // passes.
            Assert.True(backPolygon.IsTopologicallyEqual(polygon));
            Assert.Single(backPolygon.InnerRings);

            var line = new Feature(new MultilineShape("MULTILINESTRING ((0 0, 1 1), (2 2, 3 3))"));
            Assert.IsType<MultilineShape>(Feature.CreateFeatureFromGeoJson(line.GetGeoJson()).GetShape());
        }
    }
}
