/*
 * Proj turns the parameters n, q and alpha into the constants m, rmn and q3 kept on the instance,
 * and Fwd maps longitude and latitude with them, so Proj must run before Fwd; until then the
 * fields hold double.MinValue. Proj also sets es to zero, the spherical case.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Urmaev V, on a sphere; forward only, as in PROJ.4. Reads n (required, in (0, 1], else
    /// -40), q and alpha.
    /// </summary>
    internal class Pj_Urm5 : ProjType
    {
        internal double m;
        internal double rmn;
        internal double q3;
        internal double n;

        internal Pj_Urm5(string id, string desc)
        {
            m = double.MinValue;
            rmn = double.MinValue;
            q3 = double.MinValue;
            n = double.MinValue;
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
            double alpha, t;

            if (0 != ComFunc.GetParam(pjConsts.paras, "tn", ref pj_Error).i)
            {
                n = ComFunc.GetParam(pjConsts.paras, "dn", ref pj_Error).f;
                if (n <= 0.0 || n > 1.0)
                {
                    pj_Error = -40;
                    return null;
                }
            }
            else
            {
                pj_Error = -40;
                return null;
            }
            // q is kept divided by 3, the factor of the cubic term in Fwd.
            q3 = ComFunc.GetParam(pjConsts.paras, "dq", ref pj_Error).f / 3.0;
            alpha = ComFunc.GetParam(pjConsts.paras, "ralpha", ref pj_Error).f;
            t = n * MyMath.Sin(alpha, ref pj_Error);
            // m = cos(alpha) / sqrt(1 - (n sin alpha)^2); because 0 < n <= 1, the argument of the
            // square root is never negative. With n = 1 and alpha = 0, t = 0, so m = 1 and rmn =
            // 1.
            m = MyMath.Cos(alpha, ref pj_Error) / MyMath.Sqrt(1.0 - t * t, ref pj_Error);
            rmn = 1.0 / (m * n);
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
            double t;

            // lp.phi becomes the auxiliary angle asin(n * sin(phi)).
            t = lp.phi = ComFunc.aasin(n * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error);
            xy.x = m * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
            t *= t;
            // t now holds the squared auxiliary angle, so y = theta (1 + q/3 theta^2) / (m n).
            // With n = 1, alpha = 0 and q = 0 this gives x = lam cos(phi) and y = phi, the
            // sinusoidal.
            xy.y = lp.phi * (1.0 + t * q3) * rmn;
            return xy;
        }
    }
}
