/*
 * Proj only sets es to zero; Fwd and Inv use the fixed coefficients in DataConst and keep no state
 * of their own. Fwd replaces the latitude by the auxiliary angle, scales the longitude by its
 * cosine and the angle by C_y; Inv undoes these steps in reverse order.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Wagner II, on a sphere: a pseudocylindrical projection with an auxiliary latitude
    /// asin(C_p1 * sin(C_p2 * phi)).
    /// </summary>
    internal class Pj_Wag2 : ProjType
    {
        internal Pj_Wag2(string id, string desc)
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

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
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

            // The auxiliary angle comes straight from y, then the longitude from x over its
            // cosine, and only then is the latitude recovered by inverting asin(C_p1 sin(C_p2
            // phi)), so lp.phi must still hold the auxiliary angle when the longitude is computed.
            lp.phi = xy.y / DataConst.C_y_Wag2;
            lp.lam = xy.x / (DataConst.C_x_Wag2 * MyMath.Cos(lp.phi, ref pj_Error));
            lp.phi = ComFunc.aasin(MyMath.Sin(lp.phi, ref pj_Error) / DataConst.C_p1_Wag2, ref pj_Error) / DataConst.C_p2_Wag2;
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();

            lp.phi = ComFunc.aasin(DataConst.C_p1_Wag2 * MyMath.Sin(DataConst.C_p2_Wag2 * lp.phi, ref pj_Error), ref pj_Error);
            xy.x = DataConst.C_x_Wag2 * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
            xy.y = DataConst.C_y_Wag2 * lp.phi;
            return xy;
        }
    }
}
