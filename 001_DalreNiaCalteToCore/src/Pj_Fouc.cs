using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Foucaut stereographic equivalent, sphere only: x = lam cos(phi) cos^2(phi/2) and y =
    /// 2 tan(phi/2), the tangent form of the p, q family with p = q = 2.
    /// </summary>
    internal class Pj_Fouc : ProjType
    {
        internal double C_x;
        internal double C_y;
        internal double C_p;
        internal bool tan_mode;

        internal Pj_Fouc(string id, string desc)
        {
            C_x = double.MinValue;
            C_y = double.MinValue;
            C_p = double.MinValue;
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
            double p = 2d, q = 2d;
            pjConsts.es = 0d;
            C_x = q / p;
            C_y = p;
            C_p = 1d / q;
            tan_mode = true;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double c;
            xy.x = C_x * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
            xy.y = C_y;
            lp.phi *= C_p;
            c = MyMath.Cos(lp.phi, ref pj_Error);
            if (tan_mode)
            {
                xy.x *= c * c;
                xy.y *= MyMath.Tan(lp.phi, ref pj_Error);
            }
            else
            {
                xy.x /= c;
                xy.y *= MyMath.Sin(lp.phi, ref pj_Error);
            }
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double c;
            // The caller's xy.y is scaled in place.
            xy.y /= C_y;
            c = MyMath.Cos(lp.phi = tan_mode ? MyMath.Atan(xy.y, ref pj_Error) : ComFunc.aasin(xy.y, ref pj_Error), ref pj_Error);
            lp.phi /= C_p;
            lp.lam = xy.x / (C_x * MyMath.Cos(lp.phi, ref pj_Error));
            if (tan_mode)
                lp.lam /= c * c;
            else
                lp.lam *= c;
            return lp;
        }
    }
}
