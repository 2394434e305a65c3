using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    /// <summary>
    /// Projections through the managed PROJ.4 port. Expected values are those of PROJ's cs2cs for
    /// the same proj4 strings.
    /// </summary>
    public class ProjectionTests
    {
        private static ManagedProj4Projection Open(string internalParameters, string externalParameters)
        {
            var projection = new ManagedProj4Projection(internalParameters, externalParameters);
            projection.Open();
            return projection;
        }

        private static void AssertPoint(double x, double y, BaseShape shape, double tolerance)
        {
            var point = (PointShape)shape;
            Assert.Equal(x, point.X, tolerance);
            Assert.Equal(y, point.Y, tolerance);
        }

        // Each code picks its own projection class (DataInstance); the points are worked examples
        // of Snyder's "Map Projections: A Working Manual" and EPSG guidance note 7-2 where they
        // have one, the values those of cs2cs.
        [Theory]
        [InlineData("+proj=utm +zone=18", "+ellps=clrk66", -73.5, 40.5, 627106.467, 4484124.434)]
        [InlineData("+proj=utm +zone=18", "+ellps=GRS80 +a=6378206.4 +rf=294.9786982139", -73.5, 40.5, 627106.467, 4484124.434)]
        [InlineData("+proj=stere +lat_0=-90 +lat_ts=-71 +lon_0=-100", "+ellps=intl", 150, -75, -1540033.611, -560526.394)]
        [InlineData("+proj=aea +lat_1=29.5 +lat_2=45.5 +lat_0=23 +lon_0=-96", "+ellps=clrk66", -75, 35, 1885472.726, 1535925.005)]
        [InlineData("+proj=eqc +lat_ts=60 +lat_0=10", "+ellps=WGS84", 2, 1, 111319.4908, -1001875.4171)]
        [InlineData("+proj=sinu +lon_0=-90", "+ellps=clrk66", -75, -50, 1075471.538, -5540628.030)]
        [InlineData("+proj=sinu +lon_0=-90d", "+ellps=clrk66", -75, -50, 1075471.538, -5540628.030)]
        [InlineData("+proj=robin", "+R=6370997", 90, 50, 7371420.314, 5320932.537)]
        [InlineData("+proj=omerc +lat_0=4 +lonc=115 +alpha=53.31582047222222 +gamma=53.13010236111111 +k=0.99984 +x_0=590476.87 +y_0=442857.65", "+a=6377298.556 +rf=300.8017", 115.80550544, 5.38725358, 679245.728, 596562.777)]
        [InlineData("+proj=cass +lat_0=10.441666667 +lon_0=-61.333333333 +x_0=430000 +y_0=325000", "+a=31706587.88 +rf=294.2606764", -62, 10, 66644.940, 82536.219)]
        [InlineData("+proj=mill +lon_0=-90", "+R=6370997", -75, 50, 1667923.1143, 6075618.8807)]
        [InlineData("+proj=mill +lon_0=-90", "+ellps=WGS84 +R_lat_a=45", -75, 50, 1669785.3072, 6082402.1516)]
        [InlineData("+proj=mill +lon_0=-90", "+ellps=WGS84 +R_lat_g=45", -75, 50, 1669782.9450, 6082393.5472)]
        [InlineData("+proj=mbt_fps +lon_0=10", "+R=6370997", 15, 35, 456295.988, 4209220.131)]
        [InlineData("+proj=pconic +lat_1=20 +lat_2=40 +lon_0=10", "+R=6370997", 15, 35, 450078.959, 4181158.003)]
        [InlineData("+proj=fouc_s +n=0.5 +lon_0=10", "+R=6370997", 15, 35, 500703.110, 3773037.178)]
        public void ProjectionPickedByCodeConvertsAPointForwardAndBack(string parameters, string earth, double longitude, double latitude, double x, double y)
        {
            // The same figure of the earth on both sides: no datum shift.
            var projection = Open("+proj=longlat " + earth, parameters + " " + earth);
            BaseShape projected = projection.ConvertToExternalProjection(new PointShape(longitude, latitude));
            AssertPoint(x, y, projected, 1e-3);
            AssertPoint(longitude, latitude, projection.ConvertToInternalProjection(projected), 1e-8);
        }

        [Fact]
        public void EpsgNumberGivesSphericalMercator()
        {
            Assert.Equal(string.Empty, ManagedProj4Projection.GetEpsgParametersString(1));

            var projection = Open(ManagedProj4Projection.GetEpsgParametersString(3857), ManagedProj4Projection.GetEpsgParametersString(4326));
            BaseShape mercator = projection.ConvertToInternalProjection(new PointShape(-122.4194, 37.7749));
            AssertPoint(-13627665.27122, 4547675.35434, mercator, 1e-4);
            AssertPoint(-122.4194, 37.7749, projection.ConvertToExternalProjection(mercator), 1e-9);
        }

        [Fact]
        public void DatumShiftsGoThroughTowgs84()
        {
            string wgs84 = ManagedProj4Projection.GetWgs84ParametersString();
            // Seven parameters (Potsdam datum on Bessel).
            var sevenParameters = Open(wgs84, "+proj=longlat +ellps=bessel +towgs84=598.1,73.7,418.2,0.202,0.045,-2.455,6.7 +no_defs");
            AssertPoint(13.401741852, 52.501404892, sevenParameters.ConvertToExternalProjection(new PointShape(13.4, 52.5)), 1e-9);
            // EPSG:4807, NTF (Paris): three parameters, Clarke 1880 (IGN) and the Paris meridian.
            var paris = Open(wgs84, ManagedProj4Projection.GetEpsgParametersString(4807));
            BaseShape ntf = paris.ConvertToExternalProjection(new PointShape(2.5, 48));
            AssertPoint(0.163475858, 48.000062279, ntf, 1e-9);
            AssertPoint(2.5, 48, paris.ConvertToInternalProjection(ntf), 1e-7);
        }

        [Fact]
        public void ShapesAndFeaturesConvertBothWays()
        {
            var projection = Open(ManagedProj4Projection.GetEpsgParametersString(32633), ManagedProj4Projection.GetWgs84ParametersString());
            var line = new LineShape(new[] { new Vertex(500000, 5761038.21259), new Vertex(600000, 5800000) }) { Id = "road" };
            var feature = new Feature(line, new Dictionary<string, string> { { "NAME", "A1" } });

            Feature geographic = projection.ConvertToExternalProjection(feature);
            Assert.Equal("road", geographic.Id);
            Assert.Equal("A1", geographic.ColumnValues["NAME"]);
            var converted = (LineShape)geographic.GetShape();
            Assert.Equal(15, converted.Vertices[0].X, 1e-9);
            Assert.Equal(52, converted.Vertices[0].Y, 1e-9);
            var back = (LineShape)projection.ConvertToInternalProjection(geographic).GetShape();
            Assert.Equal(600000, back.Vertices[1].X, 1e-6);
            Assert.Equal(5800000, back.Vertices[1].Y, 1e-6);

            projection.UpdateToExternalProjection(feature);
            Assert.Equal(converted.Vertices[1].X, ((LineShape)feature.GetShape()).Vertices[1].X, 1e-12);

            // A rectangle becomes the rectangle around its converted outline.
            RectangleShape box = projection.ConvertToExternalProjection(new RectangleShape(500000, 5800000, 600000, 5700000));
            Assert.Equal(15, box.UpperLeftPoint.X, 1e-9);
            Assert.Equal(52.350293349, box.UpperLeftPoint.Y, 1e-9);
            Assert.Equal(16.467878199, box.LowerRightPoint.X, 1e-9);
            Assert.Equal(51.442352316, box.LowerRightPoint.Y, 1e-9);
        }

        [Fact]
        public void InternalGeographyUnitComesFromTheParameters()
        {
            Assert.Equal(GeographyUnit.DecimalDegree, new ManagedProj4Projection(ManagedProj4Projection.GetEpsgParametersString(4326), string.Empty).GetInternalGeographyUnit());
            Assert.Equal(GeographyUnit.Meter, new ManagedProj4Projection(ManagedProj4Projection.GetEpsgParametersString(3857), string.Empty).GetInternalGeographyUnit());
            Assert.Equal(GeographyUnit.Feet, new ManagedProj4Projection(ManagedProj4Projection.GetEpsgParametersString(2263), string.Empty).GetInternalGeographyUnit());
        }

        [Fact]
        public void PrjTextBecomesAWorkingProj4String()
        {
            string prj = "PROJCS[\"NAD83 / New York Long Island (ftUS)\",GEOGCS[\"NAD83\",DATUM[\"North_American_Datum_1983\",SPHEROID[\"GRS 1980\",6378137,298.257222101]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],PROJECTION[\"Lambert_Conformal_Conic_2SP\"],PARAMETER[\"standard_parallel_1\",41.03333333333333],PARAMETER[\"standard_parallel_2\",40.66666666666666],PARAMETER[\"latitude_of_origin\",40.16666666666666],PARAMETER[\"central_meridian\",-74],PARAMETER[\"false_easting\",984250.0000000002],PARAMETER[\"false_northing\",0],UNIT[\"US survey foot\",0.3048006096012192]]";
            var projection = Open(ManagedProj4Projection.GetWgs84ParametersString(), Proj4Projection.ConvertPrjToProj4(prj));
            AssertPoint(989791.45735, 212522.51924, projection.ConvertToExternalProjection(new PointShape(-73.98, 40.75)), 1e-3);
        }

        [Fact]
        public void ImageIsResampledIntoTheExternalSystem()
        {
            var projection = Open(ManagedProj4Projection.GetWgs84ParametersString(), ManagedProj4Projection.GetSphericalMercatorParametersString());
            var stream = new MemoryStream();
            using (var bitmap = new Bitmap(40, 40))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.FillRectangle(Brushes.Red, 0, 0, 20, 40);
                    graphics.FillRectangle(Brushes.Blue, 20, 0, 20, 40);
                }
                bitmap.Save(stream, ImageFormat.Png);
            }
            RasterProjectionResult result = projection.ConvertToExternalProjection(new GeoImage(stream), new RectangleShape(-60, 60, 60, -60));
            Assert.Equal(6679169.45, result.ImageExtent.UpperLeftPoint.X * -1, 0.1);
            using (var image = new Bitmap(result.Image.GetImageStream()))
            {
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(5, 20).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(35, 20).ToArgb());
            }
        }

        [Fact]
        public void ErrorsOfSetUpAndConversion()
        {
            var unknown = new ManagedProj4Projection("+proj=nosuch +ellps=WGS84", ManagedProj4Projection.GetWgs84ParametersString());
            Assert.Throws<ArgumentException>(() => unknown.Open());
            Assert.False(unknown.IsOpen);

            var closed = new ManagedProj4Projection(ManagedProj4Projection.GetWgs84ParametersString(), ManagedProj4Projection.GetEpsgParametersString(3857));
            Assert.Throws<InvalidOperationException>(() => closed.ConvertToExternalProjection(new PointShape(0, 0)));

            closed.Open();
            Assert.Throws<ArgumentException>(() => closed.ConvertToExternalProjection(new PointShape(0, 95)));
            // Mercator has no pole.
            Assert.Throws<ArgumentException>(() => closed.ConvertToExternalProjection(new PointShape(0, 90)));
            closed.Close();
            Assert.Throws<InvalidOperationException>(() => closed.ConvertToExternalProjection(new PointShape(0, 0)));

            // A projection's own rules: parallels that cancel out, a zone past 60, the far side of
            // an orthographic globe, Mercator's pole, beyond Robinson's pole on the way back.
            Assert.Throws<ArgumentException>(() => Open(ManagedProj4Projection.GetWgs84ParametersString(), "+proj=aea +lat_1=-30 +lat_2=30 +ellps=WGS84"));
            Assert.Throws<ArgumentException>(() => Open(ManagedProj4Projection.GetWgs84ParametersString(), "+proj=utm +zone=61 +ellps=WGS84"));
            var ortho = Open("+proj=longlat +R=1", "+proj=ortho +lat_0=45 +R=1");
            Assert.Throws<ArgumentException>(() => ortho.ConvertToExternalProjection(new PointShape(170, -30)));
            var merc = Open("+proj=longlat +ellps=WGS84", "+proj=merc +ellps=WGS84");
            Assert.Throws<ArgumentException>(() => merc.ConvertToExternalProjection(new PointShape(0, 90)));
            var robin = Open("+proj=longlat +R=6370997", "+proj=robin +R=6370997");
            Assert.Throws<ArgumentException>(() => robin.ConvertToInternalProjection(new PointShape(0, 8700000)));
        }

        [Fact]
        public void UniversalPolarStereographicConvertsAndRejectsMidLatitudes()
        {
            // cs2cs +proj=ups +datum=WGS84 gives the same easting and northing.
            var ups = new UniversalPolarStereographicProj();
            Assert.True(ups.ConvertGeodeticToUniversalPolarStereographic(85, 30, out char hemisphere, out double east, out double north));
            Assert.Equal('N', hemisphere);
            Assert.Equal(2277728.696, east, 0.01);
            Assert.Equal(1518959.788, north, 0.01);
            Assert.True(ups.ConvertUniversalPolarStereographicToGeodetic('N', east, north, out double lat, out double lon));
            Assert.Equal(85, lat, 1e-8);
            Assert.Equal(30, lon, 1e-8);
            Assert.False(ups.ConvertGeodeticToUniversalPolarStereographic(60, 30, out hemisphere, out east, out north));
        }
    }
}
