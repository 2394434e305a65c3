/*
 * Plate carree on a sphere. Proj reads the true-scale latitude, caches its cosine in rc and
 * rejects a cosine that is not positive. Fwd and Inv then scale longitude by rc and shift latitude
 * by phi0. Proj has to succeed first, because rc starts at double.MinValue.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Equidistant cylindrical (plate carree), sphere only. lat_ts is the latitude of true scale
    /// (x = lam cos(lat_ts)); a lat_ts at or past a pole fails with -24. y counts from lat_0.
    /// </summary>
    internal class Pj_Eqc : ProjType
    {
        /// <summary>
        /// Cosine of lat_ts; it is 1 when lat_ts is 0, and a lat_ts of 60 degrees gives rc = 0.5,
        /// which halves x.
        /// </summary>
        internal double rc;

        internal Pj_Eqc(string id, string desc)
        {
            rc = double.MinValue;
            this.id = id;
            this.desc = desc;
            pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            // A cosine of zero or below would leave Inv dividing by zero or reversing x, so Proj
            // stops with null.
            if ((rc = MyMath.Cos(ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f, ref pj_Error)) <= 0d)
            {
                pj_Error = -24;
                return null;
            }
            pjConsts.es = 0d;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            xy.x = rc * lp.lam;
            xy.y = lp.phi - pjConsts.phi0;
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            lp.lam = xy.x / rc;
            lp.phi = xy.y + pjConsts.phi0;
            return lp;
        }
    }
}
