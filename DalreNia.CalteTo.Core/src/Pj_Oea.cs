/*
 * Maps latitude and longitude on a sphere to oval-shaped plane coordinates and back. Proj must run
 * first: it reads dn, dm and rtheta and fills the reciprocal and half-value fields that Fwd and
 * Inv read, which otherwise hold double.MinValue. Fwd takes the azimuth from the centre plus theta
 * and half the angular distance, splits them into two angles M and N, and stretches each by m or
 * n. Inv undoes those steps in reverse order and subtracts theta before the spherical inverse.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Oblated Equal Area on a sphere: a Lambert azimuthal equal-area stretched into ovals by the
    /// shape parameters m and n (both required, positive), turned by theta about the centre.
    /// </summary>
    internal class Pj_Oea : ProjType
    {
        /// <summary>
        /// Rotation added to the azimuth in Fwd and removed in Inv, in radians; 0 when rtheta is
        /// absent, since a missing parameter reads as 0.
        /// </summary>
        internal double theta;
        internal double m;
        internal double n;
        /// <summary>
        /// Derived in Proj as two_r_m = 2/m, rm = 1/m and hm = m/2, and likewise for n; for m = 4
        /// these are 0.5, 0.25 and 2.
        /// </summary>
        internal double two_r_m;
        internal double two_r_n;
        internal double rm;
        internal double rn;
        internal double hm;
        internal double hn;
        /// <summary>
        /// Cosine and sine of the centre latitude phi0, used by the distance formulas in both
        /// directions.
        /// </summary>
        internal double cp0;
        internal double sp0;

        internal Pj_Oea(string id, string desc)
        {
            theta = double.MinValue;
            m = double.MinValue;
            n = double.MinValue;
            two_r_m = double.MinValue;
            two_r_n = double.MinValue;
            rm = double.MinValue;
            rn = double.MinValue;
            hm = double.MinValue;
            hn = double.MinValue;
            cp0 = double.MinValue;
            sp0 = double.MinValue;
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
            // A missing n or m reads as 0, so both must be given and positive: -39.
            if (((n = ComFunc.GetParam(pjConsts.paras, "dn", ref pj_Error).f) <= 0.0) ||
                ((m = ComFunc.GetParam(pjConsts.paras, "dm", ref pj_Error).f) <= 0.0))
            {
                pj_Error = -39;
                return null;
            }
            theta = ComFunc.GetParam(pjConsts.paras, "rtheta", ref pj_Error).f;
            sp0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
            cp0 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
            rn = 1.0 / n;
            rm = 1.0 / m;
            two_r_n = 2.0 * rn;
            two_r_m = 2.0 * rm;
            hm = 0.5 * m;
            hn = 0.5 * n;
            // Clearing es forces the spherical case, whatever ellipsoid was given.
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
            double N, M, xp, yp, z, Az, cz, sz, cAz;
            // N inverts y = n*sin(2N/n), so N = (n/2)*asin(y/n).
            N = hn * ComFunc.aasin(xy.y * rn, ref pj_Error);
            // M inverts Fwd's x, which was divided by cos(2N/n) and multiplied by cos N, so x is
            // scaled by the opposite factors before the arcsine.
            M = hm * ComFunc.aasin(xy.x * rm * MyMath.Cos(N * two_r_n, ref pj_Error) / MyMath.Cos(N, ref pj_Error), ref pj_Error);
            // xp, yp are the plain azimuthal equal-area coordinates before the oval stretch.
            xp = 2.0 * MyMath.Sin(M, ref pj_Error);
            yp = 2.0 * MyMath.Sin(N, ref pj_Error) * MyMath.Cos(M * two_r_m, ref pj_Error) / MyMath.Cos(M, ref pj_Error);
            // The azimuth comes from atan2(x, y), so it is measured from the y axis, and theta is
            // removed before its cosine feeds the latitude formula.
            cAz = MyMath.Cos(Az = ComFunc.aatan2(xp, yp, ref pj_Error) - theta, ref pj_Error);
            // A Lambert radius rho = 2*sin(z/2) gives back the angular distance z = 2*asin(rho/2).
            z = 2.0 * ComFunc.aasin(0.5 * MyMath.Hypot(xp, yp), ref pj_Error);
            sz = MyMath.Sin(z, ref pj_Error);
            cz = MyMath.Cos(z, ref pj_Error);
            // Spherical inverse from the centre latitude, distance z and azimuth Az; lam is
            // relative to the central meridian.
            lp.phi = ComFunc.aasin(sp0 * cz + cp0 * sz * cAz, ref pj_Error);
            lp.lam = ComFunc.aatan2(sz * MyMath.Sin(Az, ref pj_Error), cp0 * cz - sp0 * sz * cAz, ref pj_Error);
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double Az, M, N, cp, sp, cl, shz;
            cp = MyMath.Cos(lp.phi, ref pj_Error);
            sp = MyMath.Sin(lp.phi, ref pj_Error);
            cl = MyMath.Cos(lp.lam, ref pj_Error);
            // Azimuth and half the angular distance from the centre, as in the azimuthal
            // equal-area projection.
            Az = ComFunc.aatan2(cp * MyMath.Sin(lp.lam, ref pj_Error), cp0 * sp - sp0 * cp * cl, ref pj_Error) + theta;
            // shz = sin(z/2), where cos z comes from the spherical law of cosines for the distance
            // from (phi0, 0).
            shz = MyMath.Sin(0.5 * ComFunc.aacos(sp0 * sp + cp0 * cp * cl, ref pj_Error), ref pj_Error);
            // M and N split shz along the rotated azimuth. With m = n = 2, two_r_m = two_r_n = 1,
            // so N = asin(shz*cos Az), and the outputs reduce to x = 2*shz*sin Az and y =
            // 2*shz*cos Az, the plain Lambert azimuthal equal-area.
            M = ComFunc.aasin(shz * MyMath.Sin(Az, ref pj_Error), ref pj_Error);
            N = ComFunc.aasin(shz * MyMath.Cos(Az, ref pj_Error) * MyMath.Cos(M, ref pj_Error) / MyMath.Cos(M * two_r_m, ref pj_Error), ref pj_Error);
            // y is stretched by n and x by m; x is divided by cos(2N/n), which Inv multiplies
            // back.
            xy.y = n * MyMath.Sin(N * two_r_n, ref pj_Error);
            xy.x = m * MyMath.Sin(M * two_r_m, ref pj_Error) * MyMath.Cos(N, ref pj_Error) / MyMath.Cos(N * two_r_n, ref pj_Error);
            return xy;
        }
    }
}
