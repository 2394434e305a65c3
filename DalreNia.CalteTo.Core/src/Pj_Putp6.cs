using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Putnins P6, a pseudocylindrical equal-area projection on a sphere. Fwd solves
    /// (A - r) * p - ln(p + r) = B * sin(phi), with r = sqrt(1 + p^2), for the auxiliary value p
    /// by Newton steps; Inv has the closed form. The coefficients stay at double.MinValue until
    /// Proj runs.
    /// </summary>
    internal class Pj_Putp6 : ProjType
    {
        internal double C_x;
        internal double C_y;
        internal double A;
        internal double B;
        internal double D;

        internal Pj_Putp6(string id, string desc)
        {
            C_x = double.MinValue;
            C_y = double.MinValue;
            A = double.MinValue;
            B = double.MinValue;
            D = double.MinValue;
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
            C_x = 1.01346;
            C_y = 0.91910;
            A = 4.0;
            B = 2.1471437182129378784;
            D = 2.0;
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
            double r;

            lp.phi = xy.y / C_y;
            r = MyMath.Sqrt(1.0 + lp.phi * lp.phi, ref pj_Error);
            lp.lam = xy.x / (C_x * (D - r));
            // The auxiliary value p (held in lp.phi) is turned back into a latitude.
            lp.phi = ComFunc.aasin(((A - r) * lp.phi - MyMath.Log(lp.phi + r, ref pj_Error)) / B, ref pj_Error);
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double p, r, V;
            int i;

            p = B * MyMath.Sin(lp.phi, ref pj_Error);
            // First guess for the auxiliary value, then Newton steps; lp.phi holds p from here on.
            lp.phi *= 1.10265779;
            for (i = DataConst.NITER10; i > 0; --i)
            {
                r = MyMath.Sqrt(1.0 + lp.phi * lp.phi, ref pj_Error);
                lp.phi -= V = ((A - r) * lp.phi - MyMath.Log(lp.phi + r, ref pj_Error) - p) / (A - 2.0 * r);
                if (MyMath.Abs(V, ref pj_Error) < DataConst.EPS10)
                    break;
            }
            // No convergence: the value of p at the pole, sqrt(3), by the sign of the target.
            if (0 == i)
                lp.phi = p < 0.0 ? -DataConst.CON_POLE : DataConst.CON_POLE;
            xy.x = C_x * lp.lam * (D - MyMath.Sqrt(1.0 + lp.phi * lp.phi, ref pj_Error));
            xy.y = C_y * lp.phi;
            return xy;
        }
    }
}
