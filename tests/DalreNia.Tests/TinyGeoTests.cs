/*
 * Round-trips in-memory layers and shape files through TinyGeo files, checking shape types,
 * bounding boxes within a tolerance, and that only the chosen NAME column is kept. Create writes a
 * file from the layer built by Layer, and AssertFeatures maps each feature read back to its source
 * WKT through its NAME, without relying on the order or ids read back. Further tests cover
 * passwords, encrypting and decrypting whole files, choosing a precision that keeps a large
 * polygon whole, and refusing an empty layer. Each instance writes into its own temporary folder,
 * which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class TinyGeoTests : IDisposable
    {
        // Files are written at 5 m; a coordinate read back may be off by half a grid cell, which at
        // 5 m is under 5 m (about 4.5e-5 degrees).
        private const double Precision = 5;
        /// <summary>
        /// Precision is turned into degrees here, since the layers are in decimal degrees and boxes
        /// are compared in that unit.
        /// </summary>
        private const double Tolerance = Precision / 111319.49;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "tinygeo-" + Guid.NewGuid().ToString("N"));

        public TinyGeoTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static string[] Shapes(WellKnownType type)
        {
            // Samples for each type, all near (10, 20) except one point. Any type other than Point
            // and Line gets polygons.
            switch (type)
            {
                case WellKnownType.Point:
                    return new[] { "POINT(10.1 20.2)", "POINT(10.55 20.95)", "POINT(-3.25 40.125)" };
                case WellKnownType.Line:
                    return new[] { "LINESTRING(10 20,10.5 20.3,11 20.1)", "LINESTRING(10.2 20.6,10.8 20.9)" };
                default:
                    return new[] { "POLYGON((10 20,11 20,11 21,10 21,10 20))", "POLYGON((10.2 21.1,10.9 21.1,10.5 21.4,10.2 21.1))" };
            }
        }

        // Features "1".."n" with a NAME and a KIND column each; the files take NAME only.
        private static InMemoryFeatureLayer Layer(IEnumerable<string> wkts)
        {
            FeatureSourceColumn[] columns = { new FeatureSourceColumn("NAME", "String", 10), new FeatureSourceColumn("KIND", "String", 10) };
            // Ids run from 1 in list order, and the names n1, n2, ... carry the same number, which
            // AssertFeatures uses to find the source WKT.
            List<Feature> features = wkts.Select((wkt, i) => new Feature(wkt, (i + 1).ToString(),
                new Dictionary<string, string> { { "KIND", "k" + (i + 1) }, { "NAME", "n" + (i + 1) } })).ToList();
            return new InMemoryFeatureLayer(columns, features);
        }

        private string Create(string name, string[] wkts, WellKnownType type, string password, double precision = Precision)
        {
            string path = Path.Combine(folder, name + ".lorrotro");
            // NAME is the only column written. The password, precision and geometry type come from
            // the caller, and text is written in UTF-8.
            TinyGeoFeatureSource.CreateTinyGeoFile(path, Layer(wkts), GeographyUnit.DecimalDegree, new[] { "NAME" }, password, precision, Encoding.UTF8, type);
            return path;
        }

        private static void AssertBox(RectangleShape expected, RectangleShape actual)
        {
            // Each corner coordinate may differ from the expected one by up to Tolerance in either
            // direction.
            Assert.InRange(actual.UpperLeftPoint.X, expected.UpperLeftPoint.X - Tolerance, expected.UpperLeftPoint.X + Tolerance);
            Assert.InRange(actual.UpperLeftPoint.Y, expected.UpperLeftPoint.Y - Tolerance, expected.UpperLeftPoint.Y + Tolerance);
            Assert.InRange(actual.LowerRightPoint.X, expected.LowerRightPoint.X - Tolerance, expected.LowerRightPoint.X + Tolerance);
            Assert.InRange(actual.LowerRightPoint.Y, expected.LowerRightPoint.Y - Tolerance, expected.LowerRightPoint.Y + Tolerance);
        }

        private static RectangleShape BoxOf(string[] wkts)
        {
            // Starts from the first box, which the loop then includes again with no effect.
            // Callers always pass at least one WKT.
            RectangleShape box = new Feature(wkts[0]).GetBoundingBox();
            foreach (string wkt in wkts)
            {
                box.ExpandToInclude(new Feature(wkt));
            }
            return box;
        }

        // Every feature comes back once, with its shape type, its place and its NAME alone.
        private static void AssertFeatures(string[] wkts, TinyGeoFeatureSource source)
        {
            Collection<Feature> features = source.GetAllFeatures(ReturningColumnsType.AllColumns);
            Assert.Equal(wkts.Length, features.Count);
            foreach (Feature feature in features)
            {
                // KIND must have been dropped, leaving NAME as the only key.
                Assert.Equal(new[] { "NAME" }, feature.ColumnValues.Keys);
                Assert.StartsWith("n", feature.ColumnValues["NAME"]);
                // For example, n3 maps back to wkts[2], the WKT that feature was made from.
                Feature expected = new Feature(wkts[int.Parse(feature.ColumnValues["NAME"].Substring(1)) - 1]);
                Assert.Equal(expected.GetWellKnownType(), feature.GetWellKnownType());
                // Boxes are compared instead of exact vertices because coordinates come back
                // rounded to the precision.
                AssertBox(expected.GetBoundingBox(), feature.GetBoundingBox());
            }
        }

        [Theory]
        [InlineData(WellKnownType.Point, TinyGeoFileType.Point)]
        [InlineData(WellKnownType.Line, TinyGeoFileType.Polyline)]
        [InlineData(WellKnownType.Polygon, TinyGeoFileType.Polygon)]
        public void FeatureLayerBecomesATinyGeoFileThatReadsBack(WellKnownType type, TinyGeoFileType fileType)
        {
            string[] wkts = Shapes(type);
            TinyGeoFeatureSource source = new TinyGeoFeatureSource(Create("layer", wkts, type, string.Empty));
            source.Open();

            // Each well-known type maps to its own file type, with Line mapping to Polyline.
            Assert.Equal(fileType, source.GetTinyGeoFileType());
            Assert.Equal(new[] { "NAME" }, source.GetColumns().Select(c => c.ColumnName));
            AssertFeatures(wkts, source);
            AssertBox(BoxOf(wkts), source.GetBoundingBox());
            // An id read back finds its feature again.
            Feature first = source.GetAllFeatures(ReturningColumnsType.AllColumns)[0];
            // Looking up the id that was read back returns the same NAME.
            Assert.Equal(first.ColumnValues["NAME"], source.GetFeatureById(first.Id, ReturningColumnsType.AllColumns).ColumnValues["NAME"]);
            source.Close();
        }

        [Fact]
        public void ShapeFileBecomesATinyGeoFileThatReadsBack()
        {
            string[] wkts = Shapes(WellKnownType.Polygon);
            string shapeFile = Path.Combine(folder, "areas.shp");
            // KIND is declared before NAME, so the NAME column must be picked by its name, not by
            // its position.
            ShapeFileFeatureSource.CreateShapeFile(ShapeFileType.Polygon, shapeFile, new[] { new DbfColumn("KIND", DbfColumnType.Character, 10, 0), new DbfColumn("NAME", DbfColumnType.Character, 10, 0) });
            ShapeFileFeatureSource shapes = new ShapeFileFeatureSource(shapeFile, ShapeFileReadWriteMode.ReadWrite);
            shapes.Open();
            shapes.BeginTransaction();
            foreach (Feature feature in Layer(wkts).InternalFeatures)
            {
                shapes.AddFeature(feature);
            }
            shapes.CommitTransaction();
            shapes.Close();

            // Without a precision the file is written at the optimal one, under 5 m for these shapes.
            double precision = TinyGeoFeatureSource.GetOptimalPrecision(shapeFile, GeographyUnit.DecimalDegree, DistanceUnit.Meter, TinyGeoPrecisionMode.PreventSplitting);
            // The optimal precision computed from the shape file matches the one computed from the
            // same features in a layer.
            Assert.Equal(TinyGeoFeatureSource.GetOptimalPrecision(Layer(wkts), GeographyUnit.DecimalDegree, DistanceUnit.Meter, TinyGeoPrecisionMode.PreventSplitting), precision);
            Assert.InRange(precision, 0, Precision);
            string path = Path.Combine(folder, "areas.lorrotro");
            // No password is given, so the file opens below without one.
            TinyGeoFeatureSource.CreateTinyGeoFile(path, shapeFile, GeographyUnit.DecimalDegree, new[] { "NAME" });
            TinyGeoFeatureSource source = new TinyGeoFeatureSource(path);
            source.Open();
            Assert.Equal(new[] { "NAME" }, source.GetColumns().Select(c => c.ColumnName));
            AssertFeatures(wkts, source);
            AssertBox(BoxOf(wkts), source.GetBoundingBox());
            source.Close();

            // Only names ending in .lorrotro are taken.
            Assert.Throws<ArgumentException>(() => TinyGeoFeatureSource.CreateTinyGeoFile(Path.Combine(folder, "areas.tgf"), shapeFile, GeographyUnit.DecimalDegree, new[] { "NAME" }, Precision));
        }

        [Fact]
        public void PasswordFileOpensOnlyWithItsPassword()
        {
            string[] wkts = Shapes(WellKnownType.Polygon);
            string path = Create("secret", wkts, WellKnownType.Polygon, "s3cret");

            // Opened with the same password it was created with, every feature reads back.
            TinyGeoFeatureSource source = new TinyGeoFeatureSource(path, "s3cret");
            source.Open();
            AssertFeatures(wkts, source);
            source.Close();

            // A wrong password, or none, leaves the allocation table unreadable.
            Assert.Equal("The File is incorrect!", Assert.ThrowsAny<Exception>(() => new TinyGeoFeatureSource(path, "wrong").Open()).Message);
            Assert.Equal("The File is incorrect!", Assert.ThrowsAny<Exception>(() => new TinyGeoFeatureSource(path).Open()).Message);
        }

        [Fact]
        public void EncryptAndDecryptTinyGeoFile()
        {
            string[] wkts = Shapes(WellKnownType.Line);
            string plain = Create("plain", wkts, WellKnownType.Line, string.Empty);
            string encrypted = Path.Combine(folder, "encrypted.lorrotro");
            string decrypted = Path.Combine(folder, "decrypted.lorrotro");

            // Encrypts the plain file under a new password. The bytes must change, and the result
            // must open with that password.
            TinyGeoFeatureSource.EncryptTinyGeoFile(plain, encrypted, "pw");
            Assert.NotEqual(File.ReadAllBytes(plain), File.ReadAllBytes(encrypted));
            TinyGeoFeatureSource source = new TinyGeoFeatureSource(encrypted, "pw");
            source.Open();
            AssertFeatures(wkts, source);
            source.Close();

            TinyGeoFeatureSource.DecryptTinyGeoFile(encrypted, decrypted, "pw");
            // Decrypting restores the plain file byte for byte.
            Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(decrypted));
        }

        // A polygon 10 degrees wide is cut into grid cells at a fine precision; at the optimal
        // precision it stays whole.
        [Fact]
        public void OptimalPrecisionPreventsSplitting()
        {
            // A 10-by-10-degree square and a small triangle inside it.
            string[] wkts = { "POLYGON((0 0,10 0,10 10,0 10,0 0))", "POLYGON((1 1,2 1,2 2,1 1))" };
            double precision = TinyGeoFeatureSource.GetOptimalPrecision(Layer(wkts), GeographyUnit.DecimalDegree, DistanceUnit.Meter, TinyGeoPrecisionMode.PreventSplitting);
            // The optimal precision is expected to fall between 5 m and 1000 m, coarser than the 5
            // m default.
            Assert.InRange(precision, Precision, 1000);

            TinyGeoFeatureSource whole = new TinyGeoFeatureSource(Create("whole", wkts, WellKnownType.Polygon, string.Empty, precision));
            whole.Open();
            Assert.Equal(2, whole.GetAllFeatures(ReturningColumnsType.AllColumns).Count);
            whole.Close();

            TinyGeoFeatureSource split = new TinyGeoFeatureSource(Create("split", wkts, WellKnownType.Polygon, string.Empty));
            split.Open();
            // At the default 5 m the large square is cut into several pieces, so more than two
            // features come back.
            Assert.True(split.GetAllFeatures(ReturningColumnsType.AllColumns).Count > 2);
            split.Close();
        }

        [Fact]
        public void EmptyLayerIsRefused()
        {
            // An empty WKT array gives a layer with no features, and creating the file fails with
            // a message saying so.
            Exception e = Assert.ThrowsAny<Exception>(() => Create("empty", new string[0], WellKnownType.Point, string.Empty));
            Assert.Contains("has no record", e.Message);
        }
    }
}
