/*
 * Converts between geographic coordinates and polyconic plane coordinates, choosing spherical or
 * ellipsoidal formulas by whether es is zero. Proj computes ml0, the y offset of the origin
 * latitude, and on the ellipsoid the meridian-length coefficients en. Fwd and Inv dispatch to
 * paired private methods that read these values. The forward formulas are closed form; the
 * inverses solve for latitude by Newton iteration. They fail with -20 when it does not converge
 * within the iteration limit, and e_inverse also fails when the trial latitude's cosine gets near
 * zero.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// American Polyconic, ellipsoid and sphere. Each parallel is a circular arc of true scale,
    /// centred on the central meridian at the parallel's cone apex. Proj fills ml0 (and en on the
    /// ellipsoid), which Fwd and Inv need.
    /// </summary>
    internal class Pj_Poly : ProjType
    {
        /// <summary>
        /// On the ellipsoid this is the meridian distance from the equator to phi0; on the sphere
        /// it is -phi0. Either way, y comes out 0 at phi0.
        /// </summary>
        internal double ml0;
        /// <summary>
        /// Coefficients from pj_enfn that pj_mlfn needs; null on the sphere.
        /// </summary>
        internal double[] en;

        /// <summary>
        /// TOL marks the equator and the poles; CONV and N_ITER control the spherical inverse, and
        /// ITOL and I_ITER the ellipsoidal one.
        /// </summary>
        private const double TOL = 1e-10;
        private const double CONV = 1e-10;
        private const int N_ITER = 10;
        private const int I_ITER = 20;
        private const double ITOL = 1.0e-12;

        internal Pj_Poly(string id, string desc)
        {
            ml0 = double.MinValue;
            en = null;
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
            if (0 != pjConsts.es)
            {
                // A null from pj_enfn makes Proj return null without setting pj_Error.
                if (null == (en = ComFunc.pj_enfn(pjConsts.es)))
                    return null;
                ml0 = ComFunc.pj_mlfn(pjConsts.phi0, MyMath.Sin(pjConsts.phi0, ref pj_Error), MyMath.Cos(pjConsts.phi0, ref pj_Error), en);
            }
            else
                // On the sphere ml0 holds -phi0, the y of the equator.
                ml0 = -pjConsts.phi0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            if (0 != pjConsts.es)
                return e_inverse(xy, pjConsts, ref pj_Error);
            return s_inverse(xy, pjConsts, ref pj_Error);
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            if (0 != pjConsts.es)
                return e_forward(lp, pjConsts, ref pj_Error);
            return s_forward(lp, pjConsts, ref pj_Error);
        }

        private XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double ms, sp, cp;

            // The equator is a straight line of true scale.
            if (MyMath.Abs(lp.phi, ref pj_Error) <= TOL)
            {
                // On the equator x is lam itself, and y is the equator's offset from phi0.
                xy.x = lp.lam;
                xy.y = -ml0;
            }
            else
            {
                sp = MyMath.Sin(lp.phi, ref pj_Error);
                // ms is the radius of the parallel's arc, N * cot(phi).
                ms = MyMath.Abs(cp = MyMath.Cos(lp.phi, ref pj_Error), ref pj_Error) > TOL ? ComFunc.pj_msfn(sp, cp, pjConsts.es, ref pj_Error) / sp : 0.0;
                // lp.lam is overwritten with E = lam*sin(phi), the angle along the parallel's arc,
                // which both x and y use. At a pole ms = 0, so x = 0 and y is the meridian
                // distance alone.
                xy.x = ms * MyMath.Sin(lp.lam *= sp, ref pj_Error);
                // y is the meridian distance from phi0 plus the arc's rise ms*(1 - cos E) at angle
                // E.
                xy.y = (ComFunc.pj_mlfn(lp.phi, sp, cp, en) - ml0) + ms * (1.0 - MyMath.Cos(lp.lam, ref pj_Error));
            }
            return xy;
        }

        private XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double cot, E;

            if (MyMath.Abs(lp.phi, ref pj_Error) <= TOL)
            {
                xy.x = lp.lam;
                xy.y = ml0;
            }
            else
            {
                // The arc radius is cot(phi). For phi0 = 0, phi = pi/4 and lam = 0, E = 0, so x =
                // 0 and y = pi/4, true scale on the central meridian.
                cot = 1.0 / MyMath.Tan(lp.phi, ref pj_Error);
                xy.x = MyMath.Sin(E = lp.lam * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error) * cot;
                xy.y = lp.phi - pjConsts.phi0 + cot * (1.0 - MyMath.Cos(E, ref pj_Error));
            }
            return xy;
        }

        private LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();

            // The caller's xy.y is moved to the equator's origin in place.
            xy.y += ml0;
            // Within TOL of the equator the inverse is simply lam = x, phi = 0.
            if (MyMath.Abs(xy.y, ref pj_Error) <= TOL)
            {
                lp.lam = xy.x;
                lp.phi = 0.0;
            }
            else
            {
                double r, c, sp, cp, s2ph, ml, mlb, mlp, dPhi;
                int i;

                // Newton-Raphson on the latitude (Snyder 18-21), starting from phi = y.
                r = xy.y * xy.y + xy.x * xy.x;
                for (lp.phi = xy.y, i = I_ITER; i > 0; --i)
                {
                    sp = MyMath.Sin(lp.phi, ref pj_Error);
                    s2ph = sp * (cp = MyMath.Cos(lp.phi, ref pj_Error));
                    // A trial latitude at a pole would divide by cp, so the iteration stops with
                    // -20.
                    if (MyMath.Abs(cp, ref pj_Error) < ITOL)
                    {
                        pj_Error = -20;
                        return lp;
                    }
                    c = sp * (mlp = MyMath.Sqrt(1.0 - pjConsts.es * sp * sp, ref pj_Error)) / cp;
                    ml = ComFunc.pj_mlfn(lp.phi, sp, cp, en);
                    mlb = ml * ml + r;
                    mlp = pjConsts.one_es / (mlp * mlp * mlp);
                    // Newton step for the latitude whose arc passes through (x, y); iteration
                    // stops once the step is at most ITOL.
                    lp.phi += (dPhi =
                        (ml + ml + c * mlb - 2.0 * xy.y * (c * ml + 1.0)) / (
                        pjConsts.es * s2ph * (mlb - 2.0 * xy.y * ml) / c +
                        2.0 * (xy.y - ml) * (c * mlp - 1.0 / s2ph) - mlp - mlp));
                    if (MyMath.Abs(dPhi, ref pj_Error) <= ITOL)
                        break;
                }
                // i reaches 0 only when all I_ITER steps ran without converging, because a break
                // leaves it positive.
                if (0 == i)
                {
                    pj_Error = -20;
                    return lp;
                }
                c = MyMath.Sin(lp.phi, ref pj_Error);
                // sin(E) = x*tan(phi)*sqrt(1 - es*sin^2 phi) inverts the forward x, and lam =
                // E/sin(phi).
                lp.lam = MyMath.Asin(xy.x * MyMath.Tan(lp.phi, ref pj_Error) * MyMath.Sqrt(1.0 - pjConsts.es * c * c, ref pj_Error), ref pj_Error) / MyMath.Sin(lp.phi, ref pj_Error);
            }
            return lp;
        }

        private LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double B, dphi, tp;
            int i;

            // xy.y is overwritten with phi0 + y, so it is measured from the equator.
            if (MyMath.Abs(xy.y = pjConsts.phi0 + xy.y, ref pj_Error) <= TOL)
            {
                lp.lam = xy.x;
                lp.phi = 0.0;
            }
            else
            {
                lp.phi = xy.y;
                // Newton iteration on phi starts from phi = y, with B = x^2 + y^2.
                B = xy.x * xy.x + xy.y * xy.y;
                i = N_ITER;
                do
                {
                    tp = MyMath.Tan(lp.phi, ref pj_Error);
                    lp.phi -= (dphi = (xy.y * (lp.phi * tp + 1.0) - lp.phi -
                        0.5 * (lp.phi * lp.phi + B) * tp) /
                        ((lp.phi - xy.y) / tp - 1.0));
                } while (MyMath.Abs(dphi, ref pj_Error) > CONV && --i > 0);
                // The loop runs at most N_ITER times; i reaches 0 only if the last step still
                // exceeded CONV.
                if (0 == i)
                {
                    pj_Error = -20;
                    return lp;
                }
                // sin(E) = x*tan(phi) inverts x = sin(E)*cot(phi), and lam = E/sin(phi).
                lp.lam = MyMath.Asin(xy.x * MyMath.Tan(lp.phi, ref pj_Error), ref pj_Error) / MyMath.Sin(lp.phi, ref pj_Error);
            }
            return lp;
        }
    }
}
