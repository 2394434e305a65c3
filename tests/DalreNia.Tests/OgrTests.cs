/*
 * Exercises an OGR-style layer: export of geometries as well-known text, feature fields read back
 * by type, date parsing, style strings parsed into pen, brush and symbol tools, and the CPL error
 * state. The Wkt and Ring helpers build and check inputs, and ParcelFeature gives a four-field
 * definition that several tests share. Tests that swap the process-wide error handler restore the
 * earlier one in a finally block, so a failed assertion cannot leave a test's handler installed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    /// <summary>
    /// Joining this xUnit collection keeps these tests from running in parallel with other classes
    /// that also replace the global CPL error handler.
    /// </summary>
    [Collection("CPL error handler")]
    public class OgrTests
    {
        /// <summary>
        /// Passes an empty string by ref for the export to fill, and fails the calling test unless
        /// the export reports OGRERR_NONE.
        /// </summary>
        private static string Wkt(OGRGeometry geometry)
        {
            string text = "";
            Assert.Equal(OGRErr.OGRERR_NONE, geometry.exportToWkt(ref text));
            return text;
        }

        /// <summary>
        /// Reads the values as consecutive x,y pairs, so Ring(0, 0, 4, 0) adds (0,0) and then
        /// (4,0). It expects an even count, because an odd count sends xy[i + 1] out of range on
        /// the last step.
        /// </summary>
        private static OGRLinearRing Ring(params double[] xy)
        {
            var ring = new OGRLinearRing();
            for (int i = 0; i < xy.Length; i += 2)
                ring.addPoint(xy[i], xy[i + 1]);
            return ring;
        }

        [Fact]
        public void GeometriesAreWrittenAsWellKnownText()
        {
            var point = new OGRPoint(1, 2);
            var point3D = new OGRPoint(1, 2);
            point3D.setZ(3.5);
            var line = new OGRLineString();
            line.addPoint(0, 0);
            line.addPoint(1.5, 2.25);
            var polygon = new OGRPolygon();
            // The first ring is the outer boundary and the second one is a hole, as the two groups
            // in the expected POLYGON text show.
            polygon.addRingDirectly(Ring(0, 0, 4, 0, 4, 4, 0, 4, 0, 0));
            polygon.addRingDirectly(Ring(1, 1, 2, 1, 2, 2, 1, 1));
            var square = new OGRPolygon();
            square.addRingDirectly(Ring(5, 5, 6, 5, 6, 6, 5, 5));
            var multiPolygon = new OGRMultiPolygon();
            multiPolygon.addGeometry(polygon);
            multiPolygon.addGeometryDirectly(square);
            var multiPoint = new OGRMultiPoint();
            multiPoint.addGeometryDirectly(new OGRPoint(1, 2));
            multiPoint.addGeometryDirectly(new OGRPoint(3, 4.5));
            var multiLine = new OGRMultiLineString();
            multiLine.addGeometry(line);
            // The empty line string is added on purpose: the expected MULTILINESTRING text has no
            // entry for it.
            multiLine.addGeometryDirectly(new OGRLineString());
            var collection = new OGRGeometryCollection();
            collection.addGeometry(point);
            collection.addGeometry(line);

            // Each point's numbers are written bare only when all of its coordinates are whole.
            // The z of 3.5 turns (1, 2) into "1.0 2.0 3.5", and in the multipoint the 4.5 makes 3
            // print as "3.0", while (1, 2) stays "1 2".
            Assert.Equal("POINT (1 2)", Wkt(point));
            Assert.Equal("POINT (1.0 2.0 3.5)", Wkt(point3D));
            Assert.Equal("LINESTRING (0 0,1.5 2.25)", Wkt(line));
            Assert.Equal("POLYGON ((0 0,4 0,4 4,0 4,0 0),(1 1,2 1,2 2,1 1))", Wkt(polygon));
            Assert.Equal("MULTIPOLYGON (((0 0,4 0,4 4,0 4,0 0),(1 1,2 1,2 2,1 1)),((5 5,6 5,6 6,5 5)))", Wkt(multiPolygon));
            Assert.Equal("MULTIPOINT (1 2,3.0 4.5)", Wkt(multiPoint));
            Assert.Equal("MULTILINESTRING ((0 0,1.5 2.25))", Wkt(multiLine));
            Assert.Equal("GEOMETRYCOLLECTION (POINT (1 2),LINESTRING (0 0,1.5 2.25))", Wkt(collection));
            Assert.Equal("MULTIPOINT EMPTY", Wkt(new OGRMultiPoint()));
        }

        [Fact]
        public void FeatureGeometryIsReadAsWellKnownTextField()
        {
            OGRFeature feature = ParcelFeature();
            // The geometry can be read as a field whose index lies past the regular fields, offset
            // by this constant.
            int wktField = feature.GetFieldCount() + GlobalVariable.SPF_OGR_GEOM_WKT;
            var multiPoint = new OGRMultiPoint();
            multiPoint.addGeometryDirectly(new OGRPoint(1, 2));
            multiPoint.addGeometryDirectly(new OGRPoint(3, 4));
            feature.SetGeometryDirectly(multiPoint);
            Assert.Equal("MULTIPOINT (1 2,3 4)", feature.GetFieldAsString(wktField));

            var line = new OGRLineString();
            line.addPoint(0, 0);
            line.addPoint(3, 4);
            // Setting a second geometry replaces the first, and the same field index then yields
            // the new text.
            feature.SetGeometryDirectly(line);
            Assert.Equal("LINESTRING (0 0,3 4)", feature.GetFieldAsString(wktField));
        }

        [Fact]
        public void MultiGeometriesAdmitOnlyTheirOwnMembers()
        {
            var multiPolygon = new OGRMultiPolygon();
            var multiPoint = new OGRMultiPoint();

            // A member of the wrong kind is refused with this error, and the counts below show
            // that nothing was added.
            Assert.Equal(OGRErr.OGRERR_UNSUPPORTED_GEOMETRY_TYPE, multiPolygon.addGeometryDirectly(new OGRPoint(1, 2)));
            Assert.Equal(OGRErr.OGRERR_UNSUPPORTED_GEOMETRY_TYPE, multiPoint.addGeometryDirectly(new OGRLineString()));
            Assert.Equal(0, multiPolygon.getNumGeometries());
            Assert.Equal(0, multiPoint.getNumGeometries());
        }

        [Fact]
        public void LinesKeepTheirZValuesWhenSetShrunkGrownAndCloned()
        {
            var line = new OGRLineString();
            // Builds three points whose z values are 5, 6 and 7.
            line.setPoints(3, new double[] { 0, 1, 2 }, 0, new double[] { 0, 1, 0 }, 0, new double[] { 5, 6, 7 }, 0);
            Assert.Equal(new[] { 5.0, 6, 7 }, Enumerable.Range(0, 3).Select(line.getZ));

            // Shrinking the line to one point and growing it back to two must keep the z of the
            // surviving first point. The clone must carry both the count and that z of 5.
            line.setNumPoints(1);
            line.setNumPoints(2);
            var clone = (OGRLineString)line.clone();
            Assert.Equal(new[] { 2, 2 }, new[] { line.getNumPoints(), clone.getNumPoints() });
            Assert.Equal(5.0, clone.getZ(0));
            // Cloning an empty line gives an empty line.
            Assert.Equal(0, ((OGRLineString)new OGRLineString().clone()).getNumPoints());
        }

        [Fact]
        public void RingTellsWhetherItRunsClockwise()
        {
            // (0,0) to (0,1) to (1,1) to (1,0) goes up, then right, then down, which is clockwise
            // with y pointing up, so the result is 1. The same square in the other order gives 0.
            Assert.Equal(1, Ring(0, 0, 0, 1, 1, 1, 1, 0, 0, 0).isClockwise());
            Assert.Equal(0, Ring(0, 0, 1, 0, 1, 1, 0, 1, 0, 0).isClockwise());
        }

        [Fact]
        public void DateTextIsParsedIntoItsParts()
        {
            var field = new OGRField();
            // Slashes, a time and a +05:30 offset are all accepted. The offset is kept in TZFlag,
            // which the assertion expects to be 122.
            Assert.True(OGRUtils.OGRParseDate("2020/03/05 09:07:03+05:30", field, 0));
            OGRField_Date date = field.Date;
            Assert.Equal(new[] { 2020, 3, 5, 9, 7, 3, 122 },
                new int[] { date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.TZFlag });

            // A two-digit year is widened, so 85 becomes 1985.
            Assert.True(OGRUtils.OGRParseDate("85-1-2", field, 0));
            Assert.Equal(1985, field.Date.Year);
            // Month 13 makes the parse return false.
            Assert.False(OGRUtils.OGRParseDate("2020/13/01", field, 0));
        }

        private static OGRFeature ParcelFeature()
        {
            var defn = new OGRFeatureDefn("parcel");
            defn.AddFieldDefn(new OGRFieldDefn("lots", OGRFieldType.OFTInteger));
            defn.AddFieldDefn(new OGRFieldDefn("area", OGRFieldType.OFTReal));
            defn.AddFieldDefn(new OGRFieldDefn("owner", OGRFieldType.OFTString));
            defn.AddFieldDefn(new OGRFieldDefn("surveyed", OGRFieldType.OFTDate));
            return new OGRFeature(defn);
        }

        [Fact]
        public void FeatureFieldsAreReadBackByTheirType()
        {
            OGRFeature feature = ParcelFeature();
            Assert.False(feature.IsFieldSet(0));

            // Text put in the integer field is read back with its fraction dropped, so "12.7"
            // gives 12.
            feature.SetField(0, "12.7");
            feature.SetField(1, 3.75);
            feature.SetField(2, " Smith ");
            feature.SetField(3, "2020/03/05");

            Assert.Equal(12, feature.GetFieldAsInteger(0));
            Assert.Equal(3.75, feature.GetFieldAsDouble(1));
            // The surrounding spaces are gone, and "OWNER" finds the field named "owner", so the
            // lookup by name ignores case.
            Assert.Equal("Smith", feature.GetFieldAsString("OWNER"));
            // The date text set on the date field is stored as year, month and day parts.
            OGRField_Date date = feature.GetRawFieldRef(3).Date;
            Assert.Equal(new[] { 2020, 3, 5 }, new int[] { date.Year, date.Month, date.Day });
        }

        [Fact]
        public void ListAndBinaryFieldsAreReadBackAsText()
        {
            var defn = new OGRFeatureDefn("plan");
            defn.AddFieldDefn(new OGRFieldDefn("lots", OGRFieldType.OFTIntegerList));
            var widths = new OGRFieldDefn("widths", OGRFieldType.OFTRealList);
            // With a width of 3, each real in the list is padded to three characters, which gives
            // "  2" and " 10" below.
            widths.SetWidth(3);
            defn.AddFieldDefn(widths);
            defn.AddFieldDefn(new OGRFieldDefn("owners", OGRFieldType.OFTStringList));
            defn.AddFieldDefn(new OGRFieldDefn("scan", OGRFieldType.OFTBinary));
            var feature = new OGRFeature(defn);
            feature.SetField(0, new OGRField { Set = true, IntegerList = new List<int> { 3, 14 } });
            feature.SetField(1, new OGRField { Set = true, RealList = new List<double> { 2, 10 } });
            feature.SetField(2, new OGRField { Set = true, StringList = new List<string> { "Smith", "Jones" } });
            feature.SetField(3, new OGRField { Set = true, Binary = new List<byte> { 0x0A, 0xFF } });

            // Lists are written as (count:items). The binary field is written as uppercase hex,
            // one pair per byte, so 0x0A, 0xFF gives "0AFF".
            Assert.Equal(new[] { "(2:3,14)", "(2:  2, 10)", "(2:Smith,Jones)", "0AFF" }, Enumerable.Range(0, 4).Select(feature.GetFieldAsString));
        }

        [Fact]
        public void FieldIndexOutOfRangeIsReportedAndChangesNothing()
        {
            OGRFeature feature = ParcelFeature();
            // The quiet handler keeps the deliberate errors below from being reported, while the
            // last error number is still recorded.
            CPLErrorHandler previous = CPLErrorClass.CPLSetErrorHandler(CPLErrorClass.CPLQuietErrorHandler);
            try
            {
                CPLErrorClass.CPLErrorReset();
                // A negative index raises CPLE_AssertionFailed instead of throwing.
                feature.SetField(-2, 5);
                Assert.Equal(CPLError.CPLE_AssertionFailed, CPLErrorClass.CPLGetLastErrorNo());

                CPLErrorClass.CPLErrorReset();
                // Reading at a bad index returns null and raises the same error. The next check
                // confirms that the bad write set no field.
                Assert.Null(feature.GetFieldAsString(-2));
                Assert.Equal(CPLError.CPLE_AssertionFailed, CPLErrorClass.CPLGetLastErrorNo());
                Assert.DoesNotContain(true, Enumerable.Range(0, feature.GetFieldCount()).Select(feature.IsFieldSet));
            }
            finally
            {
                CPLErrorClass.CPLSetErrorHandler(previous);
            }
        }

        [Fact]
        public void StyleStringIsParsedIntoPenBrushAndSymbolToolsAndWrittenBack()
        {
            var defn = new OGRFeatureDefn("styled");
            var region = new TABRegion(defn);
            region.SetPenFromStyleString("PEN(c:#FF0000,w:2px,id:\"mapinfo-pen-5,ogr-pen-3\")");
            region.SetBrushFromStyleString("BRUSH(fc:#00FF00,bc:#0000FF,id:\"mapinfo-brush-2,ogr-brush-0\")");
            // The pen pattern 5 is taken from the "mapinfo-pen-5" entry of the id list, and the
            // width from "2px".
            Assert.Equal(new[] { 0xFF0000, 5, 2 }, new int[] { region.GetPenColor(), region.GetPenPattern(), region.GetPenWidthPixel() });
            Assert.Equal(new[] { 0x00FF00, 0x0000FF, 2 }, new int[] { region.GetBrushFGColor(), region.GetBrushBGColor(), region.GetBrushPattern() });
            // When written back, colors are lowercase, the brush comes before the pen, the commas
            // inside each id list become dots, and the pen gains a p:"3 1px" parameter.
            Assert.Equal("BRUSH(fc:#00ff00,bc:#0000ff,id:\"mapinfo-brush-2.ogr-brush-0\");PEN(w:2px,c:#ff0000,id:\"mapinfo-pen-5.ogr-pen-3\",p:\"3 1px\")", region.GetStyleString());

            var point = new TABPoint(defn);
            point.SetSymbolFromStyleString("SYMBOL(id:\"mapinfo-sym-35,ogr-sym-10\",c:#0000FF,s:12pt)");
            // The symbol is written back with an angle a:0 that the input did not give.
            Assert.Equal("SYMBOL(a:0,c:#0000ff,s:12pt,id:\"mapinfo-sym-35.ogr-sym-10\")", point.GetStyleString());
        }

        [Fact]
        public void BadStyleStringsGiveNoToolOrAnError()
        {
            var errors = new List<string>();
            CPLErrorHandler previous = CPLErrorClass.CPLSetErrorHandler((type, number, message) => errors.Add(message));
            try
            {
                var manager = new OGRStyleMgr();
                // Splitting on ';' gives three parts: an unknown FOO tool, a pen with a stray
                // second group, and an empty part after the trailing ';'. The unknown and empty
                // parts give no tool.
                manager.InitStyleString("FOO(c:#FF0000);PEN(c:#FF0000)(w:2);");
                Assert.Equal(3, manager.GetPartCount());
                Assert.Null(manager.GetPart(0));
                Assert.Null(manager.GetPart(2));

                var pen = Assert.IsType<OGRStylePen>(manager.GetPart(1));
                int isDefault = 0;
                CPLErrorClass.CPLErrorReset();
                // The malformed pen only fails when a value is read: Color returns null, marks the
                // value as default, and raises CE_Failure with CPLE_AppDefined through the
                // handler, exactly once.
                Assert.Null(pen.Color(ref isDefault));
                Assert.Equal(1, isDefault);
                Assert.Equal(CPLErrEnum.CE_Failure, CPLErrorClass.CPLGetLastErrorType());
                Assert.Equal((int)CPLErrDetailEnum.CPLE_AppDefined, CPLErrorClass.CPLGetLastErrorNo());
                Assert.StartsWith("Error in the format of the StyleTool", Assert.Single(errors));

                var bare = new OGRStylePen();
                // A bare "PEN" with no parameters also gives no color, but it raises no further
                // error, so the handler still holds a single message.
                bare.SetStyleString("PEN");
                Assert.Null(bare.Color(ref isDefault));
                Assert.Single(errors);
            }
            finally
            {
                CPLErrorClass.CPLSetErrorHandler(previous);
            }
        }

        [Fact]
        public void ErrorRaisedThroughCPLErrorIsReadBackOnItsOwnThread()
        {
            var seen = new List<string>();
            CPLErrorHandler previous = CPLErrorClass.CPLSetErrorHandler((type, number, message) => seen.Add(type + " " + number + " " + message));
            try
            {
                CPLErrorClass.CPLErrorReset();
                // The message is filled in from its arguments, so "{0}" with 12 becomes "Failed
                // reading 12 bytes". The handler sees the type name followed by the number 3.
                CPLErrorClass.CPLError(CPLErrEnum.CE_Warning, CPLError.CPLE_FileIO, "Failed reading {0} bytes", 12);

                int otherNumber = -1, ownNumber = -1;
                var thread = new Thread(() =>
                {
                    // The new thread reads 0 here, because the last error is kept per thread. Its
                    // own error is visible afterwards only on that thread, and the main thread
                    // still sees CPLE_FileIO.
                    otherNumber = CPLErrorClass.CPLGetLastErrorNo();
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_IllegalArg, "bad argument");
                    ownNumber = CPLErrorClass.CPLGetLastErrorNo();
                }) { IsBackground = true };
                thread.Start();
                thread.Join();

                Assert.Equal("CE_Warning 3 Failed reading 12 bytes", seen[0]);
                Assert.Equal(CPLErrEnum.CE_Warning, CPLErrorClass.CPLGetLastErrorType());
                Assert.Equal(CPLError.CPLE_FileIO, CPLErrorClass.CPLGetLastErrorNo());
                Assert.Equal(0, otherNumber);
                Assert.Equal(CPLError.CPLE_IllegalArg, ownNumber);

                // A reset clears both the number and the type on the calling thread.
                CPLErrorClass.CPLErrorReset();
                Assert.Equal(0, CPLErrorClass.CPLGetLastErrorNo());
                Assert.Equal(CPLErrEnum.CE_None, CPLErrorClass.CPLGetLastErrorType());
            }
            finally
            {
                CPLErrorClass.CPLSetErrorHandler(previous);
            }
        }
    }
}
