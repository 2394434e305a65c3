/*
 * Projects between geographic coordinates and the stereographic plane, on the ellipsoid or on the
 * sphere. Proj reads lat_ts into phits and hands off to setup, which classifies phi0 into one of
 * four aspects kept in mode. setup then fills akm1, and for the oblique and equatorial aspects
 * also sinX1 and cosX1. Fwd and Inv pick the ellipsoidal or the spherical routine by whether es is
 * nonzero, and each routine switches on mode. The ellipsoidal inverse finds the geodetic latitude
 * by iteration and sets -20 when it does not converge; the spherical forward also sets -20 for
 * points that have no image.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Stereographic, ellipsoid and sphere, in polar, equatorial or oblique aspect chosen from
    /// phi0. In the polar aspect lat_ts (default the pole) is the latitude of true scale. Proj
    /// must run before Fwd or Inv; on the ellipsoid it reads e from pjConsts.
    /// </summary>
    internal class Pj_Stere : ProjType
    {
        /// <summary>
        /// The four aspect codes kept in mode; each routine handles one pole by mirroring it onto
        /// the other.
        /// </summary>
        internal const int N_POLE = 0;
        internal const int S_POLE = 1;
        internal const int EQUIT = 2;
        internal const int OBLIQ = 3;

        /// <summary>
        /// TOL bounds the spherical opposite-pole test; NITER caps the ellipsoidal inverse
        /// iteration and CONV ends it.
        /// </summary>
        private const double TOL = 1.0e-8;
        private const int NITER = 8;
        private const double CONV = 1.0e-10;

        /// <summary>
        /// Latitude of true scale for the polar aspects, in radians; setup takes its absolute
        /// value, so a southern lat_ts acts like its northern mirror.
        /// </summary>
        internal double phits;
        /// <summary>
        /// On the sphere sin and cos of phi0; on the ellipsoid of phi0's conformal latitude.
        /// </summary>
        internal double sinX1;
        internal double cosX1;
        /// <summary>
        /// Radius factor that multiplies every forward result and scales every inverse input; setup
        /// fills it for each aspect.
        /// </summary>
        internal double akm1;
        /// <summary>
        /// Holds N_POLE, S_POLE, EQUIT or OBLIQ, as chosen by setup from phi0.
        /// </summary>
        internal int mode;

        internal Pj_Stere(string id, string desc)
        {
            phits = double.MinValue;
            sinX1 = double.MinValue;
            cosX1 = double.MinValue;
            akm1 = double.MinValue;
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
            // The "t" lookup tests whether lat_ts was given, and only then is its radian value
            // read. Without it the pole becomes the true-scale latitude, and setup takes its k0
            // branch.
            phits = ComFunc.GetParam(pjConsts.paras, "tlat_ts", ref pj_Error).t ?
                ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f : DataConst.HALFPI;
            return setup(pjConsts, ref pj_Error);
        }

        /// <summary>
        /// Common setup: picks the aspect from phi0 and computes akm1, the scaled radius term, from
        /// k0 or phits.
        /// </summary>
        protected PJconsts setup(PJconsts pjConsts, ref int pj_Error)
        {
            double t;

            // Example: phi0 = -90° lies within EPS10 of pi/2 in absolute value, so it gives
            // S_POLE. phi0 = 0 falls under EPS10 and gives EQUIT, and a value such as 46° gives
            // OBLIQ. The test also leaves t = |phi0|.
            if (MyMath.Abs((t = MyMath.Abs(pjConsts.phi0, ref pj_Error)) - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10)
                mode = pjConsts.phi0 < 0.0 ? S_POLE : N_POLE;
            else
                mode = t > DataConst.EPS10 ? OBLIQ : EQUIT;
            phits = MyMath.Abs(phits, ref pj_Error);
            // A nonzero es selects the ellipsoidal constants; a sphere (es = 0) uses the closed
            // forms in the else branch.
            if (0 != pjConsts.es)
            {
                double X;

                switch (mode)
                {
                    case N_POLE:
                    case S_POLE:
                        // True scale at the pole: k0 sets the scale there. Otherwise true scale
                        // on the parallel phits.
                        if (MyMath.Abs(phits - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10)
                            akm1 = 2.0 * pjConsts.k0 /
                                MyMath.Sqrt(MyMath.Pow(1 + pjConsts.e, 1 + pjConsts.e, ref pj_Error) * MyMath.Pow(1 - pjConsts.e, 1 - pjConsts.e, ref pj_Error), ref pj_Error);
                        else
                        {
                            // akm1 = cos(phits) / (pj_tsfn * sqrt(1 - e²sin²phits)), which makes
                            // the plane scale 1 on phits; k0 does not enter this branch.
                            akm1 = MyMath.Cos(phits, ref pj_Error) /
                                ComFunc.pj_tsfn(phits, t = MyMath.Sin(phits, ref pj_Error), pjConsts.e, ref pj_Error);
                            t *= pjConsts.e;
                            akm1 /= MyMath.Sqrt(1.0 - t * t, ref pj_Error);
                        }
                        break;
                    case EQUIT:
                    case OBLIQ:
                        // On the equator this gives akm1 = 2 * k0, sinX1 = 0 and cosX1 = 1.
                        t = MyMath.Sin(pjConsts.phi0, ref pj_Error);
                        // X is phi0's conformal latitude, 2 * atan(ssfn_) - pi/2; its sine and
                        // cosine become sinX1 and cosX1 for e_forward's oblique formula.
                        X = 2.0 * MyMath.Atan(ssfn_(pjConsts.phi0, t, pjConsts.e, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
                        t *= pjConsts.e;
                        // akm1 is 2 * k0 times cos(phi0)/sqrt(1 - e²sin²phi0).
                        akm1 = 2.0 * pjConsts.k0 * MyMath.Cos(pjConsts.phi0, ref pj_Error) / MyMath.Sqrt(1.0 - t * t, ref pj_Error);
                        sinX1 = MyMath.Sin(X, ref pj_Error);
                        cosX1 = MyMath.Cos(X, ref pj_Error);
                        break;
                }
            }
            else
            {
                switch (mode)
                {
                    // On the sphere only OBLIQ sets sinX1 and cosX1; the equatorial formulas use
                    // no sine or cosine of phi0.
                    case OBLIQ:
                        sinX1 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
                        cosX1 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
                        akm1 = 2.0 * pjConsts.k0;
                        break;
                    case EQUIT:
                        akm1 = 2.0 * pjConsts.k0;
                        break;
                    case S_POLE:
                    case N_POLE:
                        // Example: phits = 60° gives cos 60° / tan 15° ≈ 0.5 / 0.268 ≈ 1.866. As
                        // phits nears 90° the ratio tends to 2, which is the 2 * k0 used at the
                        // pole when k0 = 1.
                        akm1 = MyMath.Abs(phits - DataConst.HALFPI, ref pj_Error) >= DataConst.EPS10 ?
                            MyMath.Cos(phits, ref pj_Error) / MyMath.Tan(DataConst.FORTPI - 0.5 * phits, ref pj_Error) :
                            2.0 * pjConsts.k0;
                        break;
                }
            }
            return pjConsts;
        }

        /// <summary>
        /// tan(pi/4 + phi/2) times the eccentricity term; 2 * atan of it, less pi/2, is the
        /// conformal latitude.
        /// </summary>
        private static double ssfn_(double phit, double sinphi, double eccen, ref int pj_Error)
        {
            // Example with e = 0: the power factor is 1, the result is tan(pi/4 + phi/2), and 2 *
            // atan of it minus pi/2 gives phi back unchanged.
            sinphi *= eccen;
            return MyMath.Tan(0.5 * (DataConst.HALFPI + phit), ref pj_Error) *
                MyMath.Pow((1.0 - sinphi) / (1.0 + sinphi), 0.5 * eccen, ref pj_Error);
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            // This branches on es just as setup did, so the routine used here matches the
            // constants that setup filled.
            if (0 != pjConsts.es)
                return e_forward(lp, pjConsts, ref pj_Error);
            return s_forward(lp, pjConsts, ref pj_Error);
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            if (0 != pjConsts.es)
                return e_inverse(xy, pjConsts, ref pj_Error);
            return s_inverse(xy, pjConsts, ref pj_Error);
        }

        private XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double coslam, sinlam, sinX = 0.0, cosX = 0.0, X, A, sinphi;

            coslam = MyMath.Cos(lp.lam, ref pj_Error);
            sinlam = MyMath.Sin(lp.lam, ref pj_Error);
            sinphi = MyMath.Sin(lp.phi, ref pj_Error);
            // Only the oblique and equatorial aspects need the conformal latitude; the polar
            // aspects use pj_tsfn directly.
            if (mode == OBLIQ || mode == EQUIT)
            {
                sinX = MyMath.Sin(X = 2.0 * MyMath.Atan(ssfn_(lp.phi, sinphi, pjConsts.e, ref pj_Error), ref pj_Error) - DataConst.HALFPI, ref pj_Error);
                cosX = MyMath.Cos(X, ref pj_Error);
            }
            switch (mode)
            {
                case OBLIQ:
                    // A is the radial factor common to x and y, and here akm1 is divided by cosX1.
                    A = akm1 / (cosX1 * (1.0 + sinX1 * sinX + cosX1 * cosX * coslam));
                    xy.y = A * (cosX1 * sinX - sinX1 * cosX * coslam);
                    xy.x = A * cosX;
                    break;
                case EQUIT:
                    A = akm1 / (1.0 + cosX * coslam);
                    xy.y = A * sinX;
                    xy.x = A * cosX;
                    break;
                case S_POLE:
                    // The south pole case is the north one mirrored.
                    lp.phi = -lp.phi;
                    coslam = -coslam;
                    sinphi = -sinphi;
                    goto case N_POLE;
                case N_POLE:
                    // The polar radius is akm1 times pj_tsfn of the latitude; y then takes
                    // -cos(lam), and x gets sin(lam) after the switch.
                    xy.x = akm1 * ComFunc.pj_tsfn(lp.phi, sinphi, pjConsts.e, ref pj_Error);
                    xy.y = -xy.x * coslam;
                    break;
            }
            // sin(lam) is applied here once for every aspect, which is why each case above leaves
            // x without it.
            xy.x = xy.x * sinlam;
            return xy;
        }

        private XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double sinphi, cosphi, coslam, sinlam;

            sinphi = MyMath.Sin(lp.phi, ref pj_Error);
            cosphi = MyMath.Cos(lp.phi, ref pj_Error);
            coslam = MyMath.Cos(lp.lam, ref pj_Error);
            sinlam = MyMath.Sin(lp.lam, ref pj_Error);
            switch (mode)
            {
                case EQUIT:
                case OBLIQ:
                    // The value is 1 plus the cosine of the angular distance from the centre, and
                    // it reaches zero only at the centre's antipode.
                    xy.y = (mode == EQUIT) ? 1.0 + cosphi * coslam : 1.0 + sinX1 * sinphi + cosX1 * cosphi * coslam;
                    // The antipode of the centre has no image.
                    if (xy.y <= DataConst.EPS10)
                    {
                        pj_Error = -20;
                        return xy;
                    }
                    // xy.y briefly holds the radial factor akm1 / denominator before it is
                    // multiplied by the aspect's northing term.
                    xy.x = (xy.y = akm1 / xy.y) * cosphi * sinlam;
                    xy.y *= (mode == EQUIT) ? sinphi : cosX1 * sinphi - sinX1 * cosphi * coslam;
                    break;
                case N_POLE:
                    // The north aspect is mirrored onto the south formula, so in both aspects the
                    // excluded point becomes phi = pi/2 after this negation.
                    coslam = -coslam;
                    lp.phi = -lp.phi;
                    goto case S_POLE;
                case S_POLE:
                    // The opposite pole has no image.
                    if (MyMath.Abs(lp.phi - DataConst.HALFPI, ref pj_Error) < TOL)
                    {
                        pj_Error = -20;
                        return xy;
                    }
                    // The radius is akm1 * tan(pi/4 + phi/2); it is 0 at phi = -pi/2 and grows
                    // toward the opposite pole.
                    xy.x = sinlam * (xy.y = akm1 * MyMath.Tan(DataConst.FORTPI + 0.5 * lp.phi, ref pj_Error));
                    xy.y *= coslam;
                    break;
            }
            return xy;
        }

        private LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double cosphi, sinphi, tp = 0.0, phi_l = 0.0, rho, halfe = 0.0, halfpi = 0.0;
            int i;

            // rho is the plane distance from the projection origin.
            rho = MyMath.Hypot(xy.x, xy.y);
            switch (mode)
            {
                case OBLIQ:
                case EQUIT:
                    // tp first holds the angular distance from the centre on the conformal sphere.
                    // Once phi_l is found, tp is reused as tan(pi/4 + phi_l/2), the term the loop
                    // below inverts.
                    cosphi = MyMath.Cos(tp = 2.0 * MyMath.Atan2(rho * cosX1, akm1, ref pj_Error), ref pj_Error);
                    sinphi = MyMath.Sin(tp, ref pj_Error);
                    // At rho = 0 the y/rho term is dropped; cosphi is then 1, leaving phi_l as
                    // phi0's conformal latitude.
                    if (rho == 0.0)
                        phi_l = MyMath.Asin(cosphi * sinX1, ref pj_Error);
                    else
                        phi_l = MyMath.Asin(cosphi * sinX1 + (xy.y * sinphi * cosX1 / rho), ref pj_Error);
                    tp = MyMath.Tan(0.5 * (DataConst.HALFPI + phi_l), ref pj_Error);
                    // x and y are rewritten into the numerator and denominator of the longitude
                    // atan2, which is taken after convergence.
                    xy.x *= sinphi;
                    xy.y = rho * cosX1 * cosphi - xy.y * sinX1 * sinphi;
                    halfpi = DataConst.HALFPI;
                    halfe = 0.5 * pjConsts.e;
                    break;
                case N_POLE:
                    xy.y = -xy.y;
                    goto case S_POLE;
                case S_POLE:
                    // The polar cases negate tp, halfpi and halfe so that the shared loop formula
                    // gives the latitude in the north-pole frame. S_POLE negates the converged
                    // result.
                    phi_l = DataConst.HALFPI - 2.0 * MyMath.Atan(tp = -rho / akm1, ref pj_Error);
                    halfpi = -DataConst.HALFPI;
                    halfe = -0.5 * pjConsts.e;
                    break;
            }
            // Fixed-point iteration from the conformal latitude to the geodetic one.
            for (i = NITER; i-- > 0; phi_l = lp.phi)
            {
                sinphi = pjConsts.e * MyMath.Sin(phi_l, ref pj_Error);
                lp.phi = 2.0 * MyMath.Atan(tp * MyMath.Pow((1.0 + sinphi) / (1.0 - sinphi), halfe, ref pj_Error), ref pj_Error) - halfpi;
                if (MyMath.Abs(phi_l - lp.phi, ref pj_Error) < CONV)
                {
                    if (mode == S_POLE)
                        lp.phi = -lp.phi;
                    // At the origin the guard returns 0 instead of calling atan2(0, 0).
                    lp.lam = (xy.x == 0.0 && xy.y == 0.0) ? 0.0 : MyMath.Atan2(xy.x, xy.y, ref pj_Error);
                    return lp;
                }
            }
            pj_Error = -20;
            return lp;
        }

        private LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double c, rh, sinc, cosc;

            // c is the angular distance from the centre and rh the plane radius; for example, rh =
            // akm1 gives c = 2 * atan(1) = pi/2.
            sinc = MyMath.Sin(c = 2.0 * MyMath.Atan((rh = MyMath.Hypot(xy.x, xy.y)) / akm1, ref pj_Error), ref pj_Error);
            cosc = MyMath.Cos(c, ref pj_Error);
            // lam stays 0 whenever the guards below skip atan2, as they do at the centre.
            lp.lam = 0.0;
            switch (mode)
            {
                case EQUIT:
                    if (MyMath.Abs(rh, ref pj_Error) <= DataConst.EPS10)
                        lp.phi = 0.0;
                    else
                        lp.phi = MyMath.Asin(xy.y * sinc / rh, ref pj_Error);
                    if (cosc != 0.0 || xy.x != 0.0)
                        lp.lam = MyMath.Atan2(xy.x * sinc, cosc * rh, ref pj_Error);
                    break;
                case OBLIQ:
                    if (MyMath.Abs(rh, ref pj_Error) <= DataConst.EPS10)
                        lp.phi = pjConsts.phi0;
                    else
                        lp.phi = MyMath.Asin(cosc * sinX1 + xy.y * sinc * cosX1 / rh, ref pj_Error);
                    // c is reused as the longitude denominator; when it and x are both zero, atan2
                    // is skipped and lam stays 0.
                    if ((c = cosc - sinX1 * MyMath.Sin(lp.phi, ref pj_Error)) != 0.0 || xy.x != 0.0)
                        lp.lam = MyMath.Atan2(xy.x * sinc * cosX1, c * rh, ref pj_Error);
                    break;
                case N_POLE:
                    xy.y = -xy.y;
                    goto case S_POLE;
                case S_POLE:
                    if (MyMath.Abs(rh, ref pj_Error) <= DataConst.EPS10)
                        lp.phi = pjConsts.phi0;
                    else
                        lp.phi = MyMath.Asin(mode == S_POLE ? -cosc : cosc, ref pj_Error);
                    lp.lam = (xy.x == 0.0 && xy.y == 0.0) ? 0.0 : MyMath.Atan2(xy.x, xy.y, ref pj_Error);
                    break;
            }
            return lp;
        }
    }
}
