/*
 * Reads and writes MapInfo TAB and MIF/MID tables, both through MitabAPI's C-style calls and
 * through TabFeatureSource, and checks geometry, columns, styles, indexes and error codes. Every
 * test instance copies the MapInfoData files into a fresh temp folder in its constructor and
 * deletes that folder in Dispose. This lets tests delete, patch or add files without touching the
 * originals or each other. Files opened with mitab_c_open or mitab_c_create are closed with
 * mitab_c_close, mostly in a finally block, and TabFeatureSource is opened before it is queried
 * and closed afterwards. Feature ids start at 1.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    /// <summary>
    /// Reads the tables of MapInfoData (made by make-mapinfo-data.sh with GDAL: a point, a 2-point
    /// line, a polyline, a region with a hole and a text label) through MitabAPI, and a table that
    /// the port writes itself. The CPL error handler is global, hence the shared collection.
    /// </summary>
    [Collection("CPL error handler")]
    public class MapInfoTests : IDisposable
    {
        /// <summary>
        /// All tests go through this one shared MitabAPI instance.
        /// </summary>
        private readonly MitabAPI api = MitabAPI.mitapi;
        /// <summary>
        /// The Guid in "N" format has no hyphens, so each instance gets its own folder name.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mapinfo-" + Guid.NewGuid().ToString("N"));

        public MapInfoTests()
        {
            Directory.CreateDirectory(folder);
            // Copies the test data next to the test binaries into the private folder, so later
            // writes and deletes only touch these copies.
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MapInfoData")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }

        public void Dispose()
        {
            // The recursive delete also removes files the tests made, such as indexes, written
            // tables and patched copies.
            Directory.Delete(folder, true);
        }

        private string Data(string name)
        {
            return Path.Combine(folder, name);
        }

        private List<TABFeature> ReadAll(IMapInfoFile file)
        {
            var features = new List<TABFeature>();
            // Asking for the id after -1 gives the first feature, and -1 comes back once there are
            // no more, so the loop reads every feature in id order.
            for (int id = api.mitab_c_next_feature_id(file, -1); id != -1; id = api.mitab_c_next_feature_id(file, id))
                features.Add(api.mitab_c_read_feature(file, id));
            return features;
        }

        private static string Wkt(TABFeature feature)
        {
            string text = "";
            // exportToWkt fills the string through its ref parameter instead of returning it.
            feature.GetGeometryRef().exportToWkt(ref text);
            return text;
        }

        private static string Wkt(OGRGeometry geometry)
        {
            string text = "";
            // Same export as above, for a bare geometry such as a collection member.
            geometry.exportToWkt(ref text);
            return text;
        }

        [Fact]
        public void TabTableIsReadWithItsColumnsStylesAndBounds()
        {
            IMapInfoFile file = api.mitab_c_open(Data("shapes.tab"), Encoding.Default);
            Assert.NotNull(file);
            try
            {
                // shapes.tab holds five features: a point, a two-point line, a polyline, a region
                // and a text.
                Assert.Equal(5, api.mitab_c_get_feature_count(file));
                Assert.Equal(new[] { "name", "code", "area", "built", "kind" },
                    Enumerable.Range(0, 5).Select(i => api.mitab_c_get_field_name(file, i)));
                Assert.Equal(new[] { TABFieldType.TABFChar, TABFieldType.TABFInteger, TABFieldType.TABFDecimal, TABFieldType.TABFDate, TABFieldType.TABFChar },
                    Enumerable.Range(0, 5).Select(i => (TABFieldType)api.mitab_c_get_field_type(file, i)).ToArray());
                // The coordinate system comes back as its MIF clause text.
                Assert.Equal("Earth Projection 1, 104", api.mitab_c_get_mif_coordsys(file));

                var extent = new OGREnvelope();
                Assert.Equal(OGRErr.OGRERR_NONE, file.GetExtent(extent, true));
                // Rounded to six places before comparing, unlike the MIF extent checked exactly
                // later.
                Assert.Equal(new[] { 0.0, 0.0, 20.0, 20.0 }, new[] { extent.MinX, extent.MinY, extent.MaxX, extent.MaxY }.Select(v => Math.Round(v, 6)));

                // The drawing tools of a feature are checked as it is read: features share their
                // default tool objects.
                TABFeature point = api.mitab_c_read_feature(file, 1);
                Assert.Equal("POINT (2.5 3.5)", Wkt(point));
                // The point has no area value and reads 0.0, and the date column comes back as
                // "20010203". It is found by "BUILT" although the field is named "built", so name
                // lookup ignores case here.
                Assert.Equal(new object[] { "Well A", 1, 0.0, "20010203" },
                    new object[] { point.GetFieldAsString(0), point.GetFieldAsInteger(1), point.GetFieldAsDouble(2), point.GetFieldAsString("BUILT") });
                Assert.Equal(new[] { 35, 255, 12 },
                    new[] { api.mitab_c_get_symbol_no(point), api.mitab_c_get_symbol_color(point), api.mitab_c_get_symbol_size(point) });

                TABFeature line = api.mitab_c_read_feature(file, 2);
                Assert.Equal("LINESTRING (0 0,4 4)", Wkt(line));
                Assert.Equal(16711680, api.mitab_c_get_pen_color(line));
                // The line's area column holds 12.5, a column value read from the file rather than
                // computed from the geometry.
                Assert.Equal(12.5, line.GetFieldAsDouble(2));

                TABPolyline pline = (TABPolyline)api.mitab_c_read_feature(file, 3);
                Assert.Equal("LINESTRING (5 5,6 7,8.0 6.5)", Wkt(pline));
                // The polyline has no date; the ?? lets a null and an empty string both pass as
                // "".
                Assert.Equal("", pline.GetFieldAsString(3) ?? "");

                TABRegion region = (TABRegion)api.mitab_c_read_feature(file, 4);
                // The outer ring comes first and the hole second, each closed by repeating its
                // first vertex.
                Assert.Equal("POLYGON ((10 10,20 10,20 20,10 20,10 10),(12 12,14 12,14 14,12 14,12 12))", Wkt(region));
                Assert.Equal(new[] { 65280, 16777215, 2 },
                    new[] { api.mitab_c_get_brush_fgcolor(region), api.mitab_c_get_brush_bgcolor(region), api.mitab_c_get_brush_pattern(region) });

                TABFeature text = api.mitab_c_read_feature(file, 5);
                Assert.Equal(TABFeatureClass.TABFCText, text.GetFeatureClass());
                Assert.Equal("Label A", api.mitab_c_get_text(text));
                Assert.Equal(0.5, api.mitab_c_get_text_height(text), 6);
                Assert.Equal("Arial", api.mitab_c_get_font(text));
                Assert.Equal("POINT (1 8)", Wkt(text));
                Assert.Equal("label", text.GetFieldAsString("kind"));

                // There are only five features, so id 6 gives null rather than an exception.
                Assert.Null(api.mitab_c_read_feature(file, 6));
            }
            finally
            {
                api.mitab_c_close(file);
            }
        }

        [Fact]
        public void TextLongerThanACoordinateBlockIsRead()
        {
            IMapInfoFile file = api.mitab_c_open(Data("longlabel.tab"), Encoding.Default);
            Assert.NotNull(file);
            try
            {
                // The 600 characters run on from the first coordinate block into the next one.
                TABFeature label = api.mitab_c_read_feature(file, 1);
                Assert.NotNull(label);
                // 300 x's followed by 300 y's, which checks that no characters are lost or
                // reordered across the block boundary.
                Assert.Equal(new string('x', 300) + new string('y', 300), api.mitab_c_get_text(label));
            }
            finally
            {
                api.mitab_c_close(file);
            }
        }

        [Fact]
        public void MifMidFileGivesTheSameFeatures()
        {
            IMapInfoFile file = api.mitab_c_open(Data("shapes.mif"), Encoding.Default);
            Assert.NotNull(file);
            try
            {
                List<TABFeature> features = ReadAll(file);

                // In the MIF the two-point line reads as a polyline, and the other classes match
                // the TAB table.
                Assert.Equal(new[] { TABFeatureClass.TABFCPoint, TABFeatureClass.TABFCPolyline, TABFeatureClass.TABFCPolyline, TABFeatureClass.TABFCRegion, TABFeatureClass.TABFCText },
                    features.Select(f => f.GetFeatureClass()).ToArray());
                Assert.Equal(new[] { "POINT (2.5 3.5)", "LINESTRING (0 0,4 4)", "LINESTRING (5 5,6 7,8.0 6.5)" },
                    features.Take(3).Select(Wkt));
                Assert.Equal(2, ((TABRegion)features[3]).GetNumRings());
                Assert.Equal("POLYGON ((10 10,20 10,20 20,10 20,10 10),(12 12,14 12,14 14,12 14,12 12))", Wkt(features[3]));
                Assert.Equal("Label A", api.mitab_c_get_text(features[4]));

                // "Label, east" holds a comma but still comes back as one value.
                Assert.Equal(new[] { "Well A", "Canal", "Road", "Park", "Label, east" }, features.Select(f => f.GetFieldAsString(0)));
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, features.Select(f => f.GetFieldAsInteger(1)));
                // The park's area column is 96, which is its 10 × 10 square less the 2 × 2 hole.
                Assert.Equal(96.0, features[3].GetFieldAsDouble(2));

                var extent = new OGREnvelope();
                Assert.Equal(OGRErr.OGRERR_NONE, file.GetExtent(extent, true));
                // Compared without rounding, since the MIF bounds come back exact.
                Assert.Equal(new[] { 0.0, 0.0, 20.0, 20.0 }, new[] { extent.MinX, extent.MinY, extent.MaxX, extent.MaxY });
            }
            finally
            {
                api.mitab_c_close(file);
            }
        }

        [Fact]
        public void EscapedNewLineOfAMifTextIsReadAsANewLine()
        {
            // The C# "\\n" writes a backslash and an n into the file; the reader must turn them
            // into a real line break. The two numbers after the text are its placement.
            File.WriteAllText(Data("text.mif"), "Version 300\nCharset \"Neutral\"\nDelimiter \",\"\nCoordSys Earth Projection 1, 104\nColumns 1\n  name Char(8)\nData\n\nText\n    \"Two\\nLines\"\n    1 8 3 8.5\n");
            // A MIF table needs one MID row per feature, here a single quoted name.
            File.WriteAllText(Data("text.mid"), "\"a\"\n");
            IMapInfoFile file = api.mitab_c_open(Data("text.mif"), Encoding.Default);
            Assert.Equal("Two\nLines", api.mitab_c_get_text(api.mitab_c_read_feature(file, 1)));
            api.mitab_c_close(file);
        }

        [Fact]
        public void TabTableWrittenByThePortIsReadBack()
        {
            string path = Data("written.tab");
            IMapInfoFile file = api.mitab_c_create(path, "tab", "CoordSys Earth Projection 1, 104", 90, -90, 180, -180, Encoding.Default);
            // mitab_c_add_field returns the new field's index: 0, then 1. The name field is
            // created with its first flag true, and it is later reported as indexed.
            Assert.Equal(0, api.mitab_c_add_field(file, "name", TABFieldType.TABFChar, 10, 0, true, false));
            Assert.Equal(1, api.mitab_c_add_field(file, "built", TABFieldType.TABFDate, 0, 0, false, false));

            TABFeature region = api.mitab_c_create_feature(file, (int)TABFeatureClass.TABFCRegion);
            // Ring 0 is the 10 to 20 outer square and ring 1 the 12 to 14 hole; each ring repeats
            // its first point to close.
            api.mitab_c_set_points(region, 0, 5, new[] { 10.0, 20, 20, 10, 10 }, new[] { 10.0, 10, 20, 20, 10 });
            api.mitab_c_set_points(region, 1, 5, new[] { 12.0, 14, 14, 12, 12 }, new[] { 12.0, 12, 14, 14, 12 });
            api.mitab_c_set_field(region, 0, "Park");
            // The date is given with slashes and read back as "20040506".
            api.mitab_c_set_field(region, 1, "2004/05/06");
            TABFeature text = api.mitab_c_create_feature(file, (int)TABFeatureClass.TABFCText);
            api.mitab_c_set_points(text, 0, 1, new[] { 1.0 }, new[] { 8.0 });
            // The display arguments are angle 30, height 0.5, width 2 and colour 255, with centred
            // justification; the -1 values are not read back.
            api.mitab_c_set_text_display(text, 30, 0.5, 2, 255, -1, (int)TABTextJust.TABTJCenter, -1, -1);
            api.mitab_c_set_field(text, 0, "Label");
            Assert.True(api.mitab_c_write_feature(file, region));
            Assert.True(api.mitab_c_write_feature(file, text));
            TABFeature undated = api.mitab_c_create_feature(file, (int)TABFeatureClass.TABFCNone);
            api.mitab_c_set_field(undated, 1, "May 5");
            // A feature whose date column is set to "May 5" is refused, and only the two features
            // before it are read back.
            Assert.False(api.mitab_c_write_feature(file, undated));
            api.mitab_c_close(file);

            file = api.mitab_c_open(path, Encoding.Default);
            Assert.NotNull(file);
            try
            {
                // The index flag given to mitab_c_add_field survives closing and reopening.
                Assert.True(api.mitab_c_is_field_indexed(file, 0));
                List<TABFeature> features = ReadAll(file);
                Assert.Equal(2, features.Count);
                Assert.Equal(new[] { "Park", "20040506" }, new[] { features[0].GetFieldAsString(0), features[0].GetFieldAsString(1) });
                Assert.Equal(2, ((TABRegion)features[0]).GetNumRings());
                // Ring 0 starts at x = 10 and the third point of ring 1 has y = 14, so rings and
                // point order are kept.
                Assert.Equal(10.0, ((TABRegion)features[0]).GetRingRef(0).getX(0), 6);
                Assert.Equal(14.0, ((TABRegion)features[0]).GetRingRef(1).getY(2), 6);

                TABFeature label = features[1];
                // No text string was ever set, so the label reads back as "Default Text".
                Assert.Equal("Default Text", api.mitab_c_get_text(label));
                Assert.Equal(new[] { 30.0, 0.5, 2.0 },
                    new[] { api.mitab_c_get_text_angle(label), api.mitab_c_get_text_height(label), api.mitab_c_get_text_width(label) }.Select(v => Math.Round(v, 6)));
                Assert.Equal(new[] { 255, (int)TABTextJust.TABTJCenter },
                    new[] { api.mitab_c_get_text_fgcolor(label), api.mitab_c_get_text_justification(label) });
                // The label's point is the single point set earlier, (1, 8).
                Assert.Equal(1.0, ((OGRPoint)label.GetGeometryRef()).getX(), 6);
                Assert.Equal(8.0, ((OGRPoint)label.GetGeometryRef()).getY(), 6);
            }
            finally
            {
                api.mitab_c_close(file);
            }

            // A MIF table numbers its features from 1, and refuses them while it has no column.
            var bare = new MIFFile();
            // Open returns 0 on success and -1 on failure, as the missing-.dat test also shows.
            Assert.Equal(0, bare.Open(Data("bare.mif"), FileAccess.Write, false));
            var point = new TABPoint(new OGRFeatureDefn("bare"));
            point.SetGeometryDirectly(new OGRPoint(1, 2));
            // The point's definition has no fields, so SetFeature refuses it with -1.
            Assert.Equal(-1, bare.SetFeature(point, -1));
            bare.Close();
            IMapInfoFile mif = api.mitab_c_create(Data("written.mif"), "mif", "CoordSys Earth Projection 1, 104", 0, 0, 0, 0, Encoding.Default);
            Assert.Equal(0, api.mitab_c_add_field(mif, "name", TABFieldType.TABFChar, 10, 0, false, false));
            TABFeature well = api.mitab_c_create_feature(mif, (int)TABFeatureClass.TABFCPoint);
            api.mitab_c_set_points(well, 0, 1, new[] { 1.0 }, new[] { 2.0 });
            // Writing the same feature three times with id -1 appends it each time and returns the
            // new ids 1, 2, 3.
            Assert.Equal(new[] { 1, 2, 3 }, Enumerable.Range(0, 3).Select(i => mif.SetFeature(well, -1)));
            api.mitab_c_close(mif);
            ((IDisposable)mif).Dispose();
            mif = api.mitab_c_open(Data("written.mif"), Encoding.Default);
            // All three appended copies are read back.
            Assert.Equal(3, ReadAll(mif).Count);
            api.mitab_c_close(mif);
        }

        [Fact]
        public void FloatIndexKeysAreWrittenNegatedAndBigEndian()
        {
            // 2.5 is stored as -2.5, C0 04 00 ..., followed by its record id.
            IMapInfoFile file = api.mitab_c_create(Data("float.tab"), "tab", "CoordSys Earth Projection 1, 104", 90, -90, 180, -180, Encoding.Default);
            // The float field is created indexed, so closing the table writes float.ind.
            api.mitab_c_add_field(file, "value", TABFieldType.TABFFloat, 0, 0, true, false);
            TABFeature point = api.mitab_c_create_feature(file, (int)TABFeatureClass.TABFCPoint);
            api.mitab_c_set_points(point, 0, 1, new[] { 1.0 }, new[] { 2.0 });
            api.mitab_c_set_field(point, 0, "2.5");
            Assert.True(api.mitab_c_write_feature(file, point));
            api.mitab_c_close(file);
            // BitConverter.ToString joins bytes as hyphen-separated hex pairs, which lets a byte
            // run be found with Contains.
            string index = BitConverter.ToString(File.ReadAllBytes(Data("float.ind")));
            Assert.Contains("C0-04-00-00-00-00-00-00-01-00-00-00", index);
        }

        [Fact]
        public void TabFeatureSourceIsQueriedByExtentAndById()
        {
            // RequireIndex = false lets the source open without .idx/.ids files; the end of this
            // test shows that without it Open throws.
            var source = new TabFeatureSource(Data("nolabel.tab")) { RequireIndex = false };
            source.Open();
            try
            {
                Assert.Equal(4, source.GetCount());
                RectangleShape box = source.GetBoundingBox();
                // The box runs from upper-left (0, 20) to lower-right (20, 0), the same extent the
                // MitabAPI calls report.
                Assert.Equal(new[] { 0.0, 20.0, 20.0, 0.0 },
                    new[] { box.UpperLeftPoint.X, box.UpperLeftPoint.Y, box.LowerRightPoint.X, box.LowerRightPoint.Y }.Select(v => Math.Round(v, 6)));

                Collection<Feature> all = source.GetAllFeatures(ReturningColumnsType.AllColumns);
                // Feature ids are the record numbers as strings, in file order.
                Assert.Equal(new[] { "1", "2", "3", "4" }, all.Select(f => f.Id));
                Assert.Equal(new[] { "Well A", "Canal", "Road", "Park" }, all.Select(f => f.ColumnValues["name"]));

                // The 9 to 21 box holds only the park (10 to 20); the well at (2.5, 3.5) and the
                // lines up to x = 8 fall outside it.
                Feature park = Assert.Single(source.GetFeaturesInsideBoundingBox(new RectangleShape(9, 21, 21, 9), ReturningColumnsType.NoColumns));
                Assert.Equal("4", park.Id);
                // The park keeps its hole as an inner ring.
                Assert.Single(((PolygonShape)park.GetShape()).InnerRings);

                Feature road = Assert.Single(source.GetFeaturesByIds(new[] { "3" }, new[] { "code" }));
                Assert.Equal(3, ((LineShape)road.GetShape()).Vertices.Count);
                Assert.Equal(8.0, ((LineShape)road.GetShape()).Vertices[2].X, 6);
                // Only the requested "code" column is returned, and its value comes back as the
                // string "3".
                Assert.Equal("3", road.ColumnValues["code"]);
            }
            finally
            {
                source.Close();
            }

            // By default a source needs its .idx/.ids index files, which BuildIndexFile makes.
            Assert.Throws<InvalidOperationException>(() => new TabFeatureSource(Data("nolabel.tab")).Open());
            // BuildIndexFile writes the index files next to the table, after which the default
            // source opens and the box query finds the park again.
            TabFeatureSource.BuildIndexFile(Data("nolabel.tab"));
            var indexed = new TabFeatureSource(Data("nolabel.tab"));
            indexed.Open();
            Assert.Equal("4", Assert.Single(indexed.GetFeaturesInsideBoundingBox(new RectangleShape(9, 21, 21, 9), ReturningColumnsType.NoColumns)).Id);
            indexed.Close();
        }

        [Fact]
        public void IndexIsBuiltPastARecordWithoutGeometryAndNotLeftBehindWhenTheBuildFails()
        {
            string path = Data("nogeom.tab");
            IMapInfoFile file = api.mitab_c_create(path, "tab", "CoordSys Earth Projection 1, 104", 90, -90, 180, -180, Encoding.Default);
            // A table with a record that has no geometry (id 1) followed by a point at (1, 2) (id
            // 2).
            api.mitab_c_add_field(file, "name", TABFieldType.TABFChar, 10, 0, false, false);
            TABFeature none = api.mitab_c_create_feature(file, (int)TABFeatureClass.TABFCNone);
            api.mitab_c_set_field(none, 0, "none");
            TABFeature point = api.mitab_c_create_feature(file, (int)TABFeatureClass.TABFCPoint);
            api.mitab_c_set_points(point, 0, 1, new[] { 1.0 }, new[] { 2.0 });
            Assert.True(api.mitab_c_write_feature(file, none));
            Assert.True(api.mitab_c_write_feature(file, point));
            api.mitab_c_close(file);

            TabFeatureSource.BuildIndexFile(path);
            var indexed = new TabFeatureSource(path);
            indexed.Open();
            // The index build gets past the empty record, and the point keeps its record number 2
            // as its id.
            Assert.Equal("2", Assert.Single(indexed.GetFeaturesInsideBoundingBox(new RectangleShape(0, 3, 3, 0), ReturningColumnsType.NoColumns)).Id);
            indexed.Close();

            // The text label is refused, so no index is made for shapes.tab.
            Assert.Throws<InvalidDataException>(() => TabFeatureSource.BuildIndexFile(Data("shapes.tab")));
            // Opening afterwards still throws, so the failed build left no index file behind.
            Assert.Throws<InvalidOperationException>(() => new TabFeatureSource(Data("shapes.tab")).Open());
        }

        [Fact]
        public void CommitKeepsTheEncodingOfTheSource()
        {
            string path = Data("encoded.tab");
            // Code page 850 holds é and ë, which both names below need.
            Encoding encoding = Encoding.GetEncoding(850);
            var well = new Feature(new PointShape(1, 2));
            well.ColumnValues["name"] = "Café";
            // Creates the table from a column definition and one feature, overwriting any file at
            // the path.
            TabFeatureSource.CreateTabFile(path, new[] { new TabDbfColumn("name", DbfColumnType.Character, 10, 0, false, false) }, new[] { well }, OverwriteMode.Overwrite, encoding);

            var source = new TabFeatureSource(path, TabFileReadWriteMode.ReadWrite) { RequireIndex = false, Encoding = encoding };
            source.Open();
            source.BeginTransaction();
            var road = new Feature(new PointShape(3, 4));
            road.ColumnValues["name"] = "Zoë";
            source.AddFeature(road);
            // The added feature is written in the same code page as the source.
            Assert.Equal(TransactionResultStatus.Success, source.CommitTransaction().TransactionResultStatus);

            source = new TabFeatureSource(path) { RequireIndex = false, Encoding = encoding };
            source.Open();
            // Both names, the one created with the table and the one added in the transaction,
            // read back correctly through the same encoding.
            Assert.Equal(new[] { "Café", "Zoë" }, source.GetAllFeatures(ReturningColumnsType.AllColumns).Select(f => f.ColumnValues["name"]));
            source.Close();
        }

        [Fact]
        public void TabFeatureSourceReadsAMifTableByIdAndColumnValue()
        {
            var source = new TabFeatureSource(Data("unlabelled.mif")) { RequireIndex = false };
            source.Open();
            try
            {
                Assert.Equal(new[] { "Well A", "Well A", "Road", "Canal" },
                    source.GetFeaturesByIds(new[] { "1", "1", "3", "2" }, new[] { "name" }).Select(f => f.ColumnValues["name"]));
                // Counting rewinds the file; the next read by id still gives that feature.
                Assert.Equal(4, source.GetCount());
                Assert.Equal("Road", Assert.Single(source.GetFeaturesByIds(new[] { "3" }, new[] { "name" })).ColumnValues["name"]);
                // A search by column value gives the park's id, "4".
                Assert.Equal("4", Assert.Single(source.GetFeaturesByColumnValue("name", "Park")).Id);
            }
            finally
            {
                source.Close();
            }

            // An index can be built for a MIF table too, after which the source opens without
            // RequireIndex = false.
            TabFeatureSource.BuildIndexFile(Data("unlabelled.mif"));
            var indexed = new TabFeatureSource(Data("unlabelled.mif"));
            indexed.Open();
            Assert.Equal("4", Assert.Single(indexed.GetFeaturesInsideBoundingBox(new RectangleShape(9, 21, 21, 9), ReturningColumnsType.NoColumns)).Id);
            indexed.Close();
        }

        /// <summary>
        /// The smallest layer that draws a TabFeatureSource: it only sets the source.
        /// </summary>
        private class TabLayer : FeatureLayer
        {
            public TabLayer(TabFeatureSource source)
            {
                FeatureSource = source;
            }
        }

        [Fact]
        public void TabFeatureSourceIsDrawnThroughALayer()
        {
            var layer = new TabLayer(new TabFeatureSource(Data("nolabel.tab")) { RequireIndex = false });
            layer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle = new AreaStyle(new GeoSolidBrush(GeoColor.StandardColors.Red));
            // The red fill is used from zoom level 1 through 20, so it draws at this test's scale.
            layer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            // 256 px over 20 m gives 12.8 px per meter, with pixel row 0 at y = 20.
            using (var bitmap = LayerDrawing.Draw(256, 256, new RectangleShape(0, 20, 20, 0), GeographyUnit.Meter, layer))
            {
                layer.Close();

                // The park (10..20 with a hole at 12..14) is filled, its hole is not.
                Assert.Equal(Color.FromArgb(255, 255, 0, 0), bitmap.GetPixel(192, 38));
                // Pixel (166, 90) is at about x = 12.97, y = 12.97, inside the 12 to 14 hole, so
                // it is not filled.
                Assert.NotEqual(Color.FromArgb(255, 255, 0, 0), bitmap.GetPixel(166, 90));
            }
        }

        [Fact]
        public void TableWithoutItsDatFileIsNotOpened()
        {
            // Deletes the .dat file from this test's copy of the table.
            File.Delete(Data("shapes.dat"));

            // Both the API call and TABFile.Open fail without throwing; the reason is left in the
            // CPL last-error number.
            Assert.Null(api.mitab_c_open(Data("shapes.tab"), Encoding.Default));
            Assert.Equal(-1, new TABFile().Open(Data("shapes.tab"), FileAccess.Read, false));
            Assert.Equal(CPLError.CPLE_FileIO, CPLErrorClass.CPLGetLastErrorNo());
        }

        [Fact]
        public void MapFileOfAnUnsupportedVersionIsNotOpened()
        {
            using (var map = new FileStream(Data("shapes.map"), FileMode.Open, FileAccess.ReadWrite))
            {
                map.Seek(260, SeekOrigin.Begin);
                // Two bytes of the copied .map file are overwritten with the value 1000.
                map.Write(BitConverter.GetBytes((short)1000), 0, 2);
            }

            Assert.Null(api.mitab_c_open(Data("shapes.tab"), Encoding.Default));
            Assert.Equal(-1, new TABFile().Open(Data("shapes.tab"), FileAccess.Read, false));
            // This time the open is refused with CPLE_NotSupported rather than a file I/O error.
            Assert.Equal((int)CPLErrDetailEnum.CPLE_NotSupported, CPLErrorClass.CPLGetLastErrorNo());
        }

        [Fact]
        public void CollectionPartsAreReadAndReplaced()
        {
            File.WriteAllText(Data("collection.mif"), "Version 300\nCharset \"Neutral\"\nDelimiter \",\"\nCoordSys Earth Projection 1, 104\nColumns 1\n  name Char(10)\nData\n\n" +
                "Collection 2\n\n  Multipoint 1\n1 2\n  Pline 2\n3 4\n5 6\nPoint 7 8\n");
            // Two MID rows, one for each feature.
            File.WriteAllText(Data("collection.mid"), "\"both\"\n\"after\"\n");
            IMapInfoFile file = api.mitab_c_open(Data("collection.mif"), Encoding.Default);
            Assert.NotNull(file);
            try
            {
                // A blank line before a part is skipped, and the parts after it are still read.
                List<TABFeature> features = ReadAll(file);
                Assert.Equal(2, features.Count);
                var parts = (OGRGeometryCollection)features[0].GetGeometryRef();
                // The collection's polyline part comes before its multipoint part, although the
                // MIF lists the multipoint first.
                Assert.Equal(new[] { "LINESTRING", "MULTIPOINT" }, Enumerable.Range(0, parts.getNumGeometries()).Select(i => parts.getGeometryRef(i).getGeometryName()));
                Assert.Equal("LINESTRING (3 4,5 6)", Wkt(parts.getGeometryRef(0)));
                Assert.Equal("POINT (7 8)", Wkt(features[1]));
            }
            finally
            {
                api.mitab_c_close(file);
            }

            // A new polyline part replaces every line string of the collection.
            var defn = new OGRFeatureDefn("collection");
            var members = new OGRGeometryCollection();
            // The collection starts with two line strings, (0 0, 1 1) and (1 1, 2 2).
            members.addGeometry(Line(0));
            members.addGeometry(Line(1));
            var collection = new TABCollection(defn);
            collection.SetGeometryDirectly(members);
            var pline = new TABPolyline(defn);
            pline.SetGeometryDirectly(Line(2));
            Assert.Equal(0, collection.SetPolylineDirectly(pline));
            // Both old line strings are gone and only the new (2 2, 3 3) part is left.
            Assert.Equal("GEOMETRYCOLLECTION (LINESTRING (2 2,3 3))", Wkt(collection));
        }

        /// <summary>
        /// A unit diagonal segment from (start, start) to (start + 1, start + 1).
        /// </summary>
        private static OGRLineString Line(double start)
        {
            var line = new OGRLineString();
            line.setNumPoints(2);
            line.setPoint(0, start, start);
            line.setPoint(1, start + 1, start + 1);
            return line;
        }

        [Fact]
        public void FeaturesAreDumpedOneAfterAnotherToOneStream()
        {
            var defn = new OGRFeatureDefn("dump");
            var point = new TABFontPoint(defn);
            point.SetGeometryDirectly(new OGRPoint(1, 2));
            var points = new OGRMultiPoint();
            points.addGeometry(new OGRPoint(3, 4));
            var multiPoint = new TABMultiPoint(defn);
            multiPoint.SetGeometryDirectly(points);
            var collection = new TABCollection(defn);
            // The collection's only part is a multipoint holding the point (3, 4).
            collection.SetMultiPointDirectly(multiPoint);

            var stream = new MemoryStream();
            point.DumpMIF(stream);
            collection.DumpMIF(stream);
            // The first word of each line, less the symbol and font definition details.
            IEnumerable<string> words = Encoding.UTF8.GetString(stream.ToArray()).Split('\n')
                .Select(line => line.Trim().Split(' ')[0]).Where(word => !word.StartsWith("m_s"));
            // Each feature's dump follows the previous one in the same stream, with the
            // collection's parts nested after its header; the final "" comes from the trailing
            // newline.
            Assert.Equal(new[] { "POINT", "m_nSymbolDefIndex", "m_nFontStyle", "m_nFontDefIndex", "COLLECTION", "MULTIPOINT", "3", "m_nSymbolDefIndex", "m_nSymbolDefIndex", "" }, words);
        }

        [Fact]
        public void MifFeaturesKeepTheirProjectedCoordinates()
        {
            // Three points differ only in their Symbol clause (plain, font, bitmap), followed by a
            // multipoint, a four-point region with a Center clause, and a Rect with a Brush that
            // has no background colour.
            File.WriteAllText(Data("projected.mif"), "Version 300\nCharset \"Neutral\"\nDelimiter \",\"\nCoordSys NonEarth Units \"m\" Bounds (0, 0) (10000000, 10000000)\nColumns 1\n  name Char(10)\nData\n\n" +
                "Point 1234567.89 7654321.12\n    Symbol (35,255,12)\n" +
                "Point 1234567.89 7654321.12\n    Symbol (35,255,12,\"Arial\",0,0)\n" +
                "Point 1234567.89 7654321.12\n    Symbol (\"pin.bmp\",255,12,0)\n" +
                "Multipoint 1\n1234567.89 7654321.12\n" +
                "Region 1\n  4\n1234567.89 7654321.12\n1234600.25 7654321.12\n1234600.25 7654400.75\n1234567.89 7654321.12\n    Center 1234580.3 7654350.7\n" +
                "Rect 1234567.89 7654321.12 1234600.25 7654400.75\n    Brush (2,255)\n");
            // Six MID rows, one per feature.
            File.WriteAllText(Data("projected.mid"), string.Concat(Enumerable.Repeat("\"x\"\n", 6)));
            IMapInfoFile file = api.mitab_c_open(Data("projected.mif"), Encoding.Default);
            Assert.NotNull(file);
            try
            {
                List<TABFeature> features = ReadAll(file);
                // The three Symbol clause forms give three point classes: plain, font and custom.
                Assert.Equal(new[] { TABFeatureClass.TABFCPoint, TABFeatureClass.TABFCFontPoint, TABFeatureClass.TABFCCustomPoint, TABFeatureClass.TABFCMultiPoint, TABFeatureClass.TABFCRegion, TABFeatureClass.TABFCRectangle },
                    features.Select(f => f.GetFeatureClass()).ToArray());
                Assert.Equal(Enumerable.Repeat("POINT (1234567.89 7654321.12)", 4),
                    features.Take(3).Select(Wkt).Concat(new[] { Wkt(((OGRMultiPoint)features[3].GetGeometryRef()).getGeometryRef(0)) }));
                Assert.Equal("POLYGON ((1234567.89 7654321.12,1234600.25 7654321.12,1234600.25 7654400.75,1234567.89 7654321.12))", Wkt(features[4]));
                double centerX = 0, centerY = 0;
                ((TABRegion)features[4]).GetCenter(ref centerX, ref centerY);
                // The Center clause is kept as given, not computed from the ring.
                Assert.Equal(new[] { 1234580.3, 7654350.7 }, new[] { centerX, centerY });
                // The Rect is read as a closed five-point polygon built from its two corners.
                Assert.Equal("POLYGON ((1234567.89 7654321.12,1234600.25 7654321.12,1234600.25 7654400.75,1234567.89 7654400.75,1234567.89 7654321.12))", Wkt(features[5]));

                // A Brush clause without a background color gives a transparent brush.
                Assert.Equal(1, api.mitab_c_get_brush_transparent(features[5]));
            }
            finally
            {
                api.mitab_c_close(file);
            }
        }
    }
}
