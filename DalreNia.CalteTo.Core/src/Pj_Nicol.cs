/*
 * Maps longitude and latitude on a sphere into a circle, forward only. Fwd tests lam and phi
 * against EPS in a fixed order, uses a closed form for each special line and the two-arc
 * construction otherwise. The lam test comes first, so a pole on the central meridian takes that
 * case.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Nicolosi Globular, a hemisphere in a circle on a sphere. Forward only.
    /// </summary>
    internal class Pj_Nicol : Pj_ForwardOnly
    {
        /// <summary>
        /// Radian tolerance. The general branch divides by lam and by quantities that vanish on the
        /// lines caught within it: sin(phi) - c at phi = 0 or +/-pi/2, and tb at lam = +/-pi/2.
        /// </summary>
        private static readonly double EPS = 1e-10;

        internal Pj_Nicol(string id, string desc)
            : base(id, desc)
        {
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            // The central meridian, the equator, the bounding meridians at +/-90 degrees and the
            // poles have closed forms; everything else is the intersection of two circular arcs.
            if (MyMath.Abs(lp.lam, ref pj_Error) < EPS)
            {
                xy.x = 0;
                xy.y = lp.phi;
            }
            else if (MyMath.Abs(lp.phi, ref pj_Error) < EPS)
            {
                xy.x = lp.lam;
                xy.y = 0.0;
            }
            else if (MyMath.Abs(MyMath.Abs(lp.lam, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < EPS)
            {
                // Example: lam = pi/2, phi = pi/6 gives x = 1.571 * 0.866 = 1.360 and y = 1.571 *
                // 0.5 = 0.785, a point on the bounding circle of radius pi/2.
                xy.x = lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
                xy.y = DataConst.HALFPI * MyMath.Sin(lp.phi, ref pj_Error);
            }
            else if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < EPS)
            {
                // Every meridian meets the pole at (0, +/-pi/2), so longitude is dropped there.
                xy.x = 0;
                xy.y = lp.phi;
            }
            else
            {
                double tb, c, d, m, n, r2, sp;
                tb = DataConst.HALFPI / lp.lam - lp.lam / DataConst.HALFPI;
                c = lp.phi / DataConst.HALFPI;
                d = (1 - c * c) / ((sp = MyMath.Sin(lp.phi, ref pj_Error)) - c);
                r2 = tb / d;
                r2 *= r2;
                m = (tb * sp / d - 0.5 * tb) / (1.0 + r2);
                n = (sp / r2 + 0.5 * d) / (1.0 + 1.0 / r2);
                xy.x = MyMath.Cos(lp.phi, ref pj_Error);
                xy.x = MyMath.Sqrt(m * m + xy.x * xy.x / (1.0 + r2), ref pj_Error);
                // The square roots give two intersections; the sign of lam picks the x root and
                // the sign of phi the y root.
                xy.x = DataConst.HALFPI * (m + (lp.lam < 0.0 ? -xy.x : xy.x));
                xy.y = MyMath.Sqrt(n * n - (sp * sp / r2 + d * sp - 1.0) / (1.0 + 1.0 / r2), ref pj_Error);
                xy.y = DataConst.HALFPI * (n + (lp.phi < 0.0 ? xy.y : -xy.y));
            }
            return xy;
        }
    }
}
