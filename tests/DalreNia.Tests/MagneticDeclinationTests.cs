using System;
using System.IO;
using System.Text;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class MagneticDeclinationTests
    {
        // IGRF-11 covers 1900.0 to 2015.0: a later date gives no declination (in Rome, 2.7° east on 2015.0).
        [Fact]
        public void DateOutsideTheModelGivesNoDeclination()
        {
            MagneticDeclination declination = MagneticDeclinationAdornmentLayer.GetMagneticDeclination(new PointShape(12.5, 41.9), 0, DistanceUnit.Feet, new DateTime(2016, 1, 1));

            Assert.Equal(0, declination.MagneticNorthInDegree);
        }

        // A dipole model: on the equator the declination is atan2(g11 sin λ - h11 cos λ, -g10).
        // Between the two epochs h11 is interpolated (5000 to 3000 nT); after the last epoch it is
        // extrapolated with its secular variation (-100 nT per year).
        [Theory]
        [InlineData(2005, 4000.0)]
        [InlineData(2012, 2800.0)]
        public void DipoleModelFromAStream(int year, double h11)
        {
            string model = "DIPOLE2000 2000.00 1 0 0 2000.00 2010.00 -1.0 600.0\n"
                + "1 0 -30000 0\n"
                + "1 1 0 5000\n"
                + "DIPOLE2010 2010.00 1 1 0 2010.00 2015.00 -1.0 600.0\n"
                + "1 0 -30000 0 0 0\n"
                + "1 1 0 3000 0 -100\n";

            MagneticDeclination declination = MagneticDeclinationAdornmentLayer.GetMagneticDeclination(new PointShape(30, 0), 0, DistanceUnit.Feet, new DateTime(year, 1, 1), new MemoryStream(Encoding.ASCII.GetBytes(model)));

            double expected = Math.Atan2(-h11 * Math.Cos(Math.PI / 6), 30000) * 180 / Math.PI;
            Assert.Equal(expected, declination.MagneticNorthInDegree, 1e-9);

            // The same model from a file that another reader holds open.
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, model);
                using (File.OpenRead(path))
                    declination = MagneticDeclinationAdornmentLayer.GetMagneticDeclination(new PointShape(30, 0), 0, DistanceUnit.Feet, new DateTime(year, 1, 1), path);
                Assert.Equal(expected, declination.MagneticNorthInDegree, 1e-9);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
