/*
 * Projects the sphere perspectively from a point above the projection centre. Proj checks the
 * height, picks the aspect mode from phi0 and derives p, rp, pn1, h and pfact, which Fwd and Inv
 * read, so Proj must run first. Fwd computes the cosine of the angular distance from the centre,
 * rejects points below rp and scales by pn1 / (p - cos z). Inv inverts that scale and turns the
 * aspect back. When tilt is nonzero, Fwd applies a final tilt step and Inv undoes it first.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Near-sided (general vertical) perspective on a sphere: the globe as seen from height h above
    /// the surface over (lam0, phi0). Points beyond the horizon fail with -20. Pj_Tpers sets tilt
    /// and its angles to turn the view, as in PROJ.4's nzper.c.
    /// </summary>
    internal class Pj_Nsper : ProjType
    {
        /// <summary>
        /// Aspect picked by Proj from phi0.
        /// </summary>
        internal const int N_POLE = 0;
        internal const int S_POLE = 1;
        internal const int EQUIT = 2;
        internal const int OBLIQ = 3;

        /// <summary>
        /// Read from "dh", in the same units as a.
        /// </summary>
        internal double height;
        /// <summary>
        /// Set only in OBLIQ mode and read only by the OBLIQ branches; in other modes they stay
        /// double.MinValue.
        /// </summary>
        internal double sinph0;
        internal double cosph0;
        internal double p;
        internal double rp;
        internal double pn1;
        internal double pfact;
        /// <summary>
        /// h = 1/pn1 is read only by Fwd's tilt step; pfact is read only by Inv's horizon test.
        /// </summary>
        internal double h;
        /// <summary>
        /// cg, sg, sw and cw are read only when tilt is nonzero, and nothing in this class assigns
        /// them.
        /// </summary>
        internal double cg;
        internal double sg;
        internal double sw;
        internal double cw;
        internal int mode;
        /// <summary>
        /// tilt defaults to 0, so both tilt branches are skipped unless it is set from outside.
        /// </summary>
        internal int tilt;

        internal Pj_Nsper(string id, string desc)
        {
            height = double.MinValue;
            sinph0 = double.MinValue;
            cosph0 = double.MinValue;
            p = double.MinValue;
            rp = double.MinValue;
            pn1 = double.MinValue;
            pfact = double.MinValue;
            h = double.MinValue;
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
            // The height h (in the units of a) must be given and positive: -30.
            if ((height = ComFunc.GetParam(pjConsts.paras, "dh", ref pj_Error).f) <= 0.0)
            {
                pj_Error = -30;
                return null;
            }
            // The polar test comes first, so phi0 within EPS10 of +/-90 degrees takes a polar mode
            // rather than OBLIQ.
            if (MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10)
                mode = pjConsts.phi0 < 0.0 ? S_POLE : N_POLE;
            else if (MyMath.Abs(pjConsts.phi0, ref pj_Error) < DataConst.EPS10)
                mode = EQUIT;
            else
            {
                mode = OBLIQ;
                sinph0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
                cosph0 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
            }
            // pn1 is the height in earth radii and p the distance of the viewpoint from the
            // centre; rp = 1/p is the cosine of the angular radius of the horizon.
            pn1 = height / pjConsts.a;
            p = 1.0 + pn1;
            rp = 1.0 / p;
            // Example with height = a: pn1 = 1, p = 2, rp = 0.5 (horizon 60 degrees from the
            // centre), h = 1 and pfact = 3.
            h = 1.0 / pn1;
            pfact = (p + 1.0) * h;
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
            double rh, cosz, sinz;
            if (0 != tilt)
            {
                double bm, bq, yt;

                // Undoes the tilt step at the end of Fwd, giving the untilted plane coordinates.
                yt = 1.0 / (pn1 - xy.y * sw);
                bm = pn1 * xy.x * yt;
                bq = pn1 * xy.y * cw * yt;
                xy.x = bm * cg + bq * sg;
                xy.y = bq * cg - bm * sg;
            }
            rh = MyMath.Hypot(xy.x, xy.y);
            // Outside the horizon circle the root goes negative: -20.
            if ((sinz = 1.0 - rh * rh * pfact) < 0.0)
            {
                pj_Error = -20;
                return lp;
            }
            // Solves the sine of the angular distance z from the radius rh. At rh = 0 the division
            // gives 0, and the centre branch below replaces the result anyway.
            sinz = (p - MyMath.Sqrt(sinz, ref pj_Error)) / (pn1 / rh + rh / pn1);
            cosz = MyMath.Sqrt(1.0 - sinz * sinz, ref pj_Error);
            // At the centre the direction is undefined, so the point is returned as (0, phi0).
            if (MyMath.Abs(rh, ref pj_Error) <= DataConst.EPS10)
            {
                lp.lam = 0.0;
                lp.phi = pjConsts.phi0;
            }
            else
            {
                // Each aspect rewrites xy into the two arguments of the Atan2 below. N_POLE flips
                // y because Fwd there gives y = -cos(phi) cos(lam).
                switch (mode)
                {
                    case OBLIQ:
                        lp.phi = MyMath.Asin(cosz * sinph0 + xy.y * sinz * cosph0 / rh, ref pj_Error);
                        xy.y = (cosz - sinph0 * MyMath.Sin(lp.phi, ref pj_Error)) * rh;
                        xy.x *= sinz * cosph0;
                        break;
                    case EQUIT:
                        lp.phi = MyMath.Asin(xy.y * sinz / rh, ref pj_Error);
                        xy.y = cosz * rh;
                        xy.x *= sinz;
                        break;
                    case N_POLE:
                        lp.phi = MyMath.Asin(cosz, ref pj_Error);
                        xy.y = -xy.y;
                        break;
                    case S_POLE:
                        lp.phi = -MyMath.Asin(cosz, ref pj_Error);
                        break;
                }
                lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error);
            }
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double coslam, cosphi, sinphi;
            sinphi = MyMath.Sin(lp.phi, ref pj_Error);
            cosphi = MyMath.Cos(lp.phi, ref pj_Error);
            coslam = MyMath.Cos(lp.lam, ref pj_Error);
            // xy.y first holds the cosine of the angular distance from the centre.
            switch (mode)
            {
                case OBLIQ:
                    xy.y = sinph0 * sinphi + cosph0 * cosphi * coslam;
                    break;
                case EQUIT:
                    xy.y = cosphi * coslam;
                    break;
                case S_POLE:
                    xy.y = -sinphi;
                    break;
                case N_POLE:
                    xy.y = sinphi;
                    break;
            }
            // A cosine below rp = 1/p means the point lies past the horizon. With height = a, a
            // point 70 degrees from the centre has cos = 0.342 < 0.5 and fails. On failure xy.y
            // still holds that cosine.
            if (xy.y < rp)
            {
                pj_Error = -20;
                return xy;
            }
            // Perspective scale: at the centre cos z = 1 gives pn1 / pn1 = 1; with height = a, a
            // horizon point (cos z = 0.5) gives 1 / 1.5 = 0.667.
            xy.y = pn1 / (p - xy.y);
            xy.x = xy.y * cosphi * MyMath.Sin(lp.lam, ref pj_Error);
            switch (mode)
            {
                case OBLIQ:
                    xy.y *= (cosph0 * sinphi - sinph0 * cosphi * coslam);
                    break;
                case EQUIT:
                    xy.y *= sinphi;
                    break;
                case N_POLE:
                    xy.y *= -cosphi * coslam;
                    break;
                case S_POLE:
                    xy.y *= cosphi * coslam;
                    break;
            }
            // Rotates by the angle whose cosine and sine are cg and sg, then divides by the tilt
            // factor built from sw, cw and h.
            if (0 != tilt)
            {
                double yt, ba;

                yt = xy.y * cg + xy.x * sg;
                ba = 1.0 / (yt * sw * h + cw);
                xy.x = (xy.x * cg - xy.y * sg) * cw * ba;
                xy.y = yt * ba;
            }
            return xy;
        }
    }
}
