/*
 * Projects a sphere orthographically and back. Proj picks one of four aspects from phi0 and caches
 * its sine and cosine for the oblique case. Fwd and Inv switch on the mode field, so Proj must run
 * before either. Fwd rejects points more than 90 degrees from the centre with -20, and Inv rejects
 * points outside the unit disc, beyond a small tolerance, with the same code.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Orthographic, azimuthal on a sphere: the globe as seen from infinitely far away, centred on
    /// (lam0, phi0). Only the near hemisphere is visible; points beyond it fail with -20.
    /// </summary>
    internal class Pj_Ortho : ProjType
    {
        /// <summary>
        /// Aspect picked by Proj from phi0.
        /// </summary>
        internal const int N_POLE = 0;
        internal const int S_POLE = 1;
        internal const int EQUIT = 2;
        internal const int OBLIQ = 3;

        /// <summary>
        /// Set only in the OBLIQ aspect; for the other aspects they keep double.MinValue.
        /// </summary>
        internal double sinph0;
        internal double cosph0;
        internal int mode;

        internal Pj_Ortho(string id, string desc)
        {
            sinph0 = double.MinValue;
            cosph0 = double.MinValue;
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
            // Within EPS10 of +/-90 degrees the aspect is polar, within EPS10 of 0 it is
            // equatorial, and anything else is oblique; phi0 = 0.7854 (45 degrees) gives OBLIQ.
            if (MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10)
                mode = pjConsts.phi0 < 0.0 ? S_POLE : N_POLE;
            else if (MyMath.Abs(pjConsts.phi0, ref pj_Error) > DataConst.EPS10)
            {
                mode = OBLIQ;
                sinph0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
                cosph0 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
            }
            else
                mode = EQUIT;
            // Clearing es makes the spherical formulas apply.
            pjConsts.es = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double rh, cosc, sinc;
            // The visible disc has radius 1; a point further out than EPS10 is off the globe.
            if ((sinc = (rh = MyMath.Hypot(xy.x, xy.y))) > 1.0)
            {
                // A tiny overshoot from rounding is clamped to the rim, with sinc = 1, instead of
                // failing.
                if ((sinc - 1.0) > DataConst.EPS10)
                {
                    pj_Error = -20;
                    return lp;
                }
                sinc = 1.0;
            }
            // On the unit sphere rho = sin c, so sinc and cosc are the sine and cosine of the
            // angular distance c from the centre.
            cosc = MyMath.Sqrt(1.0 - sinc * sinc, ref pj_Error);
            // At the centre the direction is undefined, so the result is the centre itself.
            if (MyMath.Abs(rh, ref pj_Error) <= DataConst.EPS10)
            {
                lp.phi = pjConsts.phi0;
                lp.lam = 0.0;
            }
            else
            {
                switch (mode)
                {
                    case N_POLE:
                        // In the north polar aspect Fwd stores y as -cos(phi)*cos(lam), so the
                        // sign is flipped back before atan2; the latitude is acos(rho), and rho =
                        // 0.5 gives about 1.047 (60 degrees).
                        xy.y = -xy.y;
                        lp.phi = MyMath.Acos(sinc, ref pj_Error);
                        break;
                    case S_POLE:
                        lp.phi = -MyMath.Acos(sinc, ref pj_Error);
                        break;
                    case EQUIT:
                    case OBLIQ:
                        // lp.phi holds the sine of the latitude until the clamp below.
                        if (mode == EQUIT)
                        {
                            // Equatorial case: sin(phi) = y*sin(c)/rho, and x and y are rewritten
                            // as the numerator and denominator of the longitude's atan2.
                            lp.phi = xy.y * sinc / rh;
                            xy.x *= sinc;
                            xy.y = cosc * rh;
                        }
                        else
                        {
                            // Oblique case: sin(phi) = cos c*sin phi0 + y*sin c*cos phi0/rho; x
                            // and y again become the atan2 terms.
                            lp.phi = cosc * sinph0 + xy.y * sinc * cosph0 / rh;
                            xy.y = (cosc - sinph0 * lp.phi) * rh;
                            xy.x *= sinc * cosph0;
                        }
                        // Rounding can push the sine just past +/-1, so it is clamped to a pole
                        // instead of going through Asin.
                        if (MyMath.Abs(lp.phi, ref pj_Error) >= 1.0)
                            lp.phi = lp.phi < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
                        else
                            lp.phi = MyMath.Asin(lp.phi, ref pj_Error);
                        break;
                }
                // In the equatorial and oblique cases a zero denominator gives +/-90 degrees of
                // longitude, or 0 when x is also 0.
                lp.lam = (xy.y == 0.0 && (mode == OBLIQ || mode == EQUIT))
                    ? (xy.x == 0.0 ? 0.0 : xy.x < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI)
                    : MyMath.Atan2(xy.x, xy.y, ref pj_Error);
            }
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double coslam, cosphi, sinphi;
            cosphi = MyMath.Cos(lp.phi, ref pj_Error);
            coslam = MyMath.Cos(lp.lam, ref pj_Error);
            // Each aspect first checks the cosine of the angular distance from the centre; a
            // negative value means the point is on the far side of the globe.
            switch (mode)
            {
                case EQUIT:
                    // Equatorial aspect: cos c = cos(phi)*cos(lam).
                    if (cosphi * coslam < -DataConst.EPS10)
                    {
                        pj_Error = -20;
                        return xy;
                    }
                    xy.y = MyMath.Sin(lp.phi, ref pj_Error);
                    break;
                case OBLIQ:
                    // Oblique aspect: cos c = sin phi0*sin phi + cos phi0*cos phi*cos lam.
                    if (sinph0 * (sinphi = MyMath.Sin(lp.phi, ref pj_Error)) + cosph0 * cosphi * coslam < -DataConst.EPS10)
                    {
                        pj_Error = -20;
                        return xy;
                    }
                    xy.y = cosph0 * sinphi - sinph0 * cosphi * coslam;
                    break;
                case N_POLE:
                case S_POLE:
                    // The north pole flips y as Inv expects. The visibility test compares phi with
                    // phi0; for phi0 = +90 degrees it rejects any latitude more than EPS10 south
                    // of the equator.
                    if (mode == N_POLE) coslam = -coslam;
                    if (MyMath.Abs(lp.phi - pjConsts.phi0, ref pj_Error) - DataConst.EPS10 > DataConst.HALFPI)
                    {
                        pj_Error = -20;
                        return xy;
                    }
                    xy.y = cosphi * coslam;
                    break;
            }
            // x = cos(phi)*sin(lam) in every aspect.
            xy.x = cosphi * MyMath.Sin(lp.lam, ref pj_Error);
            return xy;
        }
    }
}
