/*
 * Projects ellipsoidal coordinates onto a cone whose radius is a cubic in the meridian distance
 * from lat_0. Proj must run first: it builds the meridian-distance series en and derives l, M0, r0
 * and C, which Fwd and Inv read as shared state. Fwd measures the distance S from lat_0, applies
 * the cubic fS to get the radius offset and turns longitude by l. Inv undoes the turn, solves the
 * cubic by Newton's method with fS and its derivative fSp, and converts the distance back to
 * latitude through en.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Lambert Conformal Conic Alternative: the conic whose radius is a cubic in the meridian
    /// distance from the origin latitude lat_0 (required, non-zero). Ellipsoid.
    /// </summary>
    internal class Pj_Lcca : ProjType
    {
        /// <summary>
        /// Series coefficients for es, passed to pj_mlfn and pj_inv_mlfn.
        /// </summary>
        internal double[] en;
        /// <summary>
        /// Radius of the origin parallel, N0 / tan(lat_0); it is negative for a southern lat_0.
        /// </summary>
        internal double r0;
        /// <summary>
        /// sin(lat_0); it multiplies longitude to give the angle on the cone.
        /// </summary>
        internal double l;
        /// <summary>
        /// Meridian distance to lat_0, subtracted so that S is 0 at the origin.
        /// </summary>
        internal double M0;
        internal double C;

        internal Pj_Lcca(string id, string desc)
        {
            en = null;
            r0 = double.MinValue;
            l = double.MinValue;
            M0 = double.MinValue;
            C = double.MinValue;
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
            double s2p0, N0, R0, tan0;
            en = ComFunc.pj_enfn(pjConsts.es);
            // lat_0 fixes the cone, so it must be given (error 50) and off the equator (51).
            if (!ComFunc.GetParam(pjConsts.paras, "tlat_0", ref pj_Error).t)
            {
                pj_Error = 50;
                return null;
            }
            if (pjConsts.phi0 == 0.0)
            {
                pj_Error = 51;
                return null;
            }
            l = MyMath.Sin(pjConsts.phi0, ref pj_Error);
            M0 = ComFunc.pj_mlfn(pjConsts.phi0, l, MyMath.Cos(pjConsts.phi0, ref pj_Error), en);
            s2p0 = l * l;
            // R0 and N0 are the meridian and prime vertical radii of curvature at lat_0.
            R0 = 1.0 / (1.0 - pjConsts.es * s2p0);
            N0 = MyMath.Sqrt(R0, ref pj_Error);
            // R0 began as N0 squared, so it ends as one_es * N0^3, that is (1 - es) / (1 - es
            // sin^2)^1.5.
            R0 *= pjConsts.one_es * N0;
            tan0 = MyMath.Tan(pjConsts.phi0, ref pj_Error);
            // The earlier phi0 check keeps tan0 non-zero here.
            r0 = N0 / tan0;
            C = 1.0 / (6.0 * R0 * N0);
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double theta, dr, S, dif;
            int i;
            // The k0 scale comes off first, so the radii below are compared in unscaled units.
            xy.x /= pjConsts.k0;
            xy.y /= pjConsts.k0;
            // theta is the angle at the cone's apex, which sits at (0, r0).
            theta = MyMath.Atan2(xy.x, r0 - xy.y, ref pj_Error);
            // With x = r sin(theta) and r0 - y = r cos(theta), this expression equals r0 - r
            // without taking a square root.
            dr = xy.y - xy.x * MyMath.Tan(0.5 * theta, ref pj_Error);
            lp.lam = theta / l;
            // Newton iteration on the cubic S + C S^3 = dr for the meridian distance S.
            S = dr;
            for (i = DataConst.MAX_ITER_Lcca; i > 0; --i)
            {
                S -= (dif = (fS(S, C) - dr) / fSp(S, C));
                if (MyMath.Abs(dif, ref pj_Error) < DataConst.DEL_TOL) break;
            }
            // i reaches 0 only when all the passes ran without convergence.
            if (0 == i)
            {
                pj_Error = -20;
                return lp;
            }
            // Adding M0 turns the distance from lat_0 back into a distance from the equator.
            lp.phi = ComFunc.pj_inv_mlfn(S + M0, pjConsts.es, en, ref pj_Error);
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double S, r, dr;
            // At phi = lat_0, S is 0, so dr = 0 and r = r0; with lam = 0 the origin then maps to
            // (0, 0).
            S = ComFunc.pj_mlfn(lp.phi, MyMath.Sin(lp.phi, ref pj_Error), MyMath.Cos(lp.phi, ref pj_Error), en) - M0;
            dr = fS(S, C);
            r = r0 - dr;
            xy.x = pjConsts.k0 * (r * MyMath.Sin(lp.lam *= l, ref pj_Error));
            xy.y = pjConsts.k0 * (r0 - r * MyMath.Cos(lp.lam, ref pj_Error));
            return xy;
        }

        /// <summary>
        /// The radius offset, S + C S^3.
        /// </summary>
        private static double fS(double S, double C)
        {
            return S * (1.0 + S * S * C);
        }

        /// <summary>
        /// Derivative of fS, used as the Newton slope in Inv.
        /// </summary>
        private static double fSp(double S, double C)
        {
            return 1.0 + 3.0 * S * S * C;
        }
    }
}
