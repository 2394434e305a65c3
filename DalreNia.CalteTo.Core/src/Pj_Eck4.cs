/*
 * Converts longitude and latitude on a sphere to Eckert IV plane coordinates and back. Proj only
 * forces a sphere by zeroing es. Fwd finds the auxiliary angle theta with a capped Newton
 * iteration and then scales its cosine and sine. Inv reads theta directly from y and evaluates the
 * same equation once, so it needs no loop. Both directions use only DataConst constants and keep
 * no per-instance state, and Fact is not implemented.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Eckert IV, sphere only: equal-area with elliptical meridians and a pole line half the
    /// equator's length.
    /// </summary>
    internal class Pj_Eck4 : ProjType
    {
        internal Pj_Eck4(string id, string desc)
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
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double p, V, s, c;
            int i;

            // Newton steps on theta + sin(theta) cos(theta) + 2 sin(theta) = (2 + pi/2) sin(phi),
            // from a polynomial first guess.
            p = DataConst.C_p * MyMath.Sin(lp.phi, ref pj_Error);
            V = lp.phi * lp.phi;
            // From here lp.phi holds the estimate of theta rather than the latitude, so the input
            // latitude survives only in p.
            lp.phi *= 0.895168 + V * (0.0218849 + V * 0.00826809);
            for (i = DataConst.NITER_Eck4; i > 0; --i)
            {
                c = MyMath.Cos(lp.phi, ref pj_Error);
                s = MyMath.Sin(lp.phi, ref pj_Error);
                // Newton step: the numerator is f(theta) = theta + sin(cos + 2) - p and the
                // denominator is its derivative 1 + cos(cos + 2) - sin^2. V is reused to hold the
                // step so that its size can be tested.
                lp.phi -= V = (lp.phi + s * (c + 2d) - p) / (1d + c * (c + 2d) - s * s);
                if (MyMath.Abs(V, ref pj_Error) < DataConst.EPS07)
                    break;
            }
            // Without convergence the point is taken to be on the pole line.
            if (0 == i)
            {
                // i reaches 0 only when all NITER_Eck4 steps ran without a step below EPS07; a
                // break leaves i at 1 or more.
                xy.x = DataConst.C_x * lp.lam;
                xy.y = lp.phi < 0d ? -DataConst.C_y : DataConst.C_y;
            }
            else
            {
                // The 1 + cos(theta) factor takes x from 2 C_x lam on the equator to C_x lam at
                // the poles, which gives the pole line half the equator's length.
                xy.x = DataConst.C_x * lp.lam * (1d + MyMath.Cos(lp.phi, ref pj_Error));
                xy.y = DataConst.C_y * MyMath.Sin(lp.phi, ref pj_Error);
            }
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double c;
            // theta comes straight from y, because Fwd sets y = C_y sin(theta).
            lp.phi = ComFunc.aasin(xy.y / DataConst.C_y, ref pj_Error);
            // c keeps cos(theta) for the next line, and lam divides out the same 1 + cos(theta)
            // factor that Fwd applied.
            lp.lam = xy.x / (DataConst.C_x * (1d + (c = MyMath.Cos(lp.phi, ref pj_Error))));
            // The latitude comes from evaluating the left side of the Fwd equation at theta and
            // dividing by C_p, which closes the inverse in one step.
            lp.phi = ComFunc.aasin((lp.phi + MyMath.Sin(lp.phi, ref pj_Error) * (c + 2d)) / DataConst.C_p, ref pj_Error);
            return lp;
        }
    }
}
