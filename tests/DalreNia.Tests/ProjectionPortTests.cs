using System;
using System.Collections.Generic;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class ProjectionPortTests
    {
        [Fact]
        public void MercatorOnTheSphereConvertsForwardAndBack()
        {
            var merc = new Pj_Merc("merc", "Mercator");
            var consts = new PJconsts { k0 = 1.0, es = 0.0, paras = new Dictionary<string, string>() };
            int error = 0;
            consts = merc.Proj(consts, ref error);
            var lp = new LP { lam = 10 * Math.PI / 180, phi = 45 * Math.PI / 180 };

            XY xy = merc.Fwd(lp, consts, ref error);
            LP back = merc.Inv(xy, consts, ref error);

            Assert.Equal(0, error);
            Assert.Equal(lp.lam, xy.x, 12);
            Assert.Equal(Math.Log(Math.Tan(Math.PI / 4 + lp.phi / 2)), xy.y, 12);
            Assert.Equal(lp.phi, back.phi, 10);
        }

        [Fact]
        public void MercatorRejectsThePole()
        {
            var merc = new Pj_Merc("merc", "Mercator");
            var consts = new PJconsts { k0 = 1.0, es = 0.0 };
            int error = 0;
            merc.Fwd(new LP { lam = 0, phi = Math.PI / 2 }, consts, ref error);
            Assert.Equal(-20, error);
        }
    }
}
