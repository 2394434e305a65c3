/*
 * Converts between longitude and latitude and the two scan angles of a satellite over the equator,
 * on a sphere or an ellipsoid. Proj checks h and lat_0 and caches the satellite distance and
 * polar-radius factors, so it must run before Fwd or Inv. Both directions branch on es. Forward
 * builds the point's vector from the centre, tests whether it is in view and turns the line of
 * sight into angles. Inverse casts that line back and takes its nearer crossing with the earth.
 * Points out of view set pj_Error to -20.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Geostationary satellite view, sphere and ellipsoid. h is the satellite's height above the
    /// surface in the units of a (h &lt;= 0 fails with -30); the satellite sits over the equator,
    /// so a nonzero lat_0 fails with -46. x and y are the scan angles times h / a.
    /// </summary>
    internal class Pj_Geos : ProjType
    {
        internal double h;
        /// <summary>
        /// Polar radius in units of a, sqrt(one_es). radius_p2 and radius_p_inv2 are its square and
        /// inverse square, and all three are 1 on a sphere.
        /// </summary>
        internal double radius_p;
        internal double radius_p2;
        internal double radius_p_inv2;
        internal double radius_g;
        internal double radius_g_1;
        /// <summary>
        /// C = radius_g^2 - 1, the constant term of the quadratic solved in both inverses; for
        /// example, h / a = 5.6 gives radius_g = 6.6 and C = 42.56.
        /// </summary>
        internal double C;

        internal Pj_Geos(string id, string desc)
        {
            h = double.MinValue;
            radius_p = double.MinValue;
            radius_p2 = double.MinValue;
            radius_p_inv2 = double.MinValue;
            radius_g = double.MinValue;
            radius_g_1 = double.MinValue;
            C = double.MinValue;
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
            if ((h = ComFunc.GetParam(pjConsts.paras, "dh", ref pj_Error).f) <= 0d)
            {
                pj_Error = -30;
                return null;
            }
            if (0d != pjConsts.phi0)
            {
                pj_Error = -46;
                return null;
            }
            // Distances in units of a: radius_g is the satellite's distance from the centre.
            radius_g = 1d + (radius_g_1 = h / pjConsts.a);
            C = radius_g * radius_g - 1d;
            if (0d != pjConsts.es)
            {
                radius_p = MyMath.Sqrt(pjConsts.one_es, ref pj_Error);
                radius_p2 = pjConsts.one_es;
                radius_p_inv2 = 1d / pjConsts.one_es;
            }
            else
                radius_p = radius_p2 = radius_p_inv2 = 1d;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            if (0d != pjConsts.es)
                return e_forward(lp, pjConsts, ref pj_Error);
            return s_forward(lp, pjConsts, ref pj_Error);
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            if (0d != pjConsts.es)
                return e_inverse(xy, pjConsts, ref pj_Error);
            return s_inverse(xy, pjConsts, ref pj_Error);
        }

        private XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double Vx, Vy, Vz, tmp;

            // Vector from the earth's centre to the point; the satellite is at (radius_g, 0, 0).
            tmp = MyMath.Cos(lp.phi, ref pj_Error);
            Vx = MyMath.Cos(lp.lam, ref pj_Error) * tmp;
            Vy = MyMath.Sin(lp.lam, ref pj_Error) * tmp;
            Vz = MyMath.Sin(lp.phi, ref pj_Error);
            // A point on the far side of the horizon cannot be seen.
            if (((radius_g - Vx) * Vx - Vy * Vy - Vz * Vz) < 0d)
            {
                // (radius_g - Vx) Vx - |V|^2 is the dot product of the point's vector with the
                // line from the point to the satellite, and it is negative when the satellite lies
                // below that point's horizon.
                pj_Error = -20;
                return xy;
            }
            // tmp is the satellite-to-point distance along x. x is the east-west angle and y the
            // angle above the horizontal distance hypot(Vy, tmp), both scaled by h / a.
            tmp = radius_g - Vx;
            xy.x = radius_g_1 * MyMath.Atan(Vy / tmp, ref pj_Error);
            xy.y = radius_g_1 * MyMath.Atan(Vz / MyMath.Hypot(Vy, tmp), ref pj_Error);
            return xy;
        }

        private XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double r, Vx, Vy, Vz, tmp;

            // Geocentric latitude, then the radius of the ellipsoid there.
            lp.phi = MyMath.Atan(radius_p2 * MyMath.Tan(lp.phi, ref pj_Error), ref pj_Error);
            // Radius of the ellipsoid at that geocentric latitude; it is 1 on the equator and
            // radius_p at a pole.
            r = radius_p / MyMath.Hypot(radius_p * MyMath.Cos(lp.phi, ref pj_Error), MyMath.Sin(lp.phi, ref pj_Error));
            Vx = r * MyMath.Cos(lp.lam, ref pj_Error) * MyMath.Cos(lp.phi, ref pj_Error);
            Vy = r * MyMath.Sin(lp.lam, ref pj_Error) * MyMath.Cos(lp.phi, ref pj_Error);
            Vz = r * MyMath.Sin(lp.phi, ref pj_Error);
            // The same visibility test, with Vz divided by radius_p^2 so that the ellipsoid's
            // surface normal replaces the radius vector.
            if (((radius_g - Vx) * Vx - Vy * Vy - Vz * Vz * radius_p_inv2) < 0d)
            {
                pj_Error = -20;
                return xy;
            }
            tmp = radius_g - Vx;
            xy.x = radius_g_1 * MyMath.Atan(Vy / tmp, ref pj_Error);
            xy.y = radius_g_1 * MyMath.Atan(Vz / MyMath.Hypot(Vy, tmp), ref pj_Error);
            return xy;
        }

        private LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double Vx, Vy, Vz, a, b, det, k;

            // Direction of the line of sight from the satellite.
            Vx = -1d;
            // radius_g - 1 equals radius_g_1, so this undoes Fwd's h / a scaling before the
            // tangents rebuild the direction.
            Vy = MyMath.Tan(xy.x / (radius_g - 1d), ref pj_Error);
            Vz = MyMath.Tan(xy.y / (radius_g - 1d), ref pj_Error) * MyMath.Sqrt(1d + Vy * Vy, ref pj_Error);
            // Nearest intersection of that line with the sphere; none means the line misses the
            // earth.
            a = Vy * Vy + Vz * Vz + Vx * Vx;
            // Putting the ray (radius_g, 0, 0) + k V into |P|^2 = 1 gives a k^2 + b k + C = 0, and
            // a negative discriminant means no real k.
            b = 2 * radius_g * Vx;
            if ((det = (b * b) - 4 * a * C) < 0d)
            {
                pj_Error = -20;
                return lp;
            }
            // Minus the root gives the smaller k, the crossing on the side facing the satellite.
            k = (-b - MyMath.Sqrt(det, ref pj_Error)) / (2 * a);
            Vx = radius_g + k * Vx;
            Vy *= k;
            Vz *= k;
            lp.lam = MyMath.Atan2(Vy, Vx, ref pj_Error);
            // Vx equals the horizontal distance times cos(lam), so this is atan of Vz over that
            // horizontal distance.
            lp.phi = MyMath.Atan(Vz * MyMath.Cos(lp.lam, ref pj_Error) / Vx, ref pj_Error);
            return lp;
        }

        private LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double Vx, Vy, Vz, a, b, det, k;

            Vx = -1d;
            Vy = MyMath.Tan(xy.x / radius_g_1, ref pj_Error);
            Vz = MyMath.Tan(xy.y / radius_g_1, ref pj_Error) * MyMath.Hypot(1d, Vy);
            // Dividing z by radius_p maps the ellipsoid onto the unit sphere, so the same
            // quadratic with C applies.
            a = Vz / radius_p;
            a = Vy * Vy + a * a + Vx * Vx;
            b = 2 * radius_g * Vx;
            if ((det = (b * b) - 4 * a * C) < 0d)
            {
                pj_Error = -20;
                return lp;
            }
            k = (-b - MyMath.Sqrt(det, ref pj_Error)) / (2 * a);
            Vx = radius_g + k * Vx;
            Vy *= k;
            Vz *= k;
            lp.lam = MyMath.Atan2(Vy, Vx, ref pj_Error);
            lp.phi = MyMath.Atan(Vz * MyMath.Cos(lp.lam, ref pj_Error) / Vx, ref pj_Error);
            // Geocentric back to geodetic latitude.
            lp.phi = MyMath.Atan(radius_p_inv2 * MyMath.Tan(lp.phi, ref pj_Error), ref pj_Error);
            return lp;
        }
    }
}
