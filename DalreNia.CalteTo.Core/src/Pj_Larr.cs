/*
 * Projects spherical longitude and latitude forward with the Larrivee formulas. Proj only forces a
 * sphere by setting es to 0. Fwd reads nothing else from the object, so no state carries between
 * calls.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    #region "Larrivee"
    /**************************************************************

    Larrivee
    Projected

    **************************************************************/

    class Pj_Larr : ProjType
    {
        internal Pj_Larr(string id, string desc)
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
            if (null == pjConsts)
                pjConsts = new PJconsts();
            pjConsts.es = 0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {

            XY xy = new XY();
            // x is half of lam times (1 + sqrt(cos phi)). On the equator the bracket is 2, so x =
            // lam; at a pole it is 1, so x = lam / 2.
            xy.x = 0.5 * lp.lam * (1 + MyMath.Sqrt(MyMath.Cos(lp.phi, ref pj_Error), ref pj_Error));
            // On the central meridian cos(SIXTH * 0) = 1, so y = phi / cos(phi / 2). For example,
            // phi = pi/2 gives 1.5708 / 0.7071, about 2.221.
            xy.y = lp.phi / (MyMath.Cos(0.5 * lp.phi, ref pj_Error) * MyMath.Cos(DataConst.SIXTH * lp.lam, ref pj_Error));
            return xy;
        }
    }
    #endregion
}
