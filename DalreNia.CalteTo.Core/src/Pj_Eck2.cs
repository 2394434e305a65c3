/*
 * Fwd scales longitude by r = sqrt(4 - 3 sin|phi|) and sets y from 2 - r, mirrored south of the
 * equator; Inv recovers r from |y|, then sin|phi|, then the sign from y; Proj forces es to 0.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Eckert II, sphere only: equal-area with straight meridians broken at the equator.
    /// </summary>
    internal class Pj_Eck2 : ProjType
    {
        internal Pj_Eck2(string id, string desc)
        {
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
            // xy.y first holds sqrt(4 - 3 sin|phi|), 2 at the equator and 1 at the poles.
            xy.x = DataConst.FXC_Eck2 * lp.lam * (xy.y = MyMath.Sqrt(4d - 3d * MyMath.Sin(MyMath.Abs(lp.phi, ref pj_Error), ref pj_Error), ref pj_Error));
            // At phi = 90 degrees r is 1, so x = FXC lam and y = FYC; at the equator r is 2 and y
            // is 0.
            xy.y = DataConst.FYC_Eck2 * (2d - xy.y);
            if (lp.phi < 0d) xy.y = -xy.y;
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            // lp.phi first holds r = 2 - |y|/FYC, and longitude is x divided by FXC r.
            lp.lam = xy.x / (DataConst.FXC_Eck2 * (lp.phi = 2d - MyMath.Abs(xy.y, ref pj_Error) / DataConst.FYC_Eck2));
            // Inverts r^2 = 4 - 3 sin|phi|, scaled by C13.
            lp.phi = (4d - lp.phi * lp.phi) * DataConst.C13;
            // lp.phi holds sin|phi| here; beyond the pole line by more than rounding is an error.
            if (MyMath.Abs(lp.phi, ref pj_Error) >= 1d)
            {
                if (MyMath.Abs(lp.phi, ref pj_Error) > DataConst.ONEEPS_Eck2)
                {
                    pj_Error = -20;
                    return new LP();
                }
                else
                    lp.phi = lp.phi < 0d ? -DataConst.HALFPI : DataConst.HALFPI;
            }
            else
                lp.phi = MyMath.Asin(lp.phi, ref pj_Error);
            // Only |y| was used above, so the hemisphere comes from the sign of y.
            if (xy.y < 0) lp.phi = -lp.phi;
            return lp;
        }
    }
}
