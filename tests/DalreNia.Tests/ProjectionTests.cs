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

        [Fact]
        public void Proj4StringConvertsGeographicToUtmAndBack()
        {
            var projection = Open(ManagedProj4Projection.GetWgs84ParametersString(), "+proj=utm +zone=33 +datum=WGS84 +units=m +no_defs");
            BaseShape utm = projection.ConvertToExternalProjection(new PointShape(15, 52));
            AssertPoint(500000.0, 5761038.21259, utm, 1e-4);
            AssertPoint(15, 52, projection.ConvertToInternalProjection(utm), 1e-9);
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
        }
    }
}
