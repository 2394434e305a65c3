using System;
using System.IO;
using System.Text;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class MagneticDeclinationTests
    {
        private static DeclinationResult Calculate(Stream model, DateTime date, double latitude, double longitude, float elevationInFeet)
        {
            DeclinationResult result = new DeclinationResult();
            new DeclinationCalculation().CalculateGeomagneticNorthOffsetInDegree(model, date, latitude, longitude, elevationInFeet, ref result);
            return result;
        }

        // NOAA's published WMM-2015 test values for 2015.0 at 80°S 240°E, at sea level and at
        // 100 km. IGRF-11 extrapolated to its last date, 2015.0, agrees with WMM-2015 within 0.03°
        // at this point.
        [Theory]
        [InlineData(0f, 69.81)]
        [InlineData(328083.99f, 69.22)]
        public void Igrf11GivesThePublishedDeclination(float elevationInFeet, double expected)
        {
            DeclinationResult result = Calculate(new MemoryStream(Resources.IGRF11), new DateTime(2015, 1, 1), -80, 240, elevationInFeet);

            Assert.False(result.HadError);
            Assert.Equal(expected, result.Declination, 0.1);
        }

        [Fact]
        public void DateOutsideTheModelIsAnError()
        {
            DeclinationResult result = Calculate(new MemoryStream(Resources.IGRF11), new DateTime(2016, 1, 1), 45, 10, 0f);

            Assert.True(result.HadError);
            Assert.Equal(1, result.ErrNum);
            Assert.Equal("1900.00", result.MinYear);
            Assert.Equal("2015.00", result.MaxYear);
            Assert.Equal(0, result.Declination);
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

            DeclinationResult result = Calculate(new MemoryStream(Encoding.ASCII.GetBytes(model)), new DateTime(year, 1, 1), 0, 30, 0f);

            double expected = Math.Atan2(-h11 * Math.Cos(Math.PI / 6), 30000) * 180 / Math.PI;
            Assert.Equal(expected, result.Declination, 1e-9);
        }
    }
}
