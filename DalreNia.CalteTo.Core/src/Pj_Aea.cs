/*
 * Projects latitude/longitude to plane coordinates and back on an Albers equal-area cone. Proj
 * reads the two standard parallels. setup then derives the cone constants n, c, dd and rho0, plus
 * n2 for the sphere or ec for the ellipsoid, and records in ellips which set applies. Fwd and Inv
 * only read these fields, so setup must run before either. Fwd turns latitude into a cone radius
 * rho and longitude into an angle n·lam; Inv reverses both, using phi1_ to recover ellipsoidal
 * latitude by iteration.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Albers equal-area conic, sphere and ellipsoid. lat_1 and lat_2 are the standard parallels;
    /// lat_1 = -lat_2 fails with -21. One formula serves both cases, picked by ellips. Pj_Leac
    /// uses it with other parallels, as in PROJ.4's aea.c.
    /// </summary>
    internal class Pj_Aea : ProjType
    {
        internal double ec;
        internal double n;
        internal double c;
        internal double dd;
        internal double n2;
        internal double rho0;
        internal double phi1;
        internal double phi2;
        internal double[] en;
        internal bool ellips;

        internal Pj_Aea(string id, string desc)
        {
            ec = double.MinValue;
            n = double.MinValue;
            c = double.MinValue;
            dd = double.MinValue;
            n2 = double.MinValue;
            rho0 = double.MinValue;
            phi1 = double.MinValue;
            phi2 = double.MinValue;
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
            // Both parallels are read before setup, which takes them from the fields phi1 and
            // phi2.
            phi1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
            phi2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
            return setup(pjConsts, ref pj_Error);
        }

        /// <summary>
        /// The cone through the parallels phi1 and phi2, on the ellipsoid or the sphere.
        /// </summary>
        internal PJconsts setup(PJconsts pjConsts, ref int pj_Error)
        {
            // Parallels symmetric about the equator give n = 0, a cone that opens into a plane.
            if (MyMath.Abs(phi1 + phi2, ref pj_Error) < DataConst.EPS10)
            {
                pj_Error = -21;
                return null;
            }
            double sinphi, cosphi;
            // n starts as sin(phi1), the value for a tangent cone with one standard parallel; the
            // secant branches below replace it.
            n = sinphi = MyMath.Sin(phi1, ref pj_Error);
            cosphi = MyMath.Cos(phi1, ref pj_Error);
            // Parallels closer than EPS10 count as one, which gives a tangent cone.
            bool secant = MyMath.Abs(phi1 - phi2, ref pj_Error) >= DataConst.EPS10;
            if (ellips = (pjConsts.es > 0d))
            {
                double ml1, m1;
                pjConsts.e = MyMath.Sqrt(pjConsts.es, ref pj_Error);
                if (null == (en = ComFunc.pj_enfn(pjConsts.es))) return null;
                m1 = ComFunc.pj_msfn(sinphi, cosphi, pjConsts.es, ref pj_Error);
                ml1 = ComFunc.pj_qsfn(sinphi, pjConsts.e, pjConsts.one_es, ref pj_Error);
                if (secant)
                {
                    double ml2, m2;
                    sinphi = MyMath.Sin(phi2, ref pj_Error);
                    cosphi = MyMath.Cos(phi2, ref pj_Error);
                    m2 = ComFunc.pj_msfn(sinphi, cosphi, pjConsts.es, ref pj_Error);
                    ml2 = ComFunc.pj_qsfn(sinphi, pjConsts.e, pjConsts.one_es, ref pj_Error);
                    // The ellipsoidal cone constant is n = (m1² − m2²) / (q2 − q1), built from the
                    // m and q values of the two parallels.
                    n = (m1 * m1 - m2 * m2) / (ml2 - ml1);
                }
                // ec is q at the pole; the inverse snaps to a pole when |q| reaches it.
                ec = 1d - .5 * pjConsts.one_es * MyMath.Log((1d - pjConsts.e) / (1d + pjConsts.e), ref pj_Error) / pjConsts.e;
                // c and rho0 follow from rho = dd·sqrt(c − n·q) with dd = 1/n; rho0 is that radius
                // at the origin latitude phi0.
                c = m1 * m1 + n * ml1;
                dd = 1d / n;
                rho0 = dd * MyMath.Sqrt(c - n * ComFunc.pj_qsfn(MyMath.Sin(pjConsts.phi0, ref pj_Error), pjConsts.e, pjConsts.one_es, ref pj_Error), ref pj_Error);
            }
            else
            {
                // On the sphere n is the mean of the parallels' sines, n2 = 2n and c = cos²phi1 +
                // 2n·sin phi1. For phi1 = phi2 = 30° and phi0 = 0: n = 0.5, n2 = 1, c = 0.75 + 0.5
                // = 1.25, dd = 2 and rho0 = 2·sqrt(1.25) ≈ 2.236.
                if (secant) n = .5 * (n + MyMath.Sin(phi2, ref pj_Error));
                n2 = n + n;
                c = cosphi * cosphi + n2 * sinphi;
                dd = 1d / n;
                rho0 = dd * MyMath.Sqrt(c - n2 * MyMath.Sin(pjConsts.phi0, ref pj_Error), ref pj_Error);
            }
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double rho = c - (ellips ? n * ComFunc.pj_qsfn(MyMath.Sin(lp.phi, ref pj_Error), pjConsts.e, pjConsts.one_es, ref pj_Error)
                                     : n2 * MyMath.Sin(lp.phi, ref pj_Error));
            // A negative radicand lies beyond the pole the cone cannot reach.
            if (rho < 0d)
            {
                pj_Error = -20;
                return xy;
            }
            rho = dd * MyMath.Sqrt(rho, ref pj_Error);
            // lp.lam is scaled by n in place, and the cosine on the next line uses that scaled
            // angle. y is measured from rho0, so the origin latitude maps to y = 0 on the central
            // meridian.
            xy.x = rho * MyMath.Sin(lp.lam *= n, ref pj_Error);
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
                // For a cone with n < 0 the signs are flipped, so rho·n stays positive and atan2
                // measures the angle on the same side as in Fwd.
                if (n < 0d)
                {
                    rho = -rho;
                    xy.x = -xy.x;
                    xy.y = -xy.y;
                }
                // rho / dd equals rho·n, the square root Fwd took. Squaring it and solving rho =
                // dd·sqrt(c − n·q) gives q = (c − (rho·n)²)/n, or sin phi = (c − (rho·n)²)/n2 on
                // the sphere.
                lp.phi = rho / dd;
                if (ellips)
                {
                    lp.phi = (c - lp.phi * lp.phi) / n;
                    // When |q| is within TOL7 of ec, the point is taken as a pole without
                    // iterating.
                    if (MyMath.Abs(ec - MyMath.Abs(lp.phi, ref pj_Error), ref pj_Error) > DataConst.TOL7)
                    {
                        if ((lp.phi = phi1_(lp.phi, pjConsts.e, pjConsts.one_es, ref pj_Error)) == double.PositiveInfinity)
                        {
                            pj_Error = -20;
                            return new LP();
                        }
                    }
                    else
                        lp.phi = lp.phi < 0d ? -DataConst.HALFPI : DataConst.HALFPI;
                }
                else if (MyMath.Abs(lp.phi = (c - lp.phi * lp.phi) / n2, ref pj_Error) <= 1d)
                    lp.phi = MyMath.Asin(lp.phi, ref pj_Error);
                else
                    lp.phi = lp.phi < 0d ? -DataConst.HALFPI : DataConst.HALFPI;
                // Undoes Fwd's x = rho·sin(n·lam) and y' = rho·cos(n·lam) by dividing the atan2
                // angle by n.
                lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error) / n;
            }
            else
            {
                // The apex itself is the pole toward which the cone opens.
                lp.lam = 0d;
                lp.phi = n > 0d ? DataConst.HALFPI : -DataConst.HALFPI;
            }
            return lp;
        }

        /// <summary>
        /// Latitude from q by Newton steps; PositiveInfinity when N_ITER steps do not reach TOL.
        /// </summary>
        private double phi1_(double qs, double Te, double Tone_es, ref int pj_Error)
        {
            double Phi, sinpi, cospi, con, com, dphi;
            int i;
            // The start value asin(q/2) is the exact sphere answer, so with eccentricity below
            // EPSILON it is returned as is.
            Phi = MyMath.Asin(.5 * qs, ref pj_Error);
            if (Te < DataConst.EPSILON) return Phi;
            i = DataConst.N_ITER;
            do
            {
                sinpi = MyMath.Sin(Phi, ref pj_Error);
                cospi = MyMath.Cos(Phi, ref pj_Error);
                con = Te * sinpi;
                com = 1d - con * con;
                // Each Newton step adds (target q − q of the current Phi) divided by dq/dPhi,
                // written here with the bracket equal to that q difference over one_es.
                dphi = .5 * com * com / cospi * (qs / Tone_es - sinpi / com + .5 / Te * MyMath.Log((1d - con) / (1d + con), ref pj_Error));
                Phi += dphi;
            } while (MyMath.Abs(dphi, ref pj_Error) > DataConst.TOL && --i > 0);
            // i reaches 0 only when N_ITER steps pass without dphi dropping to TOL, and Inv
            // reports that case as error -20.
            return i > 0 ? Phi : double.PositiveInfinity;
        }
    }
}
