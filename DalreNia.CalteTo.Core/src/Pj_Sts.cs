using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The pseudocylindricals of PROJ.4's sts.c, on a sphere: x = C_x * lam * cos(phi) /
    /// cos(C_p * phi), y = C_y * sin(C_p * phi) (the sine form: Kavraisky V, McBryde-Thomas
    /// flat-polar sine), or with cos^2 and tan in their place (the tangent form: Foucaut). Each
    /// projection's Proj calls setup with its p and q.
    /// </summary>
    internal abstract class Pj_Sts : ProjType
    {
        internal double C_x;
        internal double C_y;
        internal double C_p;
        internal bool tan_mode;

        internal Pj_Sts(string id, string desc)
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
            // The caller's xy.y is scaled in place. c is the cosine of the scaled latitude.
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

        internal PJconsts setup(PJconsts pjConsts, double p, double q, bool mode)
        {
            // Spherical only: the formulas have no eccentricity terms.
            pjConsts.es = 0d;
            C_x = q / p;
            C_y = p;
            C_p = 1d / q;
            tan_mode = mode;
            return pjConsts;
        }
    }
}
