/*
 * Maps longitude and latitude on a sphere to the plane and back. Proj only sets es to 0 and
 * returns the given or a new PJconsts. Fwd finds the auxiliary angle by Newton iteration, Inv
 * recovers both coordinates in closed form from y, and Fact throws.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Nell, pseudocylindrical equal-area on a sphere: y is the auxiliary angle t solved from t +
    /// sin(t) = 2 sin(phi), and x = lam * (1 + cos(t)) / 2.
    /// </summary>
    internal class Pj_Nell : ProjType
    {
        internal Pj_Nell(string id, string desc)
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
            pjConsts.es = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            lp.lam = 2.0 * xy.x / (1.0 + MyMath.Cos(xy.y, ref pj_Error));
            lp.phi = ComFunc.aasin(0.5 * (xy.y + MyMath.Sin(xy.y, ref pj_Error)), ref pj_Error);
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double k, V;
            int i;
            // k is fixed from the true latitude before lp.phi is overwritten and reused as the
            // iterate for t.
            k = 2.0 * MyMath.Sin(lp.phi, ref pj_Error);
            // A polynomial first guess keeps the Newton iteration short.
            V = lp.phi * lp.phi;
            lp.phi *= 1.00371 + V * (-0.0935382 + V * -0.011412);
            // The loop runs at most MAX_ITER steps; if the step never drops below LOOP_TOL, the
            // last iterate is used and no error code is set here.
            for (i = DataConst.MAX_ITER; i > 0; --i)
            {
                // Newton step for f(t) = t + sin t - k with f'(t) = 1 + cos t, and V now holds the
                // step. Example: at phi = 0, k = 0 and the guess is 0, so the first step is 0 and
                // the loop exits at once.
                lp.phi -= V = (lp.phi + MyMath.Sin(lp.phi, ref pj_Error) - k) / (1.0 + MyMath.Cos(lp.phi, ref pj_Error));
                if (MyMath.Abs(V, ref pj_Error) < DataConst.LOOP_TOL)
                    break;
            }
            xy.x = 0.5 * lp.lam * (1.0 + MyMath.Cos(lp.phi, ref pj_Error));
            xy.y = lp.phi;
            return xy;
        }
    }
}
