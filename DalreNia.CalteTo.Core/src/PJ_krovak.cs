/*
 * Krovak oblique conformal conic projection on the Bessel ellipsoid. Proj reads optional
 * parameters and fills in a default center latitude, center longitude and scale. Fwd and Inv each
 * rebuild the same derived constants from phi0 and k0 before projecting. Fwd maps ellipsoidal
 * latitude to a conformal sphere, rotates it to oblique coordinates and then onto a cone. Inv runs
 * those steps backward and ends in an iterative latitude solve, and the "tczech" parameter flips
 * the sign of both axes in both directions.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    internal class Pj_Krovak : ProjType
    {
        /// <summary>
        /// Set by Proj from the rlat_ts parameter; it holds Double.MinValue until then.
        /// </summary>
        internal double C_x;

        internal Pj_Krovak(string id, string desc)
        {
            this.C_x = Double.MinValue;

            this.id = id;
            this.desc = desc;

            this.pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            //Default is PJD_UNKNOWN. You should set PJconsts.datum_type to assure the datum to
            //be checked, as well as ellipsoid, nadgrids, etc. during usage
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        /******************************************************************************
          * internal PJconsts Proj(PJconsts pjconsts)
          * These codes are converted from projects.h function PJ *(*pj_ellipsoid(PJ *));
          * Do some chore work of datum and ellipsoid. PJconsts has been initialized
          * by pjconsts, so just use this one directly
         *****************************************************************************/
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();

            double temp = ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f;

            this.C_x = temp;
            pjConsts.a = 6377397.155;
            // es and e are fixed to the Bessel values whatever the parameters say, and e is the
            // square root of es.
            pjConsts.e = MyMath.Sqrt(pjConsts.es = 0.006674372230614, ref pj_Error);
            // Each default is written only when the lookup's i field for that key is 0; otherwise
            // phi0, lam0 or k0 is left as it came in.
            if (0 == ComFunc.GetParam(pjConsts.paras, "tlat_0", ref pj_Error).i) pjConsts.phi0 = 0.863937979737193;
            if (0 == ComFunc.GetParam(pjConsts.paras, "tlon_0", ref pj_Error).i) pjConsts.lam0 = 0.4334234309119251;
            if (0 == ComFunc.GetParam(pjConsts.paras, "tk", ref pj_Error).i) pjConsts.k0 = 0.9999;

            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /******************************************************************************
          * internal LP Inv(XY xy, PJconsts pjconsts)
          * These codes are converted from pj_krovak.c function LP PJ_INV(XY xy, PJ * P)
          * Describe: inverse process.
         *****************************************************************************/
        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            lp = new LP();
            double s45, s90, fi0, e2, e, alfa, uq, u0, g, k, k1, n0, ro0, ad, n, s0;
            // This is a unit semi-major axis, so n0, ro0 and the planar distances are computed for
            // a = 1 rather than the metre value set in Proj.
            double a = 1;

            s45 = 0.785398163397448;    /* 45° */
            s90 = 2 * s45;
            fi0 = pjConsts.phi0;

            /*  Ellipsoid Bessel 1841 a = 6377397.155 m     1/f = 299.1528128    e2=0.006674372230614; */
            e2 = 0.006674372230614;
            e = MyMath.Sqrt(e2, ref pj_Error);

            // These derived constants repeat Fwd's exactly and depend only on phi0 and k0, so a
            // change to one method's formulas must be mirrored in the other.
            alfa = MyMath.Sqrt(1 + (e2 * MyMath.Pow(MyMath.Cos(fi0, ref pj_Error), 4, ref pj_Error)) / (1 - e2), ref pj_Error);
            uq = 1.04216856380474;
            u0 = MyMath.Asin(MyMath.Sin(fi0, ref pj_Error) / alfa, ref pj_Error);
            g = MyMath.Pow((1 + e * MyMath.Sin(fi0, ref pj_Error)) / (1 - e * MyMath.Sin(fi0, ref pj_Error)), alfa * e / 2, ref pj_Error);
            k = MyMath.Tan(u0 / 2 + s45, ref pj_Error) / MyMath.Pow(MyMath.Tan(fi0 / 2 + s45, ref pj_Error), alfa, ref pj_Error) * g;
            k1 = pjConsts.k0;
            n0 = a * MyMath.Sqrt(1 - e2, ref pj_Error) / (1 - e2 * MyMath.Pow(MyMath.Sin(fi0, ref pj_Error), 2, ref pj_Error));
            s0 = 1.37008346281555;
            n = MyMath.Sin(s0, ref pj_Error);
            ro0 = k1 * n0 / MyMath.Tan(s0, ref pj_Error);
            ad = s90 - uq;

            double u, deltav, s, d, eps, ro, fi1, swap;

            // The swap undoes Fwd, which puts the cosine term in y and the sine term in x.
            swap = xy.x;
            xy.x = xy.y;
            xy.y = swap;
            // The negation comes after the swap here but after the projection in Fwd, so together
            // the two cancel.
            if (0 == ComFunc.GetParam(pjConsts.paras, "tczech", ref pj_Error).i)
            {
                xy.x *= -1;
                xy.y *= -1;
            }

            // ro and eps are the polar coordinates on the cone. d = eps / sin(s0) undoes eps = n *
            // d, and u solves Fwd's ro formula for its s, so after the next line Inv's s holds
            // what Fwd calls u.
            ro = MyMath.Sqrt(xy.x * xy.x + xy.y * xy.y, ref pj_Error);
            eps = MyMath.Atan2(xy.y, xy.x, ref pj_Error);
            d = eps / MyMath.Sin(s0, ref pj_Error);
            u = 2 * (MyMath.Atan(MyMath.Pow(ro0 / ro, 1 / n, ref pj_Error) * MyMath.Tan(s0 / 2 + s45, ref pj_Error), ref pj_Error) - s45);

            s = MyMath.Asin(MyMath.Cos(ad, ref pj_Error) * MyMath.Sin(u, ref pj_Error) - MyMath.Sin(ad, ref pj_Error) * MyMath.Cos(u, ref pj_Error) * MyMath.Cos(d, ref pj_Error), ref pj_Error);
            deltav = MyMath.Asin(MyMath.Cos(u, ref pj_Error) * MyMath.Sin(d, ref pj_Error) / MyMath.Cos(s, ref pj_Error), ref pj_Error);
            lp.lam = pjConsts.lam0 - deltav / alfa;

            // Latitude appears on both sides of the inverted conformal formula. It is therefore
            // found by fixed-point iteration, starting from the conformal value s, until two
            // successive results differ by less than 1e-15.
            fi1 = s;
            int ok = 0;
            do
            {
                lp.phi = 2 * (MyMath.Atan(MyMath.Pow(k, -1 / alfa, ref pj_Error) * MyMath.Pow(MyMath.Tan(s / 2 + s45, ref pj_Error), 1 / alfa, ref pj_Error) * MyMath.Pow((1 + e * MyMath.Sin(fi1, ref pj_Error)) / (1 - e * MyMath.Sin(fi1, ref pj_Error)), e / 2, ref pj_Error), ref pj_Error) - s45);
                if (MyMath.Abs(fi1 - lp.phi, ref pj_Error) < 1e-15) ok = 1;
                fi1 = lp.phi;
            } while (ok == 0);

            // The result is -deltav / alfa, since lam0 was added above and is subtracted here. For
            // example, lam0 0.4334 and deltav / alfa 0.1 give 0.3334, then -0.1.
            lp.lam = (lp.lam - pjConsts.lam0);

            return lp;
        }

        //  ERROR - area of validity don't checked!!

        /******************************************************************************
          * internal XY Fwd(LP lp, PJconsts pjconsts)
          * These codes are converted from pj_krovak.c function XY PJ_FWD(LP lp, PJ * P)
          * forward process.
         *****************************************************************************/
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double s45, s90, fi0, e2, e, alfa, uq, u0, g, k, k1, n0, ro0, ad, n, s0, a;
            double gfi, u, deltav, s, d, eps, ro;

            s45 = 0.785398163397448;    /* 45° */
            s90 = 2 * s45;
            fi0 = pjConsts.phi0;     /*Latitude of center of the projection */

            /*Ellipsoid Bessel 1841 a = 6377397.155 m	*/
            /*1/f = 299.1528128 */
            a = 1;
            e2 = 0.006674372230614;
            e = MyMath.Sqrt(e2, ref pj_Error);

            alfa = MyMath.Sqrt(1 + ((e2 * MyMath.Pow(MyMath.Cos(fi0, ref pj_Error), 4, ref pj_Error)) / (1 - e2)), ref pj_Error);
            uq = 1.04216856380474;
            u0 = MyMath.Asin(MyMath.Sin(fi0, ref pj_Error) / alfa, ref pj_Error);
            g = MyMath.Pow((1 + e * MyMath.Sin(fi0, ref pj_Error)) / (1 - e * MyMath.Sin(fi0, ref pj_Error)), alfa * e / 2, ref pj_Error);
            k = MyMath.Tan(u0 / 2 + s45, ref pj_Error) / MyMath.Pow(MyMath.Tan(fi0 / 2 + s45, ref pj_Error), alfa, ref pj_Error) * g;
            k1 = pjConsts.k0;
            n0 = a * MyMath.Sqrt(1 - e2, ref pj_Error) / (1 - e2 * MyMath.Pow(MyMath.Sin(fi0, ref pj_Error), 2, ref pj_Error));
            s0 = 1.37008346281555;
            n = MyMath.Sin(s0, ref pj_Error);
            ro0 = k1 * n0 / MyMath.Tan(s0, ref pj_Error);
            ad = s90 - uq;

            gfi = MyMath.Pow((1 + e * MyMath.Sin(lp.phi, ref pj_Error)) / (1 - e * MyMath.Sin(lp.phi, ref pj_Error)), alfa * e / 2, ref pj_Error);
            u = 2 * (MyMath.Atan(k * MyMath.Pow(MyMath.Tan(lp.phi / 2 + s45, ref pj_Error), alfa, ref pj_Error) / gfi, ref pj_Error) - s45);
            // Longitude enters without lam0 subtracted and with its sign reversed, which matches
            // Inv's result of -deltav / alfa.
            deltav = -lp.lam * alfa;
            // s is the latitude on the oblique sphere rotated by ad, and d is the matching
            // longitude. At s = ±90° the division by cos(s) leaves d undefined.
            s = MyMath.Asin(MyMath.Cos(ad, ref pj_Error) * MyMath.Sin(u, ref pj_Error) + MyMath.Sin(ad, ref pj_Error) * MyMath.Cos(u, ref pj_Error) * MyMath.Cos(deltav, ref pj_Error), ref pj_Error);
            d = MyMath.Asin(MyMath.Cos(u, ref pj_Error) * MyMath.Sin(deltav, ref pj_Error) / MyMath.Cos(s, ref pj_Error), ref pj_Error);
            eps = n * d;
            // ro equals ro0 when s equals s0 and shrinks as s grows past it, and the cone angle is
            // the oblique longitude scaled by n = sin(s0).
            ro = ro0 * MyMath.Pow(MyMath.Tan(s0 / 2 + s45, ref pj_Error), n, ref pj_Error) / MyMath.Pow(MyMath.Tan(s / 2 + s45, ref pj_Error), n, ref pj_Error);

            // Dividing by a = 1 leaves the values unchanged; y takes the cosine of eps and x the
            // sine.
            xy.y = ro * MyMath.Cos(eps, ref pj_Error) / a;
            xy.x = ro * MyMath.Sin(eps, ref pj_Error) / a;

            if (0 == ComFunc.GetParam(pjConsts.paras, "tczech", ref pj_Error).i)
            {
                xy.y *= -1;
                xy.x *= -1;
            }

            return xy;
        }
    }
}
