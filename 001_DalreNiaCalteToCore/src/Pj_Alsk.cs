using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Modified stereographic of Alaska. Proj fixes the centre (lon_0 = -152, lat_0 = 64) and the
    /// figure: Clarke 1866 (a = 6378206.4, es = 0.00676866) when an ellipsoid is given, else a
    /// sphere of radius 6370997; the caller reads lam0, phi0, a and es back from the result. The
    /// plane is a stereographic one bent by a complex polynomial; Pj_Gs48 and Pj_Gs50 reuse it
    /// with their own coefficients.
    /// </summary>
    internal class Pj_Alsk : ProjType
    {
        /// <summary>
        /// Complex coefficients as (real, imaginary) pairs, lowest order first; n is the highest
        /// order, so the array holds 2 * (n + 1) values.
        /// </summary>
        internal double[] zcoeff;
        internal int n;
        internal double cchio;
        internal double schio;

        private static readonly double[] ABe = { /* Alaska ellipsoid */
            .9945303, 0d,
            .0052083, -.0027404,
            .0072721, .0048181,
            -.0151089, -.1932526,
            .0642675, -.1381226,
            .3582802, -.2884586 };
        private static readonly double[] ABs = { /* Alaska sphere */
            .9972523, 0d,
            .0052513, -.0041175,
            .0074606, .0048125,
            -.0153783, -.1968253,
            .0636871, -.1408027,
            .3660976, -.2937382 };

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
            if (0d != pjConsts.es)
            {
                zcoeff = ABe;
                pjConsts.a = 6378206.4;
                pjConsts.e = MyMath.Sqrt(pjConsts.es = 0.00676866, ref pj_Error);
            }
            else
            {
                zcoeff = ABs;
                pjConsts.a = 6370997d;
            }
            return Setup(pjConsts, ref pj_Error);
        }

        /// <summary>
        /// Conformal latitude of the centre; on a sphere it is phi0 itself.
        /// </summary>
        internal PJconsts Setup(PJconsts pjConsts, ref int pj_Error)
        {
            double esphi, chio;
            if (0d != pjConsts.es)
            {
                esphi = pjConsts.e * MyMath.Sin(pjConsts.phi0, ref pj_Error);
                chio = 2d * MyMath.Atan(MyMath.Tan((DataConst.HALFPI + pjConsts.phi0) * .5, ref pj_Error) *
                    MyMath.Pow((1d - esphi) / (1d + esphi), pjConsts.e * .5, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
            }
            else
                chio = pjConsts.phi0;
            schio = MyMath.Sin(chio, ref pj_Error);
            cchio = MyMath.Cos(chio, ref pj_Error);
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double sinlon, coslon, esphi, chi, schi, cchi, s, pr, pi;

            sinlon = MyMath.Sin(lp.lam, ref pj_Error);
            coslon = MyMath.Cos(lp.lam, ref pj_Error);
            esphi = pjConsts.e * MyMath.Sin(lp.phi, ref pj_Error);
            // Conformal latitude; with e = 0 it equals phi.
            chi = 2d * MyMath.Atan(MyMath.Tan((DataConst.HALFPI + lp.phi) * .5, ref pj_Error) *
                MyMath.Pow((1d - esphi) / (1d + esphi), pjConsts.e * .5, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
            schi = MyMath.Sin(chi, ref pj_Error);
            cchi = MyMath.Cos(chi, ref pj_Error);
            s = 2d / (1d + schio * schi + cchio * cchi * coslon);
            pr = s * cchi * sinlon;
            pi = s * (cchio * schi - schio * cchi * coslon);
            zpoly1(ref pr, ref pi);
            xy.x = pr;
            xy.y = pi;
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            int nn;
            double pr, pi, fr, fi, dr, di, den, dpr, dpi;
            double rh = 0d, z, sinz = 0d, cosz = 0d, chi, phi = 0d, dphi, esphi;

            // Newton iteration on the complex polynomial, starting from the plane point.
            pr = xy.x;
            pi = xy.y;
            for (nn = 20; nn > 0; --nn)
            {
                fr = pr;
                fi = pi;
                zpolyd1(ref fr, ref fi, out dr, out di);
                fr -= xy.x;
                fi -= xy.y;
                den = dr * dr + di * di;
                dpr = -(fr * dr + fi * di) / den;
                dpi = -(fi * dr - fr * di) / den;
                pr += dpr;
                pi += dpi;
                if ((MyMath.Abs(dpr, ref pj_Error) + MyMath.Abs(dpi, ref pj_Error)) <= DataConst.EPS10)
                    break;
            }
            if (nn > 0)
            {
                rh = MyMath.Hypot(pr, pi);
                z = 2d * MyMath.Atan(.5 * rh, ref pj_Error);
                sinz = MyMath.Sin(z, ref pj_Error);
                cosz = MyMath.Cos(z, ref pj_Error);
                // The centre point; lam is relative to lam0.
                if (MyMath.Abs(rh, ref pj_Error) <= DataConst.EPS10)
                {
                    lp.lam = 0d;
                    lp.phi = pjConsts.phi0;
                    return lp;
                }
                chi = ComFunc.aasin(cosz * schio + pi * sinz * cchio / rh, ref pj_Error);
                phi = chi;
                for (nn = 20; nn > 0; --nn)
                {
                    esphi = pjConsts.e * MyMath.Sin(phi, ref pj_Error);
                    dphi = 2d * MyMath.Atan(MyMath.Tan((DataConst.HALFPI + chi) * .5, ref pj_Error) *
                        MyMath.Pow((1d + esphi) / (1d - esphi), pjConsts.e * .5, ref pj_Error), ref pj_Error) - DataConst.HALFPI - phi;
                    phi += dphi;
                    if (MyMath.Abs(dphi, ref pj_Error) <= DataConst.EPS10)
                        break;
                }
            }
            if (nn > 0)
            {
                lp.phi = phi;
                lp.lam = MyMath.Atan2(pr * sinz, rh * cchio * cosz - pi * schio * sinz, ref pj_Error);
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
        /// z * (C0 + z * (C1 + ... + z * Cn)) for complex z = (zr, zi), written back into z.
        /// </summary>
        private void zpoly1(ref double zr, ref double zi)
        {
            int k = n;
            double ar = zcoeff[2 * k], ai = zcoeff[2 * k + 1], t;
            while (k-- > 0)
            {
                ar = zcoeff[2 * k] + zr * (t = ar) - zi * ai;
                ai = zcoeff[2 * k + 1] + zr * ai + zi * t;
            }
            t = ar;
            ar = zr * t - zi * ai;
            ai = zr * ai + zi * t;
            zr = ar;
            zi = ai;
        }

        /// <summary>
        /// As zpoly1, and also gives the derivative of the polynomial at z in (br, bi).
        /// </summary>
        private void zpolyd1(ref double zr, ref double zi, out double br, out double bi)
        {
            int k = n;
            bool first = true;
            double ar = zcoeff[2 * k], ai = zcoeff[2 * k + 1], t;
            br = ar;
            bi = ai;
            while (k-- > 0)
            {
                if (first)
                    first = false;
                else
                {
                    br = ar + zr * (t = br) - zi * bi;
                    bi = ai + zr * bi + zi * t;
                }
                ar = zcoeff[2 * k] + zr * (t = ar) - zi * ai;
                ai = zcoeff[2 * k + 1] + zr * ai + zi * t;
            }
            br = ar + zr * (t = br) - zi * bi;
            bi = ai + zr * bi + zi * t;
            t = ar;
            ar = zr * t - zi * ai;
            ai = zr * ai + zi * t;
            zr = ar;
            zi = ai;
        }
    }
}
