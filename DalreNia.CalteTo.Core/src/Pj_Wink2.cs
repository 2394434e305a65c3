/*
 * Proj stores cos(lat_1) on the instance and Fwd reads it, so Proj must run first. Fwd solves for
 * an auxiliary angle by Newton's method, then averages a Mollweide-like pair of coordinates with
 * an equirectangular pair.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Winkel II, on a sphere; forward only, as in PROJ.4. The mean of Mollweide-like and
    /// equirectangular (standard parallel lat_1) coordinates.
    /// </summary>
    internal class Pj_Wink2 : ProjType
    {
        internal double cosphi1;

        internal Pj_Wink2(string id, string desc)
        {
            cosphi1 = double.MinValue;
            this.id = id;
            this.desc = desc;
            this.pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            this.pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            cosphi1 = MyMath.Cos(ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f, ref pj_Error);
            pjConsts.es = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double k, V;
            int i;

            // xy.y holds the scaled latitude until the last step adds the Mollweide-like term to
            // it.
            xy.y = lp.phi * DataConst.TWO_D_PI;
            // Newton steps on theta + sin(theta) = pi * sin(phi), with lp.phi holding theta.
            k = DataConst.PI * MyMath.Sin(lp.phi, ref pj_Error);
            // The starting guess for theta is 1.8 phi; the loop stops as soon as a Newton step is
            // smaller than LOOP_TOL.
            lp.phi *= 1.8;
            for (i = DataConst.MAX_ITER; i > 0; --i)
            {
                lp.phi -= V = (lp.phi + MyMath.Sin(lp.phi, ref pj_Error) - k) /
                    (1.0 + MyMath.Cos(lp.phi, ref pj_Error));
                if (MyMath.Abs(V, ref pj_Error) < DataConst.LOOP_TOL)
                    break;
            }
            // If all MAX_ITER steps run without converging, i reaches 0 and the half-angle is set
            // to the pole of the same sign; this can happen near the poles, where the derivative 1
            // + cos(theta) tends to zero. Otherwise theta is halved.
            if (0 == i)
                lp.phi = (lp.phi < 0.0) ? -DataConst.HALFPI : DataConst.HALFPI;
            else
                lp.phi *= 0.5;
            // On the equator k = 0, the first step is 0 and the half-angle is 0, so x = lam (1 +
            // cosphi1) / 2 and y = 0; with lat_1 = 0 that is x = lam.
            xy.x = 0.5 * lp.lam * (MyMath.Cos(lp.phi, ref pj_Error) + cosphi1);
            xy.y = DataConst.FORTPI * (MyMath.Sin(lp.phi, ref pj_Error) + xy.y);
            return xy;
        }
    }
}
