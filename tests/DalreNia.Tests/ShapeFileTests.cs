/*
 * Exercises the shape file feature source end to end against real files in a temporary folder.
 * Each test first builds a file through CreateShapeFile, which creates the file with two columns,
 * opens it read-write and adds every feature in one committed transaction. The test then reopens
 * the file to check geometry, column values, the spatial index, projection export, SQL failures,
 * drawing, dBASE linking, or the rules on creating and opening. Record ids read back are 1-based
 * positions in add order, so the ids handed to the Feature constructor at creation are not what
 * later lookups use. Sources are closed before static methods such as BuildIndexFile rewrite the
 * index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class ShapeFileTests : IDisposable
    {
        /// <summary>
        /// Every file the tests create gets these columns: a 20-wide text NAME and an 8-wide float
        /// AREA with 2 decimals, so 12.345 reads back rounded as 12.35.
        /// </summary>
        private static readonly DbfColumn[] columns = { new DbfColumn("NAME", DbfColumnType.Character, 20, 0), new DbfColumn("AREA", DbfColumnType.Float, 8, 2) };
        /// <summary>
        /// Each test gets its own folder because xUnit builds a new instance for every test, and
        /// Dispose removes the folder with everything written inside it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ShapeFileTests-" + Guid.NewGuid().ToString("N"));

        public ShapeFileTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The name goes into both the id slot and the NAME column, but only the column survives
        /// the write, since records are later found by number. An omitted area goes in as an empty
        /// string.
        /// </summary>
        private static Feature CreateFeature(string wellKnownText, string name, string area = "")
        {
            return new Feature(wellKnownText, name, new Dictionary<string, string> { { "NAME", name }, { "AREA", area } });
        }

        /// <summary>
        /// A new shape file (with its empty index) holding the features, added in one transaction.
        /// </summary>
        private string CreateShapeFile(ShapeFileType shapeFileType, string name, IEnumerable<Feature> features)
        {
            string path = Path.Combine(folder, name + ".shp");
            // The static call writes the empty files. The instance must then be opened read-write
            // before the transaction, because a source opened with the default mode refuses the
            // commit (see ShapeFilesKeepTheirRules).
            ShapeFileFeatureSource.CreateShapeFile(shapeFileType, path, columns);
            ShapeFileFeatureSource source = new ShapeFileFeatureSource(path, ShapeFileReadWriteMode.ReadWrite);
            source.Open();
            source.BeginTransaction();
            foreach (Feature feature in features)
            {
                source.AddFeature(feature);
            }
            // Asserting the status here makes a failed write stop the test at its cause rather
            // than at a later read.
            Assert.Equal(TransactionResultStatus.Success, source.CommitTransaction().TransactionResultStatus);
            source.Close();
            return path;
        }

        private static string[] GetNamesInside(ShapeFileFeatureSource source, RectangleShape extent)
        {
            // Each hit is reduced to its NAME and the names are sorted, so results compare as
            // arrays whatever order the index returns them in.
            return source.GetFeaturesInsideBoundingBox(extent, ReturningColumnsType.AllColumns).Select(f => f.ColumnValues["NAME"]).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// Runs once per geometry type. The second and third features are copies of the shape
        /// shifted 100 and 200 along x, so the three never share a box.
        /// </summary>
        [Theory]
        [InlineData(ShapeFileType.Point, "POINT (1 2)", "POINT (25 26)")]
        [InlineData(ShapeFileType.Polyline, "LINESTRING (0 0, 1 1, 2 0)", "MULTILINESTRING ((20 20, 21 21), (25 25, 26 26))")]
        [InlineData(ShapeFileType.Polygon, "POLYGON ((0 0, 0 10, 10 10, 10 0, 0 0), (2 2, 4 2, 4 4, 2 4, 2 2))", "POLYGON ((20 20, 20 30, 30 30, 30 20, 20 20))")]
        public void ShapeFilesAreEditedInTransactionsAndReadBackWithTheirColumns(ShapeFileType shapeFileType, string shape, string movedShape)
        {
            BaseShape second = BaseShape.CreateShapeFromWellKnownData(shape);
            second.TranslateByOffset(100, 0);
            BaseShape third = BaseShape.CreateShapeFromWellKnownData(shape);
            third.TranslateByOffset(200, 0);
            string path = CreateShapeFile(shapeFileType, shapeFileType.ToString(), new[] { CreateFeature(shape, "first", "12.345"), CreateFeature(second.GetWellKnownText(), "second"), CreateFeature(third.GetWellKnownText(), "third") });

            ShapeFileFeatureSource source = new ShapeFileFeatureSource(path, ShapeFileReadWriteMode.ReadWrite);
            source.Open();
            source.BeginTransaction();
            // Ids here are record numbers: 2 is the copy shifted by 100, and 3 is the one shifted
            // by 200.
            source.UpdateFeature(new Feature(movedShape, "2", new Dictionary<string, string> { { "NAME", "moved" } }));
            source.DeleteFeature("3");
            Assert.Equal(TransactionResultStatus.Success, source.CommitTransaction().TransactionResultStatus);
            source.Close();

            source = new ShapeFileFeatureSource(path);
            source.Open();
            Assert.Equal(shapeFileType, source.GetShapeFileType());
            // The count stays 3 after the delete, and id 3 still yields a feature, only without
            // geometry.
            Assert.Equal(3, source.GetCount());
            Feature first = source.GetFeatureById("1", ReturningColumnsType.AllColumns);
            Assert.Equal(shape, first.GetWellKnownText());
            Assert.Equal("first", first.ColumnValues["NAME"]);
            Assert.Equal("12.35", first.ColumnValues["AREA"]);
            Feature moved = source.GetFeatureById("2", ReturningColumnsType.AllColumns);
            Assert.Equal(movedShape, moved.GetWellKnownText());
            Assert.Equal("moved", moved.ColumnValues["NAME"]);
            Assert.Null(source.GetFeatureById("3", ReturningColumnsType.NoColumns).GetWellKnownBinary());

            // The index followed the edits: the moved feature is found at its new place only, the
            // deleted one nowhere.
            Assert.Equal(new[] { "first" }, GetNamesInside(source, new RectangleShape(-1, 11, 11, -1)));
            // The moved shapes all lie between 20 and 30 on both axes, inside this 19 to 31 box.
            Assert.Equal(new[] { "moved" }, GetNamesInside(source, new RectangleShape(19, 31, 31, 19)));
            // This box spans x 90 to 300 and so covers where records 2 and 3 were first written.
            // Finding nothing there shows that the old entry of 2 and the entry of 3 are both
            // gone.
            Assert.Empty(GetNamesInside(source, new RectangleShape(90, 300, 300, -1)));
            source.Close();

            // A rebuilt index leaves the deleted record out too.
            ShapeFileFeatureSource.BuildIndexFile(path, BuildIndexMode.Rebuild);
            // The same object is reopened after the static rebuild. The box from -1 to 300 covers
            // every place any record ever had, and still only the two live records come back.
            source.Open();
            Assert.Equal(new[] { "first", "moved" }, GetNamesInside(source, new RectangleShape(-1, 300, 300, -1)));
            source.Close();
        }

        [Fact]
        public void SpatialIndexIsBuiltAndRebuiltAndQueriedByExtent()
        {
            List<Feature> squares = new List<Feature>();
            for (int x = 0; x < 20; x++)
            {
                for (int y = 0; y < 20; y++)
                {
                    // Each square runs from (x, y) to (x+1, y+1) and is named x-y.
                    squares.Add(CreateFeature(string.Format("POLYGON (({0} {1}, {0} {2}, {3} {2}, {3} {1}, {0} {1}))", x, y, y + 1, x + 1), x + "-" + y));
                }
            }
            string path = CreateShapeFile(ShapeFileType.Polygon, "grid", squares);
            // The extent cuts only the squares whose lower corner is 2, 3 or 4 on each axis: nine
            // names, already in sorted order.
            string[] expected = { "2-2", "2-3", "2-4", "3-2", "3-3", "3-4", "4-2", "4-3", "4-4" };
            // RectangleShape takes left, top, right, bottom, so this is x and y from 2.5 to 4.5.
            RectangleShape extent = new RectangleShape(2.5, 4.5, 4.5, 2.5);

            // The index kept up while the 400 squares went in.
            ShapeFileFeatureSource source = new ShapeFileFeatureSource(path);
            source.Open();
            Assert.True(source.UsingSpatialIndex);
            Assert.Equal(expected, GetNamesInside(source, extent));
            source.Close();

            File.Delete(Path.ChangeExtension(path, ".idx"));
            File.Delete(Path.ChangeExtension(path, ".ids"));
            // With both index files removed, opening is expected to fail with
            // InvalidOperationException until the index is built again.
            Assert.Throws<InvalidOperationException>(() => new ShapeFileFeatureSource(path).Open());

            int indexed = 0;
            // Counts one event per record indexed. The event is static on the class, so the
            // handler is removed in finally to keep it from counting builds made by other tests.
            EventHandler<BuildingIndexShapeFileFeatureSourceEventArgs> count = (sender, e) => indexed++;
            ShapeFileFeatureSource.BuildingIndex += count;
            try
            {
                ShapeFileFeatureSource.BuildIndexFile(path);
                // A second default build over an existing index raises no events, so the count
                // stays at 400. Only BuildIndexMode.Rebuild walks the records again, bringing the
                // count to 800.
                ShapeFileFeatureSource.BuildIndexFile(path);
                Assert.Equal(400, indexed);
                ShapeFileFeatureSource.BuildIndexFile(path, BuildIndexMode.Rebuild);
                Assert.Equal(800, indexed);
            }
            finally
            {
                ShapeFileFeatureSource.BuildingIndex -= count;
            }

            source = new ShapeFileFeatureSource(path);
            source.Open();
            Assert.Equal(expected, GetNamesInside(source, extent));
            // Only square 19-19 reaches past 19.5 on both axes.
            Assert.Equal(new[] { "19-19" }, GetNamesInside(source, new RectangleShape(19.5, 30, 30, 19.5)));
            source.Close();
        }

        [Fact]
        public void DeletedRecordsAreLeftOutWhenSavedToAProjection()
        {
            string path = CreateShapeFile(ShapeFileType.Point, "deleted", new[] { CreateFeature("POINT (1 1)", "a"), CreateFeature("POINT (2 2)", "b"), CreateFeature("POINT (3 3)", "c") });
            ShapeFileFeatureSource source = new ShapeFileFeatureSource(path, ShapeFileReadWriteMode.ReadWrite);
            source.Open();
            source.BeginTransaction();
            // Record 2, the point b at (2, 2), is deleted before the export.
            source.DeleteFeature("2");
            Assert.Equal(TransactionResultStatus.Success, source.CommitTransaction().TransactionResultStatus);
            source.Close();

            string target = Path.Combine(folder, "projected.shp");
            // Projecting from EPSG 4326 to itself leaves coordinates as they are. The 0 to 4 box
            // therefore still covers every point, and only the deleted record is missing.
            string wgs84 = ManagedProj4Projection.GetEpsgParametersString(4326);
            ShapeFileFeatureSource.SaveToProjection(path, target, new ManagedProj4Projection(wgs84, wgs84), OverwriteMode.Overwrite);

            ShapeFileFeatureSource projected = new ShapeFileFeatureSource(target);
            projected.Open();
            Assert.Equal(new[] { "a", "c" }, GetNamesInside(projected, new RectangleShape(0, 4, 4, 0)));
            projected.Close();
        }

        [Fact]
        public void FailedSqlStatementsLeaveTheSourceReadable()
        {
            string path = CreateShapeFile(ShapeFileType.Point, "sql", new[] { CreateFeature("POINT (1 1)", "a") });
            ShapeFileFeatureSource source = new ShapeFileFeatureSource(path, ShapeFileReadWriteMode.ReadWrite);
            source.Open();
            // Each malformed statement must throw. The read afterwards checks that the same open
            // source still answers.
            Assert.ThrowsAny<Exception>(() => source.ExecuteNonQuery("UPDATE sql SET"));
            Assert.ThrowsAny<Exception>(() => source.ExecuteScalar("SELECT FROM sql"));
            Assert.ThrowsAny<Exception>(() => source.ExecuteQuery("SELECT FROM sql"));
            Assert.Equal("a", source.GetFeatureById("1", ReturningColumnsType.AllColumns).ColumnValues["NAME"]);
            source.Close();
        }

        [Fact]
        public void ShapeFileFeatureLayerDrawsItsFeatures()
        {
            // A 50-by-50 square lies in the lower-left quarter of the 100-by-100 extent drawn
            // below.
            string path = CreateShapeFile(ShapeFileType.Polygon, "layer", new[] { CreateFeature("POLYGON ((0 0, 0 50, 50 50, 50 0, 0 0))", "square") });
            ShapeFileFeatureLayer layer = new ShapeFileFeatureLayer(path);
            layer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle = new AreaStyle(new GeoSolidBrush(GeoColor.StandardColors.Red));
            // The area style is applied from level 1 through level 20, so it holds at whatever
            // zoom level the drawn extent falls in.
            layer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            // A 100-pixel image of a 100-meter extent maps one unit to one pixel, with pixel rows
            // counted down from the top.
            Bitmap bitmap = LayerDrawing.Draw(100, 100, new RectangleShape(0, 100, 100, 0), GeographyUnit.Meter, layer);
            layer.Close();

            // Pixel (25, 75) is world point (25, 25), inside the square, so it must be opaque red.
            // Pixel (75, 25) is world point (75, 75), outside the square.
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), bitmap.GetPixel(25, 75));
            Assert.NotEqual(Color.FromArgb(255, 255, 0, 0), bitmap.GetPixel(75, 25));
        }

        [Fact]
        public void DbfColumnsAreLinkedToFeatures()
        {
            string path = CreateShapeFile(ShapeFileType.Point, "link", new[] { CreateFeature("POINT (1 1)", "A", "1"), CreateFeature("POINT (2 2)", "B", "2") });
            // The .dbf written beside the .shp is linked through its NAME column to a KEY value
            // the caller passes in. The link names are given in brackets, while the lookup
            // dictionary uses the bare KEY.
            DbfLinkDataSource link = new DbfLinkDataSource(Path.ChangeExtension(path, ".dbf")) { DataSourceLinkColumnName = "[NAME]", FeatureSourceLinkColumnName = "[KEY]" };
            link.Open();
            Assert.Equal(new[] { "NAME", "AREA" }, link.GetColumnNames());
            // KEY B matches the record named B, whose AREA of 2 comes back with two decimals. An
            // unmatched key C yields an empty result.
            Assert.Equal("2.00", link.GetLinkColumnValues(new Dictionary<string, string> { { "KEY", "B" } }, new[] { "AREA" })["AREA"]);
            Assert.Empty(link.GetLinkColumnValues(new Dictionary<string, string> { { "KEY", "C" } }, new[] { "AREA" }));
            link.Close();
        }

        [Fact]
        public void ShapeFilesKeepTheirRules()
        {
            string path = Path.Combine(folder, "rules.shp");
            // DESCRIPTION is 11 characters, past the 10-character limit on dBASE field names, and
            // a 255-wide text column is refused too. Neither failed attempt may leave a .shp
            // behind.
            Assert.ThrowsAny<ArgumentException>(() => ShapeFileFeatureSource.CreateShapeFile(ShapeFileType.Point, path, new[] { new DbfColumn("DESCRIPTION", DbfColumnType.Character, 10, 0) }));
            Assert.ThrowsAny<ArgumentException>(() => ShapeFileFeatureSource.CreateShapeFile(ShapeFileType.Point, path, new[] { new DbfColumn("NOTE", DbfColumnType.Character, 255, 0) }));
            Assert.False(File.Exists(path));

            path = CreateShapeFile(ShapeFileType.Point, "rules", new[] { CreateFeature("POINT (1 1)", "a") });
            // The source is opened with the default mode: the transaction starts and accepts the
            // feature, and only CommitTransaction throws.
            ShapeFileFeatureSource readOnly = new ShapeFileFeatureSource(path);
            readOnly.Open();
            readOnly.BeginTransaction();
            readOnly.AddFeature(CreateFeature("POINT (2 2)", "b"));
            Assert.Throws<InvalidOperationException>(() => readOnly.CommitTransaction());
            readOnly.Close();

            // The .dbf is moved away and back before the .shx is deleted, so each
            // FileNotFoundException comes from one missing file alone.
            string dbf = Path.ChangeExtension(path, ".dbf");
            File.Move(dbf, dbf + ".away");
            Assert.Throws<FileNotFoundException>(() => new ShapeFileFeatureSource(path).Open());
            File.Move(dbf + ".away", dbf);
            File.Delete(Path.ChangeExtension(path, ".shx"));
            Assert.Throws<FileNotFoundException>(() => new ShapeFileFeatureSource(path).Open());
        }
    }
}
