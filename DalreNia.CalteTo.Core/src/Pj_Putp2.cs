/*
 * Sphere-only pseudocylindrical projection driven by the DataConst values C_x_Putp2, C_y_Putp2 and
 * C_p_Putp2. Fwd finds an auxiliary angle by Newton iteration and Inv reverses it in closed form;
 * Proj only forces es to 0.
 */
namespace DalreNia.CalteTo.Core
{
    internal class Pj_Putp2 : ProjType
    {
        internal Pj_Putp2(string id, string desc)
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
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = default(LP);
            // Reads theta straight from y, then feeds it through the left side of Fwd's equation
            // to get phi, so no iteration is needed. Longitude divides by cos(theta) - 0.5, which
            // is zero at theta = ±π/3.
            lp.phi = ComFunc.aasin(xy.y / DataConst.C_y_Putp2, ref pj_Error);
            double cosPhi = MyMath.Cos(lp.phi, ref pj_Error);
            lp.lam = xy.x / (DataConst.C_x_Putp2 * (cosPhi - 0.5));
            lp.phi = ComFunc.aasin((lp.phi + MyMath.Sin(lp.phi, ref pj_Error) * (cosPhi - 1d)) / DataConst.C_p_Putp2, ref pj_Error);
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            // Newton's method solves theta + sin(theta)*(cos(theta) - 1) = k, starting from a
            // polynomial guess in phi; the denominator is the derivative 1 + cos²(theta) -
            // cos(theta) - sin²(theta).
            double k = DataConst.C_p_Putp2 * MyMath.Sin(lp.phi, ref pj_Error);
            double cosPhi;
            double term = lp.phi * lp.phi;
            lp.phi = lp.phi * (0.615709 + term * (0.00909953 + term * 0.0046292));
            double delta;
            int iteration = DataConst.NITER10;
            for (; iteration > 0; iteration--)
            {
                cosPhi = MyMath.Cos(lp.phi, ref pj_Error);
                term = MyMath.Sin(lp.phi, ref pj_Error);
                delta = (lp.phi + term * (cosPhi - 1d) - k) / (1d + cosPhi * (cosPhi - 1d) - term * term);
                lp.phi = lp.phi - delta;
                if (MyMath.Abs(delta, ref pj_Error) < DataConst.EPS10)
                {
                    break;
                }
            }

            // iteration reaches 0 only when all NITER10 steps ran without a step below EPS10,
            // because a break leaves it at 1 or more; theta is then clamped to ±PI_DIV_3 by sign.
            if (0 == iteration)
            {
                if (lp.phi < 0d) lp.phi = -DataConst.PI_DIV_3; else lp.phi = DataConst.PI_DIV_3;
            }

            xy.x = DataConst.C_x_Putp2 * lp.lam * (MyMath.Cos(lp.phi, ref pj_Error) - 0.5);
            xy.y = DataConst.C_y_Putp2 * MyMath.Sin(lp.phi, ref pj_Error);
            return xy;
        }
    }
}
