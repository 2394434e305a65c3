/*
 * Gnomonic projection on a sphere. Proj sorts phi0 into one of four aspects, stored in mode, and
 * caches sin and cos of phi0 for the oblique aspect; Fwd and Inv both switch on mode. Fwd first
 * finds cos z, where z is the angular distance from the centre, rejects z of 90 degrees or more,
 * then scales by 1/cos z. Inv recovers z as atan of the planar radius and solves for each aspect.
 * Proj must run first, because mode and the cached values are set only there.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Gnomonic, sphere only: great circles are straight lines. Points 90 degrees or more from
    /// the centre (lat_0, lon_0) cannot be shown and fail with -20.
    /// </summary>
    internal class Pj_Gnom : ProjType
    {
        /// <summary>
        /// Aspect codes for mode, picked by Proj from phi0.
        /// </summary>
        private const int N_POLE = 0;
        private const int S_POLE = 1;
        private const int EQUIT = 2;
        private const int OBLIQ = 3;

        /// <summary>
        /// These are set only for the oblique aspect and otherwise stay at double.MinValue; only
        /// the OBLIQ branches read them.
        /// </summary>
        internal double sinph0;
        internal double cosph0;
        internal int mode;

        internal Pj_Gnom(string id, string desc)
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
            // Within EPS10 of 90 degrees either way counts as polar, and the sign of phi0 picks
            // the pole, so phi0 = -pi/2 gives S_POLE.
            if (MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10)
                mode = pjConsts.phi0 < 0d ? S_POLE : N_POLE;
            else if (MyMath.Abs(pjConsts.phi0, ref pj_Error) < DataConst.EPS10)
                mode = EQUIT;
            else
            {
                mode = OBLIQ;
                sinph0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
                cosph0 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
            }
            pjConsts.es = 0d;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double coslam, cosphi, sinphi;

            sinphi = MyMath.Sin(lp.phi, ref pj_Error);
            cosphi = MyMath.Cos(lp.phi, ref pj_Error);
            coslam = MyMath.Cos(lp.lam, ref pj_Error);
            // xy.y first holds cos z, z being the distance from the centre.
            switch (mode)
            {
                case EQUIT:
                    xy.y = cosphi * coslam;
                    break;
                case OBLIQ:
                    xy.y = sinph0 * sinphi + cosph0 * cosphi * coslam;
                    break;
                // At the south pole cos z = -sin phi, so only southern points give a positive
                // value.
                case S_POLE:
                    xy.y = -sinphi;
                    break;
                case N_POLE:
                    xy.y = sinphi;
                    break;
            }
            // A cos z at or below EPS10 means z is 90 degrees or more. The point sets error -20
            // and returns with y zeroed. For example, with the equatorial aspect, phi = 0 and lam
            // = pi/2 give cos z = 0.
            if (xy.y <= DataConst.EPS10)
            {
                pj_Error = -20;
                xy.y = 0d;
                return xy;
            }
            // y becomes 1/cos z and x = cos phi sin lam / cos z; the next switch multiplies y by
            // the aspect's numerator. For example, equatorial with phi = 0 and lam = pi/4 gives
            // cos z ≈ 0.7071, y ≈ 1.4142 and x = 1.0, which is tan 45 degrees.
            xy.x = (xy.y = 1d / xy.y) * cosphi * MyMath.Sin(lp.lam, ref pj_Error);
            switch (mode)
            {
                case EQUIT:
                    xy.y *= sinphi;
                    break;
                case OBLIQ:
                    xy.y *= cosph0 * sinphi - sinph0 * cosphi * coslam;
                    break;
                case N_POLE:
                    // North polar: y = -cos phi cos lam / sin phi, so the meridian lam = 0 runs
                    // down the negative y axis.
                    xy.y *= cosphi * -coslam;
                    break;
                case S_POLE:
                    xy.y *= cosphi * coslam;
                    break;
            }
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double rh, cosz, sinz;

            // rh is the planar distance from the centre, which equals tan z.
            rh = MyMath.Hypot(xy.x, xy.y);
            // lp.phi first holds z = atan(rh).
            sinz = MyMath.Sin(lp.phi = MyMath.Atan(rh, ref pj_Error), ref pj_Error);
            // rh is not negative, so z lies in [0, pi/2) and the positive root gives cos z
            // correctly.
            cosz = MyMath.Sqrt(1d - sinz * sinz, ref pj_Error);
            // At the centre the direction is undefined, so the result is the centre latitude with
            // zero longitude.
            if (MyMath.Abs(rh, ref pj_Error) <= DataConst.EPS10)
            {
                lp.phi = pjConsts.phi0;
                lp.lam = 0d;
            }
            else
            {
                switch (mode)
                {
                    case OBLIQ:
                        // sin phi = cos z sin phi0 + y sin z cos phi0 / rh. Values of magnitude 1
                        // or more clamp to a pole rather than going outside the domain of Asin.
                        lp.phi = cosz * sinph0 + xy.y * sinz * cosph0 / rh;
                        if (MyMath.Abs(lp.phi, ref pj_Error) >= 1d)
                            lp.phi = lp.phi > 0d ? DataConst.HALFPI : -DataConst.HALFPI;
                        else
                            lp.phi = MyMath.Asin(lp.phi, ref pj_Error);
                        // xy is reused to hold the cosine and sine terms of the longitude, which
                        // Atan2 combines below.
                        xy.y = (cosz - sinph0 * MyMath.Sin(lp.phi, ref pj_Error)) * rh;
                        xy.x *= sinz * cosph0;
                        break;
                    case EQUIT:
                        lp.phi = xy.y * sinz / rh;
                        if (MyMath.Abs(lp.phi, ref pj_Error) >= 1d)
                            lp.phi = lp.phi > 0d ? DataConst.HALFPI : -DataConst.HALFPI;
                        else
                            lp.phi = MyMath.Asin(lp.phi, ref pj_Error);
                        xy.y = cosz * rh;
                        xy.x *= sinz;
                        break;
                    case S_POLE:
                        // lp.phi still holds z here, so phi = z - 90 degrees, and x and y reach
                        // Atan2 unchanged.
                        lp.phi -= DataConst.HALFPI;
                        break;
                    case N_POLE:
                        // phi = 90 degrees - z, and y is negated to match the sign that Fwd gives
                        // on this aspect.
                        lp.phi = DataConst.HALFPI - lp.phi;
                        xy.y = -xy.y;
                        break;
                }
                lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error);
            }
            return lp;
        }
    }
}
