/*
 * Forward map projection from longitude lam and latitude phi to planar x and y, scaled by the
 * coefficients C_x and C_y. Both hold double.MinValue until Proj sets them, so Proj must run
 * before Fwd.
 */
namespace DalreNia.CalteTo.Core
{
    using System;

    internal class Pj_Putp4p : ProjType
    {
        internal double C_x;
        internal double C_y;

        internal Pj_Putp4p(string id, string desc)
        {
            this.C_x = double.MinValue;
            this.C_y = double.MinValue;
            this.id = id;
            this.desc = desc;
            this.pjConsts = new PJconsts();
            this._InitPJconsts();
        }

        private void _InitPJconsts()
        {
            this.pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            // Works in three steps: phi becomes aasin(0.883883476 · sin phi), then x = C_x · lam ·
            // cos(phi) / cos(phi/3), then y = C_y · sin(phi/3). lp.phi is overwritten with these
            // intermediate values. For phi = 0 and lam = 1, this gives x = 0.874038744 and y = 0.
            lp.phi = ComFunc.aasin(0.883883476 * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error);
            xy.x = this.C_x * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
            xy.x /= MyMath.Cos(lp.phi *= 0.333333333333333, ref pj_Error);
            xy.y = this.C_y * MyMath.Sin(lp.phi, ref pj_Error);
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            // A null pjConsts is replaced with a new instance, and es is set to 0.0 on whichever
            // instance is returned.
            if (null == pjConsts)
            {
                pjConsts = new PJconsts();
            }
            this.C_x = 0.874038744;
            this.C_y = 3.883251825;
           pjConsts.es = 0.0;
            return pjConsts;
        }
    }
}
