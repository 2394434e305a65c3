using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Universal Transverse Mercator: the ellipsoidal transverse Mercator of Pj_Tmerc with the
    /// zone's central meridian, k0 = 0.9996, false easting 500000 m and, with +south, false
    /// northing 10000000 m. Proj writes lam0, phi0, k0, x0 and y0 into pjConsts; as for every
    /// projection, the caller subtracts lam0 before Fwd and scales by a and adds x0, y0 after it.
    /// </summary>
    internal class Pj_Utm : Pj_Tmerc
    {
        internal Pj_Utm(String id, String desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts)
                pjConsts = new PJconsts();
            int zone;

            // UTM is defined on the ellipsoid only.
            if (0 == pjConsts.es)
            {
                pj_Error = -34;
                return null;
            }
            pjConsts.y0 = ComFunc.GetParam(pjConsts.paras, "tsouth", ref pj_Error).t ? 10000000.0 : 0.0;
            pjConsts.x0 = 500000.0;
            if (ComFunc.GetParam(pjConsts.paras, "tzone", ref pj_Error).t)
            {
                // Zones run from 1 to 60; anything else fails with -35.
                if ((zone = ComFunc.GetParam(pjConsts.paras, "izone", ref pj_Error).i) > 0 && zone <= 60)
                    --zone;
                else
                {
                    pj_Error = -35;
                    return null;
                }
            }
            else
            {
                // No zone given: take the zone whose band holds the central meridian already set.
                zone = (int)MyMath.Floor((ComFunc.Adjlon(pjConsts.lam0, ref pj_Error) + DataConst.PI) * 30.0 / DataConst.PI);
                if (zone < 0)
                    zone = 0;
                else if (zone >= 60)
                    zone = 59;
            }
            // Zone 1 (index 0) is centred on 177 degrees west; each zone is 6 degrees wide.
            pjConsts.lam0 = (zone + 0.5) * DataConst.PI / 30.0 - DataConst.PI;
            pjConsts.k0 = 0.9996;
            pjConsts.phi0 = 0.0;
            return base.Proj(pjConsts, ref pj_Error);
        }
    }
}
