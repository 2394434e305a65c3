/*
 * Equidistant conic on a sphere or an ellipsoid. Proj reads the two standard parallels and builds
 * the meridian-distance coefficients en. It then derives the cone constant n, the apex distance c
 * and the origin radius rho0. Fact, Fwd and Inv all read these fields, so Proj must succeed first.
 * A point's radius is c minus its meridian distance (pj_mlfn on an ellipsoid, phi itself on a
 * sphere), and its angle around the apex is n times longitude.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Equidistant conic, sphere and ellipsoid: meridian distances are kept true. lat_1 and lat_2
    /// are the standard parallels (equal for a tangent cone); lat_1 = -lat_2 fails with -21.
    /// </summary>
    internal class Pj_Eqdc : ProjType
    {
        internal double phi1;
        internal double phi2;
        /// <summary>
        /// Cone constant: sin(phi1) for a tangent cone; for a secant cone, the difference of the
        /// parallel radii divided by the difference of the meridian distances between the two
        /// parallels.
        /// </summary>
        internal double n;
        internal double rho0;
        internal double c;
        internal double[] en;
        /// <summary>
        /// Set by Proj when es &gt; 0; it makes Fact and Fwd use pj_mlfn instead of raw phi, and
        /// makes Inv apply pj_inv_mlfn.
        /// </summary>
        internal bool ellips;

        internal Pj_Eqdc(string id, string desc)
        {
            phi1 = double.MinValue;
            phi2 = double.MinValue;
            n = double.MinValue;
            rho0 = double.MinValue;
            c = double.MinValue;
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
            double cosphi, sinphi;
            bool secant;

            phi1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
            phi2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
            // Parallels symmetric about the equator have equal radii, so n would be 0 and c = ...
            // / n would divide by zero.
            if (MyMath.Abs(phi1 + phi2, ref pj_Error) < DataConst.EPS10)
            {
                pj_Error = -21;
                return null;
            }
            if (null == (en = ComFunc.pj_enfn(pjConsts.es))) return null;
            n = sinphi = MyMath.Sin(phi1, ref pj_Error);
            cosphi = MyMath.Cos(phi1, ref pj_Error);
            // Parallels closer than EPS10 are treated as one, which keeps n = sin(phi1) and avoids
            // 0/0 in the secant formula.
            secant = MyMath.Abs(phi1 - phi2, ref pj_Error) >= DataConst.EPS10;
            if (ellips = (pjConsts.es > 0d))
            {
                double ml1, m1;
                m1 = ComFunc.pj_msfn(sinphi, cosphi, pjConsts.es, ref pj_Error);
                ml1 = ComFunc.pj_mlfn(phi1, sinphi, cosphi, en);
                if (secant)
                {
                    sinphi = MyMath.Sin(phi2, ref pj_Error);
                    cosphi = MyMath.Cos(phi2, ref pj_Error);
                    n = (m1 - ComFunc.pj_msfn(sinphi, cosphi, pjConsts.es, ref pj_Error)) /
                        (ComFunc.pj_mlfn(phi2, sinphi, cosphi, en) - ml1);
                }
                // c is the apex's meridian distance; rho counts down from it.
                c = ml1 + m1 / n;
                rho0 = c - ComFunc.pj_mlfn(pjConsts.phi0, MyMath.Sin(pjConsts.phi0, ref pj_Error), MyMath.Cos(pjConsts.phi0, ref pj_Error), en);
            }
            else
            {
                // Sphere: cos gives the parallel radius and phi the meridian distance. For
                // example, phi1 = 30 and phi2 = 60 degrees give n = (0.8660 - 0.5) / (pi/6) =
                // 0.699.
                if (secant)
                    n = (cosphi - MyMath.Cos(phi2, ref pj_Error)) / (phi2 - phi1);
                // This places the apex so that phi1's radius c - phi1 equals cos(phi1) / n.
                c = phi1 + MyMath.Cos(phi1, ref pj_Error) / n;
                rho0 = c - pjConsts.phi0;
            }
            return pjConsts;
        }

        /// <summary>
        /// Meridians keep true scale (h = 1); k is the parallel scale n * rho / m(phi).
        /// </summary>
        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            double sinphi, cosphi;
            sinphi = MyMath.Sin(lp.phi, ref pj_Error);
            cosphi = MyMath.Cos(lp.phi, ref pj_Error);
            fac.code |= DataConst.IS_ANAL_HK;
            fac.h = 1d;
            fac.k = n * (c - (ellips ? ComFunc.pj_mlfn(lp.phi, sinphi, cosphi, en) : lp.phi)) /
                ComFunc.pj_msfn(sinphi, cosphi, pjConsts.es, ref pj_Error);
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double rho = c - (ellips ? ComFunc.pj_mlfn(lp.phi, MyMath.Sin(lp.phi, ref pj_Error), MyMath.Cos(lp.phi, ref pj_Error), en) : lp.phi);
            // lp.lam is scaled by n in place, and the next line reuses that scaled angle for the
            // cosine.
            xy.x = rho * MyMath.Sin(lp.lam *= n, ref pj_Error);
            // y is measured from the origin parallel, so a point at phi0 on the central meridian
            // gets y = 0.
            xy.y = rho0 - rho * MyMath.Cos(lp.lam, ref pj_Error);
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double rho;
            // The caller's xy.y is replaced by its distance below the cone apex.
            if ((rho = MyMath.Hypot(xy.x, xy.y = rho0 - xy.y)) != 0d)
            {
                // For a cone with negative n, rho and the vector are negated so that c - rho and
                // atan2 give the right latitude and angle.
                if (n < 0d)
                {
                    rho = -rho;
                    xy.x = -xy.x;
                    xy.y = -xy.y;
                }
                lp.phi = c - rho;
                if (ellips)
                    lp.phi = ComFunc.pj_inv_mlfn(lp.phi, pjConsts.es, en, ref pj_Error);
                lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error) / n;
            }
            else
            {
                // At the apex itself the longitude is undefined, so 0 is returned, with the pole
                // on the side given by the sign of n.
                lp.lam = 0d;
                lp.phi = n > 0d ? DataConst.HALFPI : -DataConst.HALFPI;
            }
            return lp;
        }
    }
}
