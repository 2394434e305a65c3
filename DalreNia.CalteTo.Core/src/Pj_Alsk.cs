using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Modified stereographic of Alaska. Proj fixes the centre (lon_0 = -152, lat_0 = 64) and the
    /// figure: Clarke 1866 (a = 6378206.4, es = 0.00676866) when an ellipsoid is given, else a
    /// sphere of radius 6370997; the caller reads lam0, phi0, a and es back from the result. The
    /// plane is an oblique stereographic of the conformal sphere bent by a complex polynomial;
    /// Pj_Gs48, Pj_Gs50, Pj_Lee_os and Pj_Mil_os reuse it with their own centres and
    /// coefficients, as in PROJ.4's mod_ster.c.
    /// </summary>
    internal class Pj_Alsk : ProjType
    {
        private static readonly double EPSLN = 1e-10;

        /// <summary>
        /// Complex coefficients, lowest order first; n is the highest order, so the array holds
        /// n + 1 values.
        /// </summary>
        internal COMPLEX[] zcoeff;
        internal int n;
        internal double cchio;
        internal double schio;

        private static readonly COMPLEX[] ABe = new COMPLEX[] { /* Alaska ellipsoid */
            new COMPLEX(.9945303, 0d),
            new COMPLEX(.0052083, -.0027404),
            new COMPLEX(.0072721, .0048181),
            new COMPLEX(-.0151089, -.1932526),
            new COMPLEX(.0642675, -.1381226),
            new COMPLEX(.3582802, -.2884586) };
        private static readonly COMPLEX[] ABs = new COMPLEX[] { /* Alaska sphere */
            new COMPLEX(.9972523, 0d),
            new COMPLEX(.0052513, -.0041175),
            new COMPLEX(.0074606, .0048125),
            new COMPLEX(-.0153783, -.1968253),
            new COMPLEX(.0636871, -.1408027),
            new COMPLEX(.3660976, -.2937382) };

        internal Pj_Alsk(string id, string desc)
        {
            cchio = double.MinValue;
            schio = double.MinValue;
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
            n = 5;
            pjConsts.lam0 = DataConst.DEG_TO_RAD * -152d;
            pjConsts.phi0 = DataConst.DEG_TO_RAD * 64d;
            SetFigure(pjConsts, ABe, ABs, ref pj_Error);
            return Setup(pjConsts, ref pj_Error);
        }

        /// <summary>
        /// Clarke 1866 and the ellipsoid coefficients when an ellipsoid is given, else the sphere
        /// of radius 6370997 and the sphere coefficients.
        /// </summary>
        internal void SetFigure(PJconsts pjConsts, COMPLEX[] ellipsoid, COMPLEX[] sphere, ref int pj_Error)
        {
            if (0d != pjConsts.es)
            {
                zcoeff = ellipsoid;
                pjConsts.a = 6378206.4;
                pjConsts.e = MyMath.Sqrt(pjConsts.es = 0.00676866, ref pj_Error);
            }
            else
            {
                zcoeff = sphere;
                pjConsts.a = 6370997d;
            }
        }

        /// <summary>
        /// Conformal latitude of the centre; on a sphere it is phi0 itself.
        /// </summary>
        internal PJconsts Setup(PJconsts pjConsts, ref int pj_Error)
        {
            double chio = (0d != pjConsts.es) ? Conformal(pjConsts.phi0, pjConsts.e, ref pj_Error) : pjConsts.phi0;
            schio = MyMath.Sin(chio, ref pj_Error);
            cchio = MyMath.Cos(chio, ref pj_Error);
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Oblique stereographic of the conformal sphere, then the complex polynomial of degree n.
        /// </summary>
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double sinlon, coslon, chi, schi, cchi, s;
            COMPLEX p;
            sinlon = MyMath.Sin(lp.lam, ref pj_Error);
            coslon = MyMath.Cos(lp.lam, ref pj_Error);
            chi = Conformal(lp.phi, pjConsts.e, ref pj_Error);
            schi = MyMath.Sin(chi, ref pj_Error);
            cchi = MyMath.Cos(chi, ref pj_Error);
            s = 2.0 / (1.0 + schio * schi + cchio * cchi * coslon);
            p.r = s * cchi * sinlon;
            p.i = s * (cchio * schi - schio * cchi * coslon);
            p = COMPLEX.pj_zpoly1(p, zcoeff, n);
            xy.x = p.r;
            xy.y = p.i;
            return xy;
        }

        /// <summary>
        /// Newton iteration on the complex polynomial, then the inverse stereographic and the
        /// iteration from conformal back to geodetic latitude. Sets -20 when either fails to
        /// converge.
        /// </summary>
        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            int nn;
            COMPLEX p, fxy, fpxy, dp;
            double den, rh = 0.0, z, sinz = 0.0, cosz = 0.0, chi, phi = 0.0, dphi, esphi;
            p.r = xy.x;
            p.i = xy.y;
            for (nn = 20; nn > 0; --nn)
            {
                fxy = COMPLEX.pj_zpolyd1(p, zcoeff, n, out fpxy);
                fxy.r -= xy.x;
                fxy.i -= xy.y;
                den = fpxy.r * fpxy.r + fpxy.i * fpxy.i;
                dp.r = -(fxy.r * fpxy.r + fxy.i * fpxy.i) / den;
                dp.i = -(fxy.i * fpxy.r - fxy.r * fpxy.i) / den;
                p.r += dp.r;
                p.i += dp.i;
                if ((MyMath.Abs(dp.r, ref pj_Error) + MyMath.Abs(dp.i, ref pj_Error)) <= EPSLN)
                    break;
            }
            if (nn > 0)
            {
                rh = MyMath.Hypot(p.r, p.i);
                z = 2.0 * MyMath.Atan(0.5 * rh, ref pj_Error);
                sinz = MyMath.Sin(z, ref pj_Error);
                cosz = MyMath.Cos(z, ref pj_Error);
                // The centre itself: longitude 0 from the central meridian.
                if (MyMath.Abs(rh, ref pj_Error) <= EPSLN)
                {
                    lp.lam = 0.0;
                    lp.phi = pjConsts.phi0;
                    return lp;
                }
                chi = ComFunc.aasin(cosz * schio + p.i * sinz * cchio / rh, ref pj_Error);
                phi = chi;
                for (nn = 20; nn > 0; --nn)
                {
                    esphi = pjConsts.e * MyMath.Sin(phi, ref pj_Error);
                    dphi = 2.0 * MyMath.Atan(MyMath.Tan((DataConst.HALFPI + chi) * 0.5, ref pj_Error) *
                        MyMath.Pow((1.0 + esphi) / (1.0 - esphi), pjConsts.e * 0.5, ref pj_Error), ref pj_Error) - DataConst.HALFPI - phi;
                    phi += dphi;
                    if (MyMath.Abs(dphi, ref pj_Error) <= EPSLN)
                        break;
                }
            }
            if (nn > 0)
            {
                lp.phi = phi;
                lp.lam = MyMath.Atan2(p.r * sinz, rh * cchio * cosz - p.i * schio * sinz, ref pj_Error);
            }
            else
            {
                // Neither iteration settled.
                lp.lam = lp.phi = double.PositiveInfinity;
                pj_Error = -20;
            }
            return lp;
        }

        /// <summary>
        /// Conformal latitude of phi on an ellipsoid of eccentricity e; with e = 0 it is phi.
        /// </summary>
        private static double Conformal(double phi, double e, ref int pj_Error)
        {
            double esphi = e * MyMath.Sin(phi, ref pj_Error);
            return 2.0 * MyMath.Atan(MyMath.Tan((DataConst.HALFPI + phi) * 0.5, ref pj_Error) *
                MyMath.Pow((1.0 - esphi) / (1.0 + esphi), e * 0.5, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
        }
    }
}
