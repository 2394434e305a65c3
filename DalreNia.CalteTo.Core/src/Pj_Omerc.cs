/*
 * Carries geodetic points to a conformal sphere, then onto an oblique cylinder whose axis follows
 * the chosen central line, giving u along that line and v across it. Proj must run first. It
 * chooses between the azimuth/angle setup and the two-point setup, then computes the
 * conformal-sphere constants, lam0, the sines and cosines of gamma0 and gamma, the centre offset
 * u_0 and the pole values. These are stored in fields that Fwd and Inv share. Fwd projects to (u,
 * v) and then, unless no_rot, subtracts u_0 and rotates by gamma; Inv undoes the rotation first.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Oblique Mercator (Hotine), ellipsoid and sphere. The central line is given either by the
    /// centre point (lonc, lat_0) with azimuth alpha and/or rectified grid angle gamma, or by two
    /// points (lon_1, lat_1) and (lon_2, lat_2). Proj sets lam0. By default the grid is rotated by
    /// gamma and its origin moved to the centre point (no_off / no_uoff keep the origin at the
    /// natural origin, no_rot leaves the u, v axes unrotated).
    /// </summary>
    internal class Pj_Omerc : ProjType
    {
        /// <summary>
        /// TOL guards against degenerate setups such as equal latitudes, poles and non-oblique
        /// lines, and against a vanishing cos(B*lam); EPS detects an equatorial centre and the
        /// poles in Fwd and Inv.
        /// </summary>
        private static readonly double TOL = 1e-7;
        private static readonly double EPS = 1e-10;

        /// <summary>
        /// A, B and E are conformal-sphere constants set by Proj; Proj also caches ArB = A/B, BrA =
        /// B/A and rB = 1/B for Fwd and Inv.
        /// </summary>
        internal double A;
        internal double B;
        internal double E;
        internal double AB;
        internal double ArB;
        internal double BrA;
        internal double rB;
        /// <summary>
        /// singam and cosgam hold gamma0, the central line's angle on the conformal sphere; sinrot
        /// and cosrot hold gamma, the rotation applied to the output grid.
        /// </summary>
        internal double singam;
        internal double cosgam;
        internal double sinrot;
        internal double cosrot;
        /// <summary>
        /// v values that Fwd returns for the north and south poles, where the general formula is
        /// not used.
        /// </summary>
        internal double v_pole_n;
        internal double v_pole_s;
        internal double u_0;
        /// <summary>
        /// When true, Fwd and Inv skip both the u_0 shift and the rotation, so (x, y) is the raw
        /// (u, v).
        /// </summary>
        internal bool no_rot;

        internal Pj_Omerc(string id, string desc)
        {
            A = double.MinValue;
            B = double.MinValue;
            E = double.MinValue;
            AB = double.MinValue;
            ArB = double.MinValue;
            BrA = double.MinValue;
            rB = double.MinValue;
            singam = double.MinValue;
            cosgam = double.MinValue;
            sinrot = double.MinValue;
            cosrot = double.MinValue;
            v_pole_n = double.MinValue;
            v_pole_s = double.MinValue;
            u_0 = double.MinValue;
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
            double con, com, cosph0, D, F, H, L, sinph0, p, J, gamma = 0,
                gamma0, lamc = 0, lam1 = 0, lam2 = 0, phi1 = 0, phi2 = 0, alpha_c = 0;
            bool alp, gam, no_off = false;

            // pj_tsfn below needs the eccentricity e, not its square es.
            pjConsts.e = MyMath.Sqrt(pjConsts.es, ref pj_Error);
            no_rot = ComFunc.GetParam(pjConsts.paras, "tno_rot", ref pj_Error).t;
            // The .t result tells whether a parameter was given, and .f reads its value; alpha and
            // gamma are read only when present.
            if (alp = ComFunc.GetParam(pjConsts.paras, "talpha", ref pj_Error).t)
                alpha_c = ComFunc.GetParam(pjConsts.paras, "ralpha", ref pj_Error).f;
            if (gam = ComFunc.GetParam(pjConsts.paras, "tgamma", ref pj_Error).t)
                gamma = ComFunc.GetParam(pjConsts.paras, "rgamma", ref pj_Error).f;
            if (alp || gam)
            {
                lamc = ComFunc.GetParam(pjConsts.paras, "rlonc", ref pj_Error).f;
                // Either flag suppresses the centre offset; no_off is only read in this branch, so
                // the two-point setup always applies u_0.
                no_off = ComFunc.GetParam(pjConsts.paras, "tno_off", ref pj_Error).t ||
                    ComFunc.GetParam(pjConsts.paras, "tno_uoff", ref pj_Error).t;
            }
            else
            {
                lam1 = ComFunc.GetParam(pjConsts.paras, "rlon_1", ref pj_Error).f;
                phi1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
                lam2 = ComFunc.GetParam(pjConsts.paras, "rlon_2", ref pj_Error).f;
                phi2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
                // The two points must differ in latitude and lie off the equator and the poles.
                if (MyMath.Abs(phi1 - phi2, ref pj_Error) <= TOL ||
                    (con = MyMath.Abs(phi1, ref pj_Error)) <= TOL ||
                    MyMath.Abs(con - DataConst.HALFPI, ref pj_Error) <= TOL ||
                    MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= TOL ||
                    MyMath.Abs(MyMath.Abs(phi2, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= TOL)
                {
                    pj_Error = -33;
                    return null;
                }
            }
            // B, A and E are the constants of the conformal sphere (Snyder's B, A, E); D and F
            // describe the central line at lat_0.
            com = MyMath.Sqrt(pjConsts.one_es, ref pj_Error);
            // Away from the equator the full formulas apply. The else branch holds their values at
            // phi0 = 0, where B = 1/sqrt(1 - es), A = k0 and D = F = E = 1.
            if (MyMath.Abs(pjConsts.phi0, ref pj_Error) > EPS)
            {
                sinph0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
                cosph0 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
                con = 1.0 - pjConsts.es * sinph0 * sinph0;
                B = cosph0 * cosph0;
                B = MyMath.Sqrt(1.0 + pjConsts.es * B * B / pjConsts.one_es, ref pj_Error);
                A = B * pjConsts.k0 * com / con;
                D = B * com / (cosph0 * MyMath.Sqrt(con, ref pj_Error));
                // If rounding makes D*D - 1 zero or negative, F is clamped to 0 instead of taking
                // the square root of a negative number.
                if ((F = D * D - 1.0) <= 0.0)
                    F = 0.0;
                else
                {
                    F = MyMath.Sqrt(F, ref pj_Error);
                    // F takes the sign of phi0, so after the addition below a southern centre gets
                    // D - sqrt(D*D - 1).
                    if (pjConsts.phi0 < 0.0)
                        F = -F;
                }
                // Chained assignment: F becomes D + F, and E starts from that value before the
                // pj_tsfn power scales it; F keeps D + F for the lam0 formula.
                E = F += D;
                E *= MyMath.Pow(ComFunc.pj_tsfn(pjConsts.phi0, sinph0, pjConsts.e, ref pj_Error), B, ref pj_Error);
            }
            else
            {
                B = 1.0 / com;
                A = pjConsts.k0;
                E = D = F = 1.0;
            }
            if (alp || gam)
            {
                if (alp)
                {
                    // With alpha given, sin(gamma0) = sin(alpha)/D, and without gamma the grid
                    // rotation defaults to alpha. With only gamma given, gamma0 = gamma and alpha
                    // = asin(D*sin(gamma)).
                    gamma0 = MyMath.Asin(MyMath.Sin(alpha_c, ref pj_Error) / D, ref pj_Error);
                    if (!gam)
                        gamma = alpha_c;
                }
                else
                    alpha_c = MyMath.Asin(D * MyMath.Sin(gamma0 = gamma, ref pj_Error), ref pj_Error);
                // A central line along a meridian or through a pole is not oblique: -32.
                if ((con = MyMath.Abs(alpha_c, ref pj_Error)) <= TOL ||
                    MyMath.Abs(con - DataConst.PI, ref pj_Error) <= TOL ||
                    MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= TOL)
                {
                    pj_Error = -32;
                    return null;
                }
                // lam0 is moved from lonc, the centre's longitude, by asin(0.5*(F -
                // 1/F)*tan(gamma0))/B to the longitude of the natural origin.
                pjConsts.lam0 = lamc - MyMath.Asin(0.5 * (F - 1.0 / F) * MyMath.Tan(gamma0, ref pj_Error), ref pj_Error) / B;
            }
            else
            {
                // H and L are the two points' pj_tsfn values raised to B; F is reused as E/H.
                H = MyMath.Pow(ComFunc.pj_tsfn(phi1, MyMath.Sin(phi1, ref pj_Error), pjConsts.e, ref pj_Error), B, ref pj_Error);
                L = MyMath.Pow(ComFunc.pj_tsfn(phi2, MyMath.Sin(phi2, ref pj_Error), pjConsts.e, ref pj_Error), B, ref pj_Error);
                F = E / H;
                // p = (L - H)/(L + H) and J = (E^2 - LH)/(E^2 + LH) enter the tangent formula for
                // lam0 below.
                p = (L - H) / (L + H);
                J = E * E;
                J = (J - L * H) / (J + L * H);
                // lam2 moves by a full turn when the longitudes are more than pi apart, so the
                // midpoint is taken the short way. For lam1 = 3.0 and lam2 = -3.0, con = 6.0 > pi,
                // so lam2 becomes about 3.28 and the midpoint about 3.14.
                if ((con = lam1 - lam2) < -DataConst.PI)
                    lam2 -= DataConst.TWOPI;
                else if (con > DataConst.PI)
                    lam2 += DataConst.TWOPI;
                pjConsts.lam0 = ComFunc.Adjlon(0.5 * (lam1 + lam2) - MyMath.Atan(
                    J * MyMath.Tan(0.5 * B * (lam1 - lam2), ref pj_Error) / p, ref pj_Error) / B, ref pj_Error);
                // gamma0 follows from point 1's longitude offset from lam0; gamma and alpha_c are
                // then both set to asin(D*sin(gamma0)).
                gamma0 = MyMath.Atan(2.0 * MyMath.Sin(B * ComFunc.Adjlon(lam1 - pjConsts.lam0, ref pj_Error), ref pj_Error) /
                    (F - 1.0 / F), ref pj_Error);
                gamma = alpha_c = MyMath.Asin(D * MyMath.Sin(gamma0, ref pj_Error), ref pj_Error);
            }
            // These sines and cosines are computed once here, so Fwd and Inv reuse them for every
            // point.
            singam = MyMath.Sin(gamma0, ref pj_Error);
            cosgam = MyMath.Cos(gamma0, ref pj_Error);
            sinrot = MyMath.Sin(gamma, ref pj_Error);
            cosrot = MyMath.Cos(gamma, ref pj_Error);
            // Chained assignment: rB = 1/B, ArB = A/B, then BrA = B/A.
            BrA = 1.0 / (ArB = A * (rB = 1.0 / B));
            AB = A * B;
            // u_0 is the distance along the central line from the natural origin to the centre.
            if (no_off)
                u_0 = 0;
            else
            {
                // u_0 = (A/B)*atan2(sqrt(D^2 - 1), cos alpha), taken as positive and then given
                // the sign of phi0.
                u_0 = MyMath.Abs(ArB * MyMath.Atan2(MyMath.Sqrt(D * D - 1.0, ref pj_Error), MyMath.Cos(alpha_c, ref pj_Error), ref pj_Error), ref pj_Error);
                if (pjConsts.phi0 < 0.0)
                    u_0 = -u_0;
            }
            // F is reused as gamma0/2; the pole values are (A/B)*ln(tan(pi/4 - gamma0/2)) for the
            // north and (A/B)*ln(tan(pi/4 + gamma0/2)) for the south.
            F = 0.5 * gamma0;
            v_pole_n = ArB * MyMath.Log(MyMath.Tan(DataConst.FORTPI - F, ref pj_Error), ref pj_Error);
            v_pole_s = ArB * MyMath.Log(MyMath.Tan(DataConst.FORTPI + F, ref pj_Error), ref pj_Error);
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double u, v, Qp, Sp, Tp, Vp, Up;
            if (no_rot)
            {
                v = xy.y;
                u = xy.x;
            }
            else
            {
                // Inverts Fwd's rotation with v = x*cos - y*sin and u = y*cos + x*sin, then adds
                // u_0 back; gamma = 0 gives v = x and u = y + u_0.
                v = xy.x * cosrot - xy.y * sinrot;
                u = xy.y * cosrot + xy.x * sinrot + u_0;
            }
            // Qp = exp(-B*v/A); Tp and Sp are its hyperbolic cosine and sine, and Vp is
            // sin(B*u/A), mirroring T, S and V in Fwd.
            Qp = MyMath.Exp(-BrA * v, ref pj_Error);
            Tp = 0.5 * (Qp + 1.0 / Qp);
            Sp = 0.5 * (Qp - 1.0 / Qp);
            Vp = MyMath.Sin(BrA * u, ref pj_Error);
            Up = (Vp * cosgam + Sp * singam) / Tp;
            // Up at +/-1 maps to a pole, so the latitude becomes +/-HALFPI and the longitude 0.
            if (MyMath.Abs(MyMath.Abs(Up, ref pj_Error) - 1.0, ref pj_Error) < EPS)
            {
                lp.lam = 0.0;
                lp.phi = Up < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
            }
            else
            {
                // Inverts Fwd's Q = E / pj_tsfn(phi)^B; raising this value to 1/B gives the
                // pj_tsfn value that pj_phi2 turns back into a latitude.
                lp.phi = E / MyMath.Sqrt((1.0 + Up) / (1.0 - Up), ref pj_Error);
                // pj_phi2 reports through its own local code; any nonzero result becomes -20, and
                // the partly filled lp is returned.
                int err = 0;
                lp.phi = ComFunc.pj_phi2(MyMath.Pow(lp.phi, 1.0 / B, ref pj_Error), pjConsts.e, ref err);
                if (err != 0)
                {
                    pj_Error = -20;
                    return lp;
                }
                // Longitude relative to lam0, scaled back from the conformal sphere by 1/B.
                lp.lam = -rB * MyMath.Atan2((Sp * cosgam - Vp * singam), MyMath.Cos(BrA * u, ref pj_Error), ref pj_Error);
            }
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double Q, S, T, U, V, temp, u, v;
            // The general formula is used away from the poles; within EPS of +/-90 degrees the
            // else branch takes the pole values precomputed by Proj.
            if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) > EPS)
            {
                // Q = E/t^B with t from pj_tsfn; S and T are its hyperbolic sine and cosine, and U
                // combines them with V and the central-line angle gamma0.
                Q = E / MyMath.Pow(ComFunc.pj_tsfn(lp.phi, MyMath.Sin(lp.phi, ref pj_Error), pjConsts.e, ref pj_Error), B, ref pj_Error);
                temp = 1.0 / Q;
                S = 0.5 * (Q - temp);
                T = 0.5 * (Q + temp);
                V = MyMath.Sin(B * lp.lam, ref pj_Error);
                U = (S * singam - V * cosgam) / T;
                // U = +/-1 are the two poles of the oblique cylinder, at infinite v: -20.
                if (MyMath.Abs(MyMath.Abs(U, ref pj_Error) - 1.0, ref pj_Error) < EPS)
                {
                    pj_Error = -20;
                    return xy;
                }
                // v = (A/2B)*ln((1 - U)/(1 + U)), so U = 0 gives v = 0, a point on the central
                // line.
                v = 0.5 * ArB * MyMath.Log((1.0 - U) / (1.0 + U), ref pj_Error);
                temp = MyMath.Cos(B * lp.lam, ref pj_Error);
                // When cos(B*lam) is near zero, the atan2 form is replaced by the linear u =
                // A*lam.
                if (MyMath.Abs(temp, ref pj_Error) < TOL)
                    u = A * lp.lam;
                else
                    u = ArB * MyMath.Atan2((S * cosgam + V * singam), temp, ref pj_Error);
            }
            else
            {
                v = lp.phi > 0 ? v_pole_n : v_pole_s;
                u = ArB * lp.phi;
            }
            if (no_rot)
            {
                xy.x = u;
                xy.y = v;
            }
            else
            {
                // The centre offset is removed before rotating by gamma, so with offsets on, the
                // centre point lands at the origin.
                u -= u_0;
                xy.x = v * cosrot + u * sinrot;
                xy.y = u * cosrot - v * sinrot;
            }
            return xy;
        }
    }
}
