/*
 * Pseudocylindrical spherical projection driven by two shape constants, m and n, that Proj sets
 * along with the scale factors C_x and C_y derived from them. Fwd and Inv read these instance
 * fields, which hold double.MinValue until Proj runs, so Proj must be called first. Fwd solves for
 * an auxiliary angle by Newton iteration, and Inv inverts it in closed form; Fact throws.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    class Pj_Eck6:ProjType
    {
        internal double[] en;
        internal double m;
        internal double n;
        internal double C_x;
        internal double C_y;
        internal Pj_Eck6(string id, string desc)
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
            m = 1; n = 2.570796326794896619231321696476;
            pjConsts.es = 0;
            // C_y = √((m + 1)/n) and C_x = C_y/(m + 1); with m = 1 and the n above, C_y ≈ 0.88203
            // and C_x ≈ 0.44102.
            C_x = (C_y = MyMath.Sqrt ((m + 1.0) / n,ref pj_Error))/(m + 1.0);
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
            xy.y /= C_y;
            // θ = y/C_y, then φ = aasin((m·θ + sin θ)/n), the same relation Fwd solved, read
            // backwards; λ divides x by C_x·(m + cos θ).
            lp.phi = m != 0? ComFunc.aasin((m * xy.y + MyMath.Sin(xy.y,ref pj_Error))/n,ref pj_Error):
                n != 1? ComFunc.aasin(MyMath.Sin(xy.y,ref pj_Error)/n,ref pj_Error) : xy.y;
            lp.lam = xy.x / (C_x*(m + MyMath.Cos(xy.y,ref pj_Error)));
            return lp;
        }
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy=new XY();
            double c;
            // m = 0 has a closed form. Otherwise Newton's method solves m·θ + sin θ = n·sin φ for
            // θ, starting from φ, for at most DataConst.NITER8 steps, and stops once a step is
            // below DataConst.EPS07. Running out of steps sets -20.
            if (m == 0)
            {
                if (n!=1) lp.phi = ComFunc.aasin(n * MyMath.Sin(lp.phi,ref pj_Error),ref pj_Error);
            }
            else
            {
                double k =n * MyMath.Sin(lp.phi,ref pj_Error);
                int i = DataConst.NITER8;
                for (; i > 0; --i)
                {
                    lp.phi -=  (c=(m * lp.phi + MyMath.Sin(lp.phi,ref pj_Error) - k) / (m + MyMath.Cos(lp.phi,ref pj_Error)));
                    if (MyMath.Abs(c,ref pj_Error) < DataConst.EPS07){
                        break;
                    }
                }
                if (i <= 0) {
                    pj_Error = -20;
                    return xy;
                }
            }
            xy.x = C_x * lp.lam * (m + MyMath.Cos(lp.phi,ref pj_Error));
            xy.y = C_y * lp.phi;
            return xy;
        }
    }
}
