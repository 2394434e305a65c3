using System;
using System.Collections.Generic;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    /// <summary>
    /// UTM, polar stereographic, sinusoidal and Robinson against published coordinates (the worked
    /// examples of Snyder's "Map Projections: A Working Manual"; Robinson's own table). As in the
    /// library, the caller subtracts lam0 before Fwd and applies a, x0 and y0 after it.
    /// </summary>
    public class ProjectionClassesCTests
    {
        private const double Deg = Math.PI / 180;

        private static PJconsts Ellipsoid(double a, double f, params string[] paras)
        {
            double es = 2 * f - f * f;
            var c = new PJconsts { a = a, es = es, e = Math.Sqrt(es), one_es = 1 - es, rone_es = 1 / (1 - es), k0 = 1, paras = new Dictionary<string, string>() };
            for (int i = 0; i < paras.Length; i += 2) c.paras[paras[i]] = paras[i + 1];
            return c;
        }

        private static void AssertRoundTrip(ProjType p, PJconsts c, double lon, double lat, double east, double north, double tolerance = 0.1)
        {
            int error = 0;
            XY xy = p.Fwd(new LP { lam = lon * Deg - c.lam0, phi = lat * Deg }, c, ref error);
            Assert.Equal(east, c.a * xy.x + c.x0, tolerance);
            Assert.Equal(north, c.a * xy.y + c.y0, tolerance);
            LP back = p.Inv(xy, c, ref error);
            Assert.Equal(0, error);
            Assert.Equal(lon, (back.lam + c.lam0) / Deg, 1e-8);
            Assert.Equal(lat, back.phi / Deg, 1e-8);
        }

        [Fact]
        public void UtmZone18OnClarke1866MatchesSnydersExample()
        {
            // Snyder: 40d30'N 73d30'W gives x = 127106.5 m, y = 4484124.4 m from 75W.
            var utm = new Pj_Utm("Utm", "Universal Transverse Mercator");
            int error = 0;
            PJconsts c = utm.Proj(Ellipsoid(6378206.4, (6378206.4 - 6356583.8) / 6378206.4, "zone", "18"), ref error);
            Assert.Equal(-75 * Deg, c.lam0, 12);
            AssertRoundTrip(utm, c, -73.5, 40.5, 627106.5, 4484124.4);
        }

        [Fact]
        public void UtmRejectsAZoneOutside1To60()
        {
            int error = 0;
            Assert.Null(new Pj_Utm("Utm", "UTM").Proj(Ellipsoid(6378137, 1 / 298.257223563, "zone", "61"), ref error));
            Assert.Equal(-35, error);
        }

        [Fact]
        public void SouthPolarStereographicMatchesSnydersExample()
        {
            // Snyder: International ellipsoid, true scale at 71S, 100W down; 75S 150E.
            var stere = new Pj_Stere("Stere", "Stereographic");
            var c = Ellipsoid(6378388, 1 / 297.0, "lat_ts", "-71");
            c.phi0 = -90 * Deg;
            c.lam0 = -100 * Deg;
            int error = 0;
            c = stere.Proj(c, ref error);
            AssertRoundTrip(stere, c, 150 - 360, -75, -1540033.6, -560526.4);
        }

        [Fact]
        public void UniversalPolarStereographicConvertsAndRejectsMidLatitudes()
        {
            var ups = new UniversalPolarStereographicProj();
            Assert.True(ups.ConvertGeodeticToUniversalPolarStereographic(85, 30, out char hemisphere, out double east, out double north));
            Assert.Equal('N', hemisphere);
            // The same point through the proj4-style class: k0 = 0.994 at the pole.
            var upsProj = new Pj_Ups("Ups", "Universal Polar Stereographic");
            int error = 0;
            PJconsts c = upsProj.Proj(Ellipsoid(6378137, 1 / 298.257223563), ref error);
            XY xy = upsProj.Fwd(new LP { lam = 30 * Deg, phi = 85 * Deg }, c, ref error);
            Assert.Equal(c.a * xy.x + c.x0, east, 0.01);
            Assert.Equal(c.a * xy.y + c.y0, north, 0.01);

            Assert.True(ups.ConvertUniversalPolarStereographicToGeodetic('N', east, north, out double lat, out double lon));
            Assert.Equal(85, lat, 1e-8);
            Assert.Equal(30, lon, 1e-8);
            Assert.False(ups.ConvertGeodeticToUniversalPolarStereographic(60, 30, out hemisphere, out east, out north));
        }

        [Fact]
        public void EllipsoidalSinusoidalMatchesSnydersExample()
        {
            // Snyder: Clarke 1866, central meridian 90W; 50S 75W.
            var sinu = new Pj_Sinu("Sinu", "Sinusoidal");
            var c = Ellipsoid(6378206.4, (6378206.4 - 6356583.8) / 6378206.4);
            c.lam0 = -90 * Deg;
            int error = 0;
            c = sinu.Proj(c, ref error);
            AssertRoundTrip(sinu, c, -75, -50, 1075471.5, -5540628.0);
        }

        [Fact]
        public void RobinsonHitsItsTableAndRejectsPointsBeyondThePole()
        {
            // Robinson's table at 50 degrees: parallel length 0.8679, distance from equator 0.6176
            // (the coefficients are single precision, hence the half-metre tolerance).
            var robin = new Pj_Robin("Robin", "Robinson");
            var c = new PJconsts { a = 6370997, paras = new Dictionary<string, string>() };
            int error = 0;
            c = robin.Proj(c, ref error);
            AssertRoundTrip(robin, c, 90, 50, 0.8487 * 0.8679 * Math.PI / 2 * c.a, 1.3523 * 0.6176 * c.a, 0.5);

            robin.Inv(new XY { x = 0, y = 1.3523 * 1.01 }, c, ref error);
            Assert.Equal(-20, error);
        }
    }
}
