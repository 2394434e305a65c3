/*
 * Treats geographic coordinates as the projection itself: Fwd divides longitude and latitude by
 * the radius a and Inv multiplies them back, so Inv undoes Fwd for the same PJconsts. Proj only
 * marks the parameters as lat/long.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// longlat
    /// </summary>
    internal class Pj_Longlat : ProjType
    {

        internal Pj_Longlat(String id, String desc)
        {
            this.id = id;
            this.desc = desc;

            this.pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            this.pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        #region 实现抽象类
        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts)
                pjConsts = new PJconsts();
            
            // x0 and y0 are forced to zero whatever the caller passed in.
            pjConsts.isLatlong = true;
            pjConsts.x0 = 0.0;
            pjConsts.y0 = 0.0;
            return pjConsts;
        }


        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            lp.phi = xy.y * pjConsts.a;
            lp.lam = xy.x * pjConsts.a;
            return lp;
        }


        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            // Example: with a = 2, lam 1.0 gives x 0.5, and Inv turns 0.5 back into 0.5 × 2 = 1.0.
            xy.x = lp.lam / pjConsts.a;
            xy.y = lp.phi / pjConsts.a;
            return xy;
        }
        #endregion
    }
}
