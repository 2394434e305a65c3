using System;
using System.Collections.Generic;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class ProjectionClassesBTests
    {
        private const double Deg = Math.PI / 180;

        [Fact]
        public void ObliqueMercatorMatchesTheEpsgBorneoExample()
        {
            // EPSG Guidance Note 7-2, Hotine Oblique Mercator variant B: Timbalai 1948 / RSO Borneo.
            const double a = 6377298.556, f = 1 / 300.8017;
            var omerc = new Pj_Omerc("omerc", "Oblique Mercator");
            var consts = new PJconsts
            {
                a = a, es = 2 * f - f * f, one_es = (1 - f) * (1 - f), k0 = 0.99984, phi0 = 4 * Deg,
                paras = new Dictionary<string, string> { { "lonc", "115" }, { "alpha", "53d18'56.9537\"" }, { "gamma", "53d07'48.3685\"" } }
            };
            int error = 0;
            consts = omerc.Proj(consts, ref error);
            var lp = new LP { lam = (115 + 48 / 60.0 + 19.8196 / 3600) * Deg - consts.lam0, phi = (5 + 23 / 60.0 + 14.1129 / 3600) * Deg };

            XY xy = omerc.Fwd(lp, consts, ref error);
            LP back = omerc.Inv(new XY { x = xy.x, y = xy.y }, consts, ref error);

            Assert.Equal(0, error);
            Assert.Equal(679245.73, a * xy.x + 590476.87, 0.01);
            Assert.Equal(596562.78, a * xy.y + 442857.65, 0.01);
            Assert.Equal(lp.lam, back.lam, 1e-11);
            Assert.Equal(lp.phi, back.phi, 1e-11);
        }

        [Fact]
        public void MillerMatchesSnydersExample()
        {
            // Snyder, Map Projections: A Working Manual: R = 1, central meridian 90W, point 50N 75W.
            var mill = new Pj_Mill("mill", "Miller Cylindrical");
            var consts = new PJconsts { a = 1, paras = new Dictionary<string, string>() };
            int error = 0;
            consts = mill.Proj(consts, ref error);
            var lp = new LP { lam = (-75 + 90) * Deg, phi = 50 * Deg };

            XY xy = mill.Fwd(lp, consts, ref error);
            LP back = mill.Inv(new XY { x = xy.x, y = xy.y }, consts, ref error);

            Assert.Equal(0, error);
            Assert.Equal(0.2617994, xy.x, 1e-7);
            Assert.Equal(0.9536371, xy.y, 1e-7);
            Assert.Equal(lp.phi, back.phi, 1e-12);
            Assert.Equal(lp.lam, back.lam, 1e-12);
        }

        [Fact]
        public void OrthographicRejectsTheFarSideOfTheGlobe()
        {
            var ortho = new Pj_Ortho("ortho", "Orthographic");
            var consts = new PJconsts { a = 1, phi0 = 45 * Deg, paras = new Dictionary<string, string>() };
            int error = 0;
            consts = ortho.Proj(consts, ref error);

            ortho.Fwd(new LP { lam = 170 * Deg, phi = -30 * Deg }, consts, ref error);
            Assert.Equal(-20, error);

            error = 0;
            ortho.Inv(new XY { x = 0.8, y = 0.8 }, consts, ref error);
            Assert.Equal(-20, error);
        }
    }
}
