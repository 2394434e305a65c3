using System;
using System.Collections.Generic;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class ProjectionClassesATests
    {
        private const double D = Math.PI / 180;

        // Fills PJconsts as the proj4 setup does; Fwd and Inv take longitude relative to lam0 and
        // work in units of a.
        private static PJconsts Consts(double a, double es, double lat0, double lon0, params string[] kv)
        {
            var paras = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) paras[kv[i]] = kv[i + 1];
            return new PJconsts { a = a, es = es, e = Math.Sqrt(es), one_es = 1 - es, rone_es = 1 / (1 - es), k0 = 1, phi0 = lat0 * D, lam0 = lon0 * D, paras = paras };
        }

        private static void AssertRoundTrip(ProjType pj, PJconsts c, double lon, double lat, double x, double y, double tol)
        {
            int error = 0;
            c = pj.Proj(c, ref error);
            XY xy = pj.Fwd(new LP { lam = lon * D - c.lam0, phi = lat * D }, c, ref error);
            Assert.Equal(x, xy.x * c.a, tol);
            Assert.Equal(y, xy.y * c.a, tol);
            LP back = pj.Inv(xy, c, ref error);
            Assert.Equal(0, error);
            Assert.Equal(lon, (back.lam + c.lam0) / D, 1e-9);
            Assert.Equal(lat, back.phi / D, 1e-9);
        }

        // Snyder's worked examples (Map Projections, A Working Manual): Clarke 1866 and the unit
        // sphere, standard parallels 29.5 and 45.5, origin 23N 96W, point 35N 75W.
        [Theory]
        [InlineData(6378206.4, 0.00676866, 1885472.7, 1535925.0, 0.1)]
        [InlineData(1.0, 0.0, 0.2952720, 0.2416774, 1e-7)]
        public void AlbersMatchesSnydersExamples(double a, double es, double x, double y, double tol)
        {
            AssertRoundTrip(new Pj_Aea("aea", "Albers Equal Area"), Consts(a, es, 23, -96, "lat_1", "29.5", "lat_2", "45.5"), -75, 35, x, y, tol);
        }

        [Fact]
        public void AlbersRejectsParallelsSymmetricAboutTheEquator()
        {
            int error = 0;
            Assert.Null(new Pj_Aea("aea", "Albers Equal Area").Proj(Consts(6378137, 0.00669438, 0, 0, "lat_1", "-30", "lat_2", "30"), ref error));
            Assert.Equal(-21, error);
        }

        [Fact]
        public void EquidistantCylindricalScalesByTheTrueScaleLatitude()
        {
            // lat_ts = 60 halves the longitude scale; y counts meridian arc from lat_0 = 10.
            AssertRoundTrip(new Pj_Eqc("eqc", "Equidistant Cylindrical"), Consts(6378137, 0.00669438, 10, 0, "lat_ts", "60"), 2, 1,
                6378137 * 2 * D * 0.5, 6378137 * -9 * D, 1e-6);
        }

        // EPSG guidance note 7-2 example: Trinidad 1903, Clarke 1858 in links, origin 10d26'30"N
        // 61d20'W, FE 430000, FN 325000; 10N 62W gives E 66644.94, N 82536.22.
        [Fact]
        public void CassiniMatchesTheEpsgExample()
        {
            double f = 1 / 294.2606764;
            AssertRoundTrip(new Pj_Cass("cass", "Cassini"), Consts(31706587.88, 2 * f - f * f, 10 + 26.5 / 60, -61 - 20 / 60.0), -62, 10,
                66644.94 - 430000, 82536.22 - 325000, 0.01);
        }

        [Fact]
        public void PolarGnomonicMapsByCotangentAndRejectsTheEquator()
        {
            // From the north pole, 45N lies at radius cot 45 = 1, bearing 30 degrees.
            AssertRoundTrip(new Pj_Gnom("gnom", "Gnomonic"), Consts(1, 0, 90, 0), 30, 45, 0.5, -Math.Sqrt(3) / 2, 1e-12);

            var gnom = new Pj_Gnom("gnom", "Gnomonic");
            int error = 0;
            PJconsts c = gnom.Proj(Consts(1, 0, 90, 0), ref error);
            gnom.Fwd(new LP { lam = 0, phi = 0 }, c, ref error);
            Assert.Equal(-20, error);
        }
    }
}
