/*
 * Pseudocylindrical spherical projection with the same scheme as Pj_Eck6 but with m = 0.5 and its
 * own n. Proj sets m, n, C_x and C_y on the instance and forces es to 0. Fwd solves m·θ + sin θ =
 * n·sin φ by Newton iteration, and Inv inverts it in closed form. The fields hold double.MinValue
 * until Proj runs, so it must be called first; Fact throws.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    class Pj_Mbtfps:ProjType
    {
        internal double[] en;
        internal double m;
        internal double n;
        internal double C_x;
        internal double C_y;
        internal Pj_Mbtfps(string id, string desc)
        {
            en = null;
            m = double.MinValue;
            n = double.MinValue;
            C_x = double.MinValue;
            C_y = double.MinValue;
            this.id = id;
            this.desc = desc;
            pjConsts = new PJconsts();
            _InitPJconsts();
        }
        void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            m = 0.5; n = 1.78539816339744830961;
            pjConsts.es = 0;
            // C_y = √((m + 1)/n) and C_x = C_y/(m + 1); here 1.5/n ≈ 0.84015, so C_y ≈ 0.91660 and
            // C_x ≈ 0.61106.
            this.C_x= (this.C_y=MyMath.Sqrt ((m + 1.0) / n,ref pj_Error))/(m + 1.0);
            return pjConsts;
        }
        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            lp = new LP();
            xy.y /= this.C_y;
            // θ = y/C_y. The m = 0 and n = 1 branches are closed forms of the relation Fwd solves,
            // and λ divides x by C_x·(m + cos θ).
            if (m != 0)
                lp.phi = ComFunc.aasin((m * xy.y + MyMath.Sin(xy.y,ref pj_Error))/n,ref pj_Error);
            else if (n != 1.0)
                lp.phi = ComFunc.aasin(MyMath.Sin(xy.y,ref pj_Error)/n,ref pj_Error);
            else
                lp.phi = xy.y;
           lp.lam = xy.x / (this.C_x * (m + MyMath.Cos(xy.y,ref pj_Error)));
           return lp;
        }
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy=new XY();
            double c;
            if (m == 0)
            {
                if (n!=1) lp.phi = ComFunc.aasin(n * MyMath.Sin(lp.phi,ref pj_Error),ref pj_Error);
            }
            else
            {
                double k = n * MyMath.Sin(lp.phi,ref pj_Error);
                int i = DataConst.NITER8;
                // Each Newton step subtracts f(φ)/f′(φ) for f = m·φ + sin φ − k. A step below
                // DataConst.EPS07 breaks out with i still positive, while running all
                // DataConst.NITER8 steps leaves i at 0 and reports -20.
                for (; i > 0; --i)
                {
                    lp.phi -= (c = (m * lp.phi + MyMath.Sin(lp.phi,ref pj_Error) - k) / (m + MyMath.Cos(lp.phi,ref pj_Error)));
                    if (MyMath.Abs(c,ref pj_Error) < DataConst.EPS07) {
                        break;
                    }
                }
                if (i <= 0) {
                    pj_Error = -20;
                    return xy;
                }
            }
            xy.x = this.C_x * lp.lam * (m + MyMath.Cos(lp.phi,ref pj_Error));
            xy.y= this.C_y * lp.phi;
            return xy;
        }
    }
}
