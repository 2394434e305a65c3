/*
 * Maps between geographic coordinates and the double stereographic plane. Proj calls gauss_ini,
 * which fills gaussC, gaussK, gaussE and ratexp and returns phic0, phi0's image on the conformal
 * sphere, and the sphere radius R. Proj then derives sinc0, cosc0 and the diameter R2. Fwd sends
 * the point through gauss to the sphere and applies the oblique stereographic with k0. Inv removes
 * k0, inverts the stereographic, and returns to the ellipsoid through inv_gauss. These steps all
 * read those fields, so Proj must run before Fwd or Inv.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Oblique Stereographic Alternative (double stereographic): the ellipsoid is mapped
    /// conformally onto a sphere (Gauss), which is then projected with the oblique spherical
    /// stereographic centred on phi0's image. Reads e, es, phi0 and k0 from pjConsts.
    /// </summary>
    internal class Pj_Sterea : ProjType
    {
        /// <summary>
        /// phic0 is phi0's latitude on the conformal sphere, with sinc0 and cosc0 its sine and
        /// cosine; R2 is twice the sphere radius.
        /// </summary>
        internal double phic0;
        internal double cosc0;
        internal double sinc0;
        internal double R2;

        // Constants of the Gauss conformal sphere, set by gauss_ini.
        private double gaussC;
        private double gaussK;
        private double gaussE;
        private double ratexp;

        /// <summary>
        /// DEL_TOL and MAX_ITER control the latitude iteration in inv_gauss.
        /// </summary>
        private const double DEL_TOL = 1e-14;
        private const int MAX_ITER = 20;

        internal Pj_Sterea(string id, string desc)
        {
            phic0 = double.MinValue;
            cosc0 = double.MinValue;
            sinc0 = double.MinValue;
            R2 = double.MinValue;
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
            double R;

            gauss_ini(pjConsts.e, pjConsts.phi0, out phic0, out R, ref pj_Error);
            sinc0 = MyMath.Sin(phic0, ref pj_Error);
            cosc0 = MyMath.Cos(phic0, ref pj_Error);
            // R2, the sphere's diameter relative to a, is the stereographic radius factor before
            // k0 is applied.
            R2 = 2.0 * R;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double cosc, sinc, cosl, k;

            lp = gauss(lp, ref pj_Error);
            sinc = MyMath.Sin(lp.phi, ref pj_Error);
            cosc = MyMath.Cos(lp.phi, ref pj_Error);
            cosl = MyMath.Cos(lp.lam, ref pj_Error);
            // k is k0 * R2 divided by 1 plus the cosine of the angular distance from phic0 on the
            // sphere.
            k = pjConsts.k0 * R2 / (1.0 + sinc0 * sinc + cosc0 * cosc * cosl);
            xy.x = k * cosc * MyMath.Sin(lp.lam, ref pj_Error);
            xy.y = k * (cosc0 * sinc - sinc0 * cosc * cosl);
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double rho, c, sinc, cosc;

            // Dividing out k0 first lets the rest of Inv work at unit scale.
            xy.x /= pjConsts.k0;
            xy.y /= pjConsts.k0;
            if (0 != (rho = MyMath.Hypot(xy.x, xy.y)))
            {
                // c is the angular distance from the centre; for example, rho = R2 gives c = 2 *
                // atan(1) = pi/2.
                c = 2.0 * MyMath.Atan2(rho, R2, ref pj_Error);
                sinc = MyMath.Sin(c, ref pj_Error);
                cosc = MyMath.Cos(c, ref pj_Error);
                lp.phi = MyMath.Asin(cosc * sinc0 + xy.y * sinc * cosc0 / rho, ref pj_Error);
                lp.lam = MyMath.Atan2(xy.x * sinc, rho * cosc0 * cosc - xy.y * sinc0 * sinc, ref pj_Error);
            }
            else
            {
                // The origin is the centre of the projection.
                lp.phi = phic0;
                lp.lam = 0.0;
            }
            return inv_gauss(lp, ref pj_Error);
        }

        private double srat(double esinp, double exp, ref int pj_Error)
        {
            // With esinp = e * sin(phi) this is ((1 - e sin phi)/(1 + e sin phi))^exp; when e = 0
            // it is 1.
            return MyMath.Pow((1.0 - esinp) / (1.0 + esinp), exp, ref pj_Error);
        }

        /// <summary>
        /// Sets up the conformal sphere for latitude phi0: chi is phi0's latitude on it and rc its
        /// radius (relative to a).
        /// </summary>
        private void gauss_ini(double e, double phi0, out double chi, out double rc, ref int pj_Error)
        {
            double sphi, cphi, es;

            es = e * e;
            gaussE = e;
            sphi = MyMath.Sin(phi0, ref pj_Error);
            cphi = MyMath.Cos(phi0, ref pj_Error);
            cphi *= cphi;
            // For e = 0, rc and gaussC are both 1 and chi equals phi0, so the sphere coincides
            // with the input.
            rc = MyMath.Sqrt(1.0 - es, ref pj_Error) / (1.0 - es * sphi * sphi);
            gaussC = MyMath.Sqrt(1.0 + es * cphi * cphi / (1.0 - es), ref pj_Error);
            chi = MyMath.Asin(sphi / gaussC, ref pj_Error);
            ratexp = 0.5 * gaussC * e;
            // gaussK is chosen so that gauss applied to phi0 returns exactly chi, which fixes the
            // sphere's latitude origin.
            gaussK = MyMath.Tan(0.5 * chi + DataConst.FORTPI, ref pj_Error) / (
                MyMath.Pow(MyMath.Tan(0.5 * phi0 + DataConst.FORTPI, ref pj_Error), gaussC, ref pj_Error) *
                srat(gaussE * sphi, ratexp, ref pj_Error));
        }

        /// <summary>
        /// Ellipsoid to conformal sphere.
        /// </summary>
        private LP gauss(LP elp, ref int pj_Error)
        {
            LP slp = new LP();

            slp.phi = 2.0 * MyMath.Atan(gaussK *
                MyMath.Pow(MyMath.Tan(0.5 * elp.phi + DataConst.FORTPI, ref pj_Error), gaussC, ref pj_Error) *
                srat(gaussE * MyMath.Sin(elp.phi, ref pj_Error), ratexp, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
            // Longitude is stretched by gaussC, and inv_gauss undoes this by dividing.
            slp.lam = gaussC * elp.lam;
            return slp;
        }

        /// <summary>
        /// Conformal sphere back to the ellipsoid, by fixed-point iteration on the latitude; no
        /// convergence in MAX_ITER steps sets -17.
        /// </summary>
        private LP inv_gauss(LP slp, ref int pj_Error)
        {
            LP elp = new LP();
            double num;
            int i;

            elp.lam = slp.lam / gaussC;
            // num removes gaussK and the gaussC power, leaving tan(pi/4 + phi/2) times the
            // eccentricity factor, from which phi is solved.
            num = MyMath.Pow(MyMath.Tan(0.5 * slp.phi + DataConst.FORTPI, ref pj_Error) / gaussK, 1.0 / gaussC, ref pj_Error);
            for (i = MAX_ITER; i > 0; --i)
            {
                // slp.phi starts as the sphere latitude and then holds each step's previous
                // estimate; the exponent -e/2 cancels the factor that remains in num.
                elp.phi = 2.0 * MyMath.Atan(num * srat(gaussE * MyMath.Sin(slp.phi, ref pj_Error), -0.5 * gaussE, ref pj_Error), ref pj_Error)
                    - DataConst.HALFPI;
                if (MyMath.Abs(elp.phi - slp.phi, ref pj_Error) < DEL_TOL)
                    break;
                slp.phi = elp.phi;
            }
            // i reaches zero only when no step broke out of the loop; elp still holds the last
            // estimate.
            if (0 == i)
                pj_Error = -17;
            return elp;
        }
    }
}
