/*
 * Sphere-only pseudocylindrical projection whose constants all derive from one angle, p = π/3.
 * Proj replaces this instance's pjConsts with a fresh object; setup then forces es to 0 on the
 * passed pjConsts and fills C_x, C_y and C_p, which Fwd and Inv need. Fwd finds an auxiliary angle
 * by Newton iteration, and Inv reverses it in closed form.
 */
namespace DalreNia.CalteTo.Core
{
    internal class Pj_Wag4 : ProjType
    {
        internal double C_x;
        internal double C_y;
        internal double C_p;

        internal Pj_Wag4(string id, string desc)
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
            this.pjConsts = new PJconsts();
            // There is no null check here: setup writes pjConsts.es, so a null argument throws
            // NullReferenceException.
            return setup(pjConsts, DataConst.PI / 3d, ref pj_Error);
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = default(LP);
            lp.phi = ComFunc.aasin(xy.y / C_y, ref pj_Error);
            lp.lam = xy.x / (C_x * MyMath.Cos(lp.phi, ref pj_Error));
            // Doubling rebuilds Fwd's theta, so theta + sin(theta) can be divided by C_p and
            // passed to aasin to recover phi.
            lp.phi = lp.phi + lp.phi;
            lp.phi = ComFunc.aasin((lp.phi + MyMath.Sin(lp.phi, ref pj_Error)) / C_p, ref pj_Error);
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double k = C_p * MyMath.Sin(lp.phi, ref pj_Error);
            double delta;
            int iteration = DataConst.MAX_ITER10;
            for (; iteration > 0; iteration--)
            {
                // Newton's method on theta + sin(theta) = k with derivative 1 + cos(theta); theta
                // is twice the final angle, hence the halving after convergence. If all MAX_ITER10
                // steps run without a step below EPS07, the angle is set to ±HALFPI and not
                // halved.
                delta = (lp.phi + MyMath.Sin(lp.phi, ref pj_Error) - k) / (1d + MyMath.Cos(lp.phi, ref pj_Error));
                lp.phi = lp.phi - delta;
                if (MyMath.Abs(delta, ref pj_Error) < DataConst.EPS07)
                {
                    break;
                }
            }

            if (0 == iteration)
            {
                if (lp.phi < 0d) lp.phi = -DataConst.HALFPI; else lp.phi = DataConst.HALFPI;
            }
            else lp.phi = lp.phi * 0.5;

            xy.x = C_x * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
            xy.y = C_y * MyMath.Sin(lp.phi, ref pj_Error);
            return xy;
        }

        private PJconsts setup(PJconsts pjConsts, double p, ref int pj_Error)
        {
            double r, sinP;
            // Example with p = π/3: sin p ≈ 0.8660, C_p = 2π/3 + sin(2π/3) ≈ 2.9604, r ≈
            // sqrt(2π·0.8660/2.9604) ≈ 1.3557, C_x ≈ 0.8631 and C_y ≈ 1.5654. At phi = π/2, k =
            // C_p is solved by theta = 2π/3, which halves to p, so the pole maps to y = r.
            double p2 = p + p;
            pjConsts.es = 0d;
            sinP = MyMath.Sin(p, ref pj_Error);
            r = MyMath.Sqrt(DataConst.TWOPI * sinP / (p2 + MyMath.Sin(p2, ref pj_Error)), ref pj_Error);
            C_x = 2d * r / DataConst.PI;
            C_y = r / sinP;
            C_p = p2 + MyMath.Sin(p2, ref pj_Error);
            return pjConsts;
        }
    }
}
