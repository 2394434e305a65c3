/*
 * Proj stores the cosine of lat_ts on the instance and both Fwd and Inv read it, so Proj must run
 * first. x averages the sinusoidal's lam cos(phi) and the equirectangular's lam cos(lat_ts), while
 * y is the latitude itself.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Winkel I, on a sphere: the mean of the sinusoidal and the equirectangular with standard
    /// parallel lat_ts.
    /// </summary>
    internal class Pj_Wink1 : ProjType
    {
        internal double cosphi1;

        internal Pj_Wink1(string id, string desc)
        {
            cosphi1 = double.MinValue;
            this.id = id;
            this.desc = desc;
            this.pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            this.pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            cosphi1 = MyMath.Cos(ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f, ref pj_Error);
            pjConsts.es = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();

            lp.phi = xy.y;
            // Inverts x = lam (cosphi1 + cos phi) / 2, with phi read directly from y. For example,
            // lat_ts = 0 and y = 0 give cosphi1 + cos phi = 2, so lam = x.
            lp.lam = 2.0 * xy.x / (cosphi1 + MyMath.Cos(lp.phi, ref pj_Error));
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();

            xy.x = 0.5 * lp.lam * (cosphi1 + MyMath.Cos(lp.phi, ref pj_Error));
            xy.y = lp.phi;
            return xy;
        }
    }
}
