/*
 * Projects ellipsoidal coordinates onto a space oblique Mercator grid that follows a LANDSAT
 * ground track. Proj must run before Fwd or Inv. It checks lsat and path, fixes lam0, the period
 * ratio p22 and the inclination sine and cosine, and derives the terms w, q, t, u and xj. It then
 * calls seraz0 at eleven longitudes to sum the series coefficients b, a2, a4, c1 and c3 and scales
 * them. Fwd iterates for the transformed longitude lamdp and evaluates the series; Inv inverts the
 * series with a fixed-point loop and rebuilds latitude and longitude from lamdp and phidp.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Space Oblique Mercator for LANDSAT, ellipsoid. lsat (1 to 5) picks the satellite's orbit and
    /// path (1 to 251 for LANDSAT 1-3, 1 to 233 for 4-5) the ground track; Proj sets lam0 from
    /// them. The Fourier coefficients of the mapping are found by Simpson integration in Proj.
    /// </summary>
    internal class Pj_Lsat : ProjType
    {
        private static readonly double TOL = 1e-7;

        /// <summary>
        /// Coefficient of sin(2 lamdp) in x, summed by seraz0 and divided by 30.
        /// </summary>
        internal double a2;
        /// <summary>
        /// Coefficient of sin(4 lamdp) in x, divided by 60.
        /// </summary>
        internal double a4;
        /// <summary>
        /// Linear coefficient of lamdp in x; Inv divides x by it for its first guess.
        /// </summary>
        internal double b;
        /// <summary>
        /// Coefficient of sin(lamdp) in y.
        /// </summary>
        internal double c1;
        /// <summary>
        /// Coefficient of sin(3 lamdp) in y.
        /// </summary>
        internal double c3;
        /// <summary>
        /// q, t, u and w are built from es and the inclination and feed the factor s in seraz0, Fwd
        /// and Inv.
        /// </summary>
        internal double q;
        internal double t;
        internal double u;
        internal double w;
        internal double p22;
        /// <summary>
        /// Sine and cosine of the inclination; Proj raises a cosine below 1e-9 in magnitude to
        /// 1e-9.
        /// </summary>
        internal double sa;
        internal double ca;
        /// <summary>
        /// (1 - es)^3.
        /// </summary>
        internal double xj;
        /// <summary>
        /// rlm and rlm2 = rlm + 2 pi bound the open window that Fwd accepts for lamdp.
        /// </summary>
        internal double rlm;
        internal double rlm2;

        internal Pj_Lsat(string id, string desc)
        {
            // Every field starts at double.MinValue, and Proj assigns all fifteen before Fwd or
            // Inv use them.
            a2 = double.MinValue;
            a4 = double.MinValue;
            b = double.MinValue;
            c1 = double.MinValue;
            c3 = double.MinValue;
            q = double.MinValue;
            t = double.MinValue;
            u = double.MinValue;
            w = double.MinValue;
            p22 = double.MinValue;
            sa = double.MinValue;
            ca = double.MinValue;
            xj = double.MinValue;
            rlm = double.MinValue;
            rlm2 = double.MinValue;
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
            int land, path;
            double lam, alf, esc, ess;

            land = ComFunc.GetParam(pjConsts.paras, "ilsat", ref pj_Error).i;
            if (land <= 0 || land > 5)
            {
                pj_Error = -28;
                return null;
            }
            path = ComFunc.GetParam(pjConsts.paras, "ipath", ref pj_Error).i;
            if (path <= 0 || path > (land <= 3 ? 251 : 233))
            {
                pj_Error = -29;
                return null;
            }
            // Longitude of the ascending node, orbital period in minutes and inclination.
            if (land <= 3)
            {
                // Each path number steps lam0 back by 2 pi / 251, about 0.02503 rad; path 1 gives
                // 128.87 degrees in radians minus that step.
                pjConsts.lam0 = DataConst.DEG_TO_RAD * 128.87 - DataConst.TWOPI / 251.0 * path;
                p22 = 103.2669323;
                alf = DataConst.DEG_TO_RAD * 99.092;
            }
            else
            {
                pjConsts.lam0 = DataConst.DEG_TO_RAD * 129.3 - DataConst.TWOPI / 233.0 * path;
                p22 = 98.8841202;
                alf = DataConst.DEG_TO_RAD * 98.2;
            }
            // p22 becomes the ratio of the orbital period to the length of a day.
            p22 /= 1440.0;
            sa = MyMath.Sin(alf, ref pj_Error);
            ca = MyMath.Cos(alf, ref pj_Error);
            if (MyMath.Abs(ca, ref pj_Error) < 1e-9)
                ca = 1e-9;
            // es is split by the squared cosine and squared sine of the inclination.
            esc = pjConsts.es * ca * ca;
            ess = pjConsts.es * sa * sa;
            w = (1.0 - esc) * pjConsts.rone_es;
            // w = ((1 - esc) / (1 - es))^2 - 1.
            w = w * w - 1.0;
            q = ess * pjConsts.rone_es;
            t = ess * (2.0 - pjConsts.es) * pjConsts.rone_es * pjConsts.rone_es;
            u = esc * pjConsts.rone_es;
            xj = pjConsts.one_es * pjConsts.one_es * pjConsts.one_es;
            rlm = DataConst.PI * (1.0 / 248.0 + 0.5161290322580645);
            rlm2 = rlm + DataConst.TWOPI;
            // The sums must start at zero because seraz0 only adds to them.
            a2 = a4 = b = c1 = c3 = 0.0;
            // Simpson's rule over 0..90 degrees in 9 degree steps (weights 1, 4, 2, ..., 4, 1).
            seraz0(0.0, 1.0, ref pj_Error);
            // The 0.0001 margin keeps 81 in the loop despite rounding, so weight 4 goes to 9, 27,
            // 45, 63 and 81 degrees.
            for (lam = 9.0; lam <= 81.0001; lam += 18.0)
                seraz0(lam, 4.0, ref pj_Error);
            // Weight 2 goes to 18, 36, 54 and 72 degrees.
            for (lam = 18; lam <= 72.0001; lam += 18.0)
                seraz0(lam, 2.0, ref pj_Error);
            seraz0(90.0, 1.0, ref pj_Error);
            // Each weighted sum is scaled once by its own fixed divisor.
            a2 /= 30.0;
            a4 /= 60.0;
            b /= 30.0;
            c1 /= 15.0;
            c3 /= 45.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            int nn;
            double lamt, sdsq, s, lamdp, phidp, sppsq, dd, sd, sl, fac, scl, sav, spp;

            // Fixed-point iteration for lamdp, the transformed longitude along the ground track.
            lamdp = xy.x / b;
            // At most 50 passes; the last lamdp is used whether or not it settled.
            nn = 50;
            do
            {
                sav = lamdp;
                sd = MyMath.Sin(lamdp, ref pj_Error);
                sdsq = sd * sd;
                // The same s factor that Fwd and seraz0 compute, evaluated at the current lamdp.
                s = p22 * sa * MyMath.Cos(lamdp, ref pj_Error) * MyMath.Sqrt((1.0 + t * sdsq)
                    / ((1.0 + w * sdsq) * (1.0 + q * sdsq)), ref pj_Error);
                // Fwd's y gives tanph * s / d = (s / xj) * (y - c1 sin lamdp - c3 sin 3 lamdp).
                // Putting that into Fwd's x and solving for the b * lamdp term gives this update.
                lamdp = xy.x + xy.y * s / xj - a2 * MyMath.Sin(2.0 * lamdp, ref pj_Error) - a4 * MyMath.Sin(lamdp * 4.0, ref pj_Error)
                    - s / xj * (c1 * MyMath.Sin(lamdp, ref pj_Error) + c3 * MyMath.Sin(lamdp * 3.0, ref pj_Error));
                lamdp /= b;
            } while (MyMath.Abs(lamdp - sav, ref pj_Error) >= TOL && --nn > 0);
            sl = MyMath.Sin(lamdp, ref pj_Error);
            // Because d / xj = sqrt(1 + s^2 / xj^2), the exponent is Fwd's tanph, so fac =
            // tan(pi/4 + phidp / 2).
            fac = MyMath.Exp(MyMath.Sqrt(1.0 + s * s / xj / xj, ref pj_Error) * (xy.y - c1 * sl - c3 * MyMath.Sin(lamdp * 3.0, ref pj_Error)), ref pj_Error);
            phidp = 2.0 * (MyMath.Atan(fac, ref pj_Error) - DataConst.FORTPI);
            dd = sl * sl;
            // Moves lamdp off a zero of cos, since tan(lamdp) and a division by cos(lamdp) follow.
            if (MyMath.Abs(MyMath.Cos(lamdp, ref pj_Error), ref pj_Error) < TOL)
                lamdp -= TOL;
            spp = MyMath.Sin(phidp, ref pj_Error);
            sppsq = spp * spp;
            lamt = MyMath.Atan(((1.0 - sppsq * pjConsts.rone_es) * MyMath.Tan(lamdp, ref pj_Error) * ca - spp * sa * MyMath.Sqrt((1.0 + q * dd) *
                (1.0 - sppsq) - sppsq * u, ref pj_Error) / MyMath.Cos(lamdp, ref pj_Error)) / (1.0 - sppsq * (1.0 + u)), ref pj_Error);
            // atan returns only (-pi/2, pi/2). When cos(lamdp) < 0, lamt moves by pi against its
            // own sign into the other half-turn.
            sl = lamt >= 0.0 ? 1.0 : -1.0;
            scl = MyMath.Cos(lamdp, ref pj_Error) >= 0.0 ? 1.0 : -1;
            lamt -= DataConst.HALFPI * (1.0 - scl) * sl;
            // Subtracting p22 * lamdp reverses Fwd's lamt = lam + p22 * lampp, which accounts for
            // the Earth's turn during the pass.
            lp.lam = lamt - p22 * lamdp;
            // With sa near zero the atan branch would divide by almost nothing, so latitude comes
            // from phidp's sine instead.
            if (MyMath.Abs(sa, ref pj_Error) < TOL)
                lp.phi = ComFunc.aasin(spp / MyMath.Sqrt(pjConsts.one_es * pjConsts.one_es + pjConsts.es * sppsq, ref pj_Error), ref pj_Error);
            else
                lp.phi = MyMath.Atan((MyMath.Tan(lamdp, ref pj_Error) * MyMath.Cos(lamt, ref pj_Error) - ca * MyMath.Sin(lamt, ref pj_Error)) /
                    (pjConsts.one_es * sa), ref pj_Error);
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            int l, nn;
            double lamt = 0.0, xlam, sdsq, c, d, s, lamdp = 0.0, phidp, lampp, tanph,
                lamtp, cl, sd, sp, fac, sav, tanphi;

            // Latitude is clamped to the poles before tan(phi) is taken.
            if (lp.phi > DataConst.HALFPI)
                lp.phi = DataConst.HALFPI;
            else if (lp.phi < -DataConst.HALFPI)
                lp.phi = -DataConst.HALFPI;
            // lampp is the starting guess for the satellite's position on its orbit: the first
            // or second half of the revolution by hemisphere. Up to three passes move it when the
            // result falls outside the valid range (rlm, rlm2).
            lampp = lp.phi >= 0.0 ? DataConst.HALFPI : DataConst.PI_HALFPI;
            tanphi = MyMath.Tan(lp.phi, ref pj_Error);
            for (nn = 0; ; )
            {
                sav = lampp;
                lamtp = lp.lam + p22 * lampp;
                cl = MyMath.Cos(lamtp, ref pj_Error);
                if (MyMath.Abs(cl, ref pj_Error) < TOL)
                    lamtp -= TOL;
                // fac picks the branch of the atan below. For lampp = HALFPI it is 0 when cl >= 0
                // and pi when cl < 0.
                fac = lampp - MyMath.Sin(lampp, ref pj_Error) * (cl < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI);
                // Up to 50 passes, ending once |sav| and |lamdp| agree within TOL; l reaches 0
                // only without convergence.
                for (l = 50; l > 0; --l)
                {
                    lamt = lp.lam + p22 * sav;
                    if (MyMath.Abs(c = MyMath.Cos(lamt, ref pj_Error), ref pj_Error) < TOL)
                        lamt -= TOL;
                    xlam = (pjConsts.one_es * tanphi * sa + MyMath.Sin(lamt, ref pj_Error) * ca) / c;
                    lamdp = MyMath.Atan(xlam, ref pj_Error) + fac;
                    if (MyMath.Abs(MyMath.Abs(sav, ref pj_Error) - MyMath.Abs(lamdp, ref pj_Error), ref pj_Error) < TOL)
                        break;
                    sav = lamdp;
                }
                // The outer loop ends on inner failure, on the third pass, or once lamdp lies
                // strictly between rlm and rlm2.
                if (0 == l || ++nn >= 3 || (lamdp > rlm && lamdp < rlm2))
                    break;
                // Below the window the guess restarts at TWOPI_HALFPI; above it the guess restarts
                // at HALFPI.
                if (lamdp <= rlm)
                    lampp = DataConst.TWOPI_HALFPI;
                else if (lamdp >= rlm2)
                    lampp = DataConst.HALFPI;
            }
            // l > 0 only when the last inner loop converged.
            if (l > 0)
            {
                sp = MyMath.Sin(lp.phi, ref pj_Error);
                phidp = ComFunc.aasin((pjConsts.one_es * ca * sp - sa * MyMath.Cos(lp.phi, ref pj_Error) *
                    MyMath.Sin(lamt, ref pj_Error)) / MyMath.Sqrt(1.0 - pjConsts.es * sp * sp, ref pj_Error), ref pj_Error);
                // Mercator-style ordinate ln tan(pi/4 + phidp / 2); Inv inverts it with exp and
                // atan.
                tanph = MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * phidp, ref pj_Error), ref pj_Error);
                sd = MyMath.Sin(lamdp, ref pj_Error);
                sdsq = sd * sd;
                s = p22 * sa * MyMath.Cos(lamdp, ref pj_Error) * MyMath.Sqrt((1.0 + t * sdsq)
                    / ((1.0 + w * sdsq) * (1.0 + q * sdsq)), ref pj_Error);
                d = MyMath.Sqrt(xj * xj + s * s, ref pj_Error);
                // x is the Fourier series in lamdp less the ordinate term scaled by s / d; y pairs
                // it with xj / d.
                xy.x = b * lamdp + a2 * MyMath.Sin(2.0 * lamdp, ref pj_Error) + a4 *
                    MyMath.Sin(lamdp * 4.0, ref pj_Error) - tanph * s / d;
                xy.y = c1 * sd + c3 * MyMath.Sin(lamdp * 3.0, ref pj_Error) + tanph * xj / d;
            }
            else
            {
                // No convergence: the point cannot be placed on the track.
                xy.x = xy.y = double.PositiveInfinity;
                pj_Error = -20;
            }
            return xy;
        }

        /// <summary>
        /// Adds one Simpson term, at lam degrees with weight mult, to the integrals for the
        /// Fourier coefficients b, a2, a4, c1 and c3.
        /// </summary>
        private void seraz0(double lam, double mult, ref int pj_Error)
        {
            double sdsq, h, s, fc, sd, sq, d__1;

            // Callers pass degrees; the series works in radians.
            lam *= DataConst.DEG_TO_RAD;
            sd = MyMath.Sin(lam, ref pj_Error);
            sdsq = sd * sd;
            s = p22 * sa * MyMath.Cos(lam, ref pj_Error) * MyMath.Sqrt((1.0 + t * sdsq) / ((
                1.0 + w * sdsq) * (1.0 + q * sdsq)), ref pj_Error);
            // Holds 1 + q sdsq so its square can be taken without evaluating it twice.
            d__1 = 1.0 + q * sdsq;
            h = MyMath.Sqrt((1.0 + q * sdsq) / (1.0 + w * sdsq), ref pj_Error) * ((1.0 +
                w * sdsq) / (d__1 * d__1) - p22 * ca);
            sq = MyMath.Sqrt(xj * xj + s * s, ref pj_Error);
            // This one term feeds b, a2 and a4 at cos 0, cos 2 lam and cos 4 lam.
            b += fc = mult * (h * xj - s * s) / sq;
            a2 += fc * MyMath.Cos(lam + lam, ref pj_Error);
            a4 += fc * MyMath.Cos(lam * 4.0, ref pj_Error);
            // fc is reused for the y terms, which take cos lam and cos 3 lam.
            fc = mult * s * (h + xj) / sq;
            c1 += fc * MyMath.Cos(lam, ref pj_Error);
            c3 += fc * MyMath.Cos(lam * 3.0, ref pj_Error);
        }
    }
}
