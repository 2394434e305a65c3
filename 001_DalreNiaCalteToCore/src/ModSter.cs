namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Shared steps of the modified stereographic projections: an oblique stereographic of the
    /// conformal sphere about a centre with conformal latitude chio, followed by a complex
    /// polynomial. Each projection supplies its centre, coefficients and degree.
    /// </summary>
    internal static class ModSter
    {
        private static readonly double EPSLN = 1e-10;

        /// <summary>
        /// Conformal latitude of phi on an ellipsoid of eccentricity e; with e = 0 it is phi.
        /// </summary>
        internal static double Conformal(double phi, double e, ref int pj_Error)
        {
            double esphi = e * MyMath.Sin(phi, ref pj_Error);
            return 2.0 * MyMath.Atan(MyMath.Tan((DataConst.HALFPI + phi) * 0.5, ref pj_Error) *
                MyMath.Pow((1.0 - esphi) / (1.0 + esphi), e * 0.5, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
        }

        /// <summary>
        /// Oblique stereographic of the conformal sphere, then the complex polynomial of degree n.
        /// </summary>
        internal static XY Forward(LP lp, PJconsts pjConsts, COMPLEX[] zcoeff, int n, double schio, double cchio, ref int pj_Error)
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
        internal static LP Inverse(XY xy, PJconsts pjConsts, COMPLEX[] zcoeff, int n, double schio, double cchio, ref int pj_Error)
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
                lp.lam = lp.phi = double.PositiveInfinity;
                pj_Error = -20;
            }
            return lp;
        }
    }
}
