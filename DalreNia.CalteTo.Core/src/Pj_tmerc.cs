/*
 * Transverse Mercator projection with an ellipsoidal path used when pjConsts.es is nonzero and a
 * spherical path used when it is zero. Proj must run before Fwd or Inv, because it fills the
 * fields en, ml0 and esp from es, phi0 and k0. These fields hold different quantities on each
 * path. Fwd and Inv choose their path with the same es test, so the pjConsts passed to them must
 * have the same es as the one given to Proj. Failures are reported through pj_Error, and Fact
 * throws.
 */
#region using...
using System;
#endregion
namespace DalreNia.CalteTo.Core
{
    #region 投影类 Pj_Tmerc
    /// <summary>
    /// 投影类
    /// </summary>
    internal class Pj_Tmerc : ProjType
    {
        #region vars
        /// <summary>
        /// Holds double.MinValue until Proj runs. After that it is es/(1-es) on the ellipsoid and
        /// k0 on the sphere.
        /// </summary>
        private double esp = double.MinValue;
        /// <summary>
        /// On the ellipsoid this is the meridian distance at phi0. On the sphere it is half of k0.
        /// </summary>
        private double ml0 = double.MinValue;
        private double[] en;
        #endregion vars
        /// <summary>
        /// 构造函数
        /// </summary>
        internal Pj_Tmerc(String id, String desc)
        {
            this.id = id;
            this.desc = desc;
            pjConsts = new PJconsts();
            _InitPJconsts();
        }

        #region 方法 _InitPJconsts
        private void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }
        #endregion 方法 _InitPJconsts

        /// <summary>
        /// 装备投影参数
        /// </summary>
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts)
                pjConsts = new PJconsts();
            if (0 != pjConsts.es)
            {
                // If pj_enfn gives null, Proj returns null and en stays null.
                if (null == (en = ComFunc.pj_enfn(pjConsts.es)))
                    return null;
                ml0 = ComFunc.pj_mlfn(pjConsts.phi0, MyMath.Sin(pjConsts.phi0, ref pj_Error),
                                      MyMath.Cos(pjConsts.phi0, ref pj_Error), en);
                // For example, es = 0.00669438 gives esp of about 0.0067395.
                esp = pjConsts.es / (1.0 - pjConsts.es);
            }
            else
            {
                // With k0 = 1, esp is 1 and ml0 is 0.5, so s_forward's x becomes
                // 0.5·ln((1+b)/(1-b)).
                esp = pjConsts.k0;
                ml0 = .5 * esp;
            }
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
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
            // Longitudes outside ±HALFPI are rejected with error -14, and both coordinates are set
            // to positive infinity.
            if (lp.lam < -DataConst.HALFPI || lp.lam > DataConst.HALFPI)
            {
                xy.x = double.PositiveInfinity;
                xy.y = double.PositiveInfinity;
                pj_Error = -14;
                return xy;
            }

            double al, als, n, cosphi, sinphi, t;

            sinphi = MyMath.Sin(lp.phi, ref pj_Error);
            cosphi = MyMath.Cos(lp.phi, ref pj_Error);
            // Near the poles cosphi is about 0, so t is set to 0 there instead of dividing.
            if (MyMath.Abs(cosphi, ref pj_Error) > DataConst.EPS10)
                t = sinphi / cosphi;
            else
                t = 0;
            // From here on, t holds the squared tangent.
            t *= t;
            al = cosphi * lp.lam;
            als = al * al;
            // als is taken before this division, so it is the square of cosphi·lam alone.
            al /= MyMath.Sqrt(1.0 - pjConsts.es * sinphi * sinphi, ref pj_Error);
            n = esp * cosphi * cosphi;

            xy.x = pjConsts.k0 * al * (DataConst.FC1 +
                   (DataConst.FC3) * als * (1.0 - t + n + (DataConst.FC5) * als * (5.0 + t * (t - 18.0) + n * (14.0 - (58.0) * t)
                                + (DataConst.FC7) * als * (61 + t * (t * (179 - t) - 479.0)))));

            // y is k0 times (meridian distance at phi minus ml0, plus a series in als). A point at
            // phi0 on the central meridian therefore gets y = 0.
            xy.y = pjConsts.k0 * (ComFunc.pj_mlfn(lp.phi, sinphi, cosphi, en) - ml0 +
                   sinphi * al * lp.lam * (DataConst.FC2) * (1.0 + (DataConst.FC4) * als * (5 - t + n * (9.0 + 4.0 * n) +
                                 (DataConst.FC6) * als * (61.0 + t * (t - 58.0) + n * (270.0 - 330.0 * t)
                                    + (DataConst.FC8) * als * (1385.0 + t * (t * (543.0 - t) - 3111.0)))))
                        );
            return xy;
        }

        private XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();

            if (lp.lam < -DataConst.HALFPI || lp.lam > DataConst.HALFPI)
            {
                xy.x = double.PositiveInfinity;
                xy.y = double.PositiveInfinity;
                pj_Error = -14;
                return xy;
            }

            double b, cosphi;
            b = (cosphi = MyMath.Cos(lp.phi, ref pj_Error)) *
            MyMath.Sin(lp.lam, ref pj_Error);
            // A value of b within EPS10 of ±1 would make the logarithm diverge. In that case the
            // method sets error -20 and returns x and y still at 0.
            if (MyMath.Abs(MyMath.Abs(b, ref pj_Error) - 1.0, ref pj_Error) <= DataConst.EPS10)
            {
                pj_Error = -20;
                return xy;
            }

            xy.x = ml0 * MyMath.Log((1.0 + b) / (1.0 - b), ref pj_Error);
            // y temporarily holds the cosine term. A magnitude of 1 or more is clamped to an angle
            // of 0 when within EPS10 of 1; beyond that, the method fails with -20.
            if ((b = MyMath.Abs(xy.y = cosphi * MyMath.Cos(lp.lam, ref pj_Error) / MyMath.Sqrt(1.0 - b * b, ref pj_Error), ref pj_Error)) >= 1) 
            {

                if ((b - 1.0) > DataConst.EPS10)
                {
                    pj_Error = -20;
                    return xy;
                }
                xy.y = 0.0;
            }
            else
                xy.y = MyMath.Acos(xy.y, ref pj_Error);
            if (lp.phi < 0.0)
                xy.y = -xy.y;
            // phi0 is subtracted and the result is scaled by esp, which holds k0 on the sphere.
            xy.y = esp * (xy.y - pjConsts.phi0);
            return xy;
        }

        private LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            lp = new LP();
            // The footpoint latitude comes from inverting the meridian distance ml0 + y/k0.
            lp.phi = ComFunc.pj_inv_mlfn(ml0 + xy.y / (pjConsts.k0), pjConsts.es, en, ref pj_Error);
            // A footpoint at or past a pole is snapped to ±HALFPI by the sign of y, with lam set
            // to 0.
            if (MyMath.Abs(lp.phi, ref pj_Error) >= DataConst.HALFPI)
            {
                if (xy.y < 0.0) lp.phi = -DataConst.HALFPI;
                else lp.phi = DataConst.HALFPI;
                lp.lam = 0.0;
            }
            else
            {
                double b, con, cosphi, d, ds, sinphi, t;

                sinphi = MyMath.Sin(lp.phi, ref pj_Error);
                cosphi = MyMath.Cos(lp.phi, ref pj_Error);
                if (MyMath.Abs(cosphi, ref pj_Error) > DataConst.EPS10)
                    t = sinphi / cosphi;
                else
                    t = 0;
                b = esp * cosphi * cosphi;
                // con first takes the value 1 - es·sin²phi, and d is x scaled by sqrt(con)/k0.
                d = xy.x * MyMath.Sqrt(con = 1.0 - pjConsts.es * sinphi * sinphi, ref pj_Error) / (pjConsts.k0);
                // con becomes (1 - es·sin²phi)·tan(phi) for the latitude correction below, before
                // t is squared.
                con *= t;
                t *= t;
                ds = d * d;
                lp.phi = lp.phi - (con * ds / (1.0 - pjConsts.es)) * DataConst.FC2 * (1.0 - ds * DataConst.FC4
                      * (5.0 + t * (3.0 - 9.0 * b) + b * (1.0 - 4.0 * b) - ds * DataConst.FC6 * (61 + t * (90.0 - 252.0
                                    * b + 45 * t) + 46 * b - ds * DataConst.FC8 * (1385.0 + t * (3633.0 + t * (4095.0
                                   + 1574.0 * t)))))
                      );
                lp.lam = d * (DataConst.FC1 - ds * DataConst.FC3 * (1.0 + 2.0 * t + b - ds * DataConst.FC5 * (5.0 + t * (28.0 + 24.0
                             * t + 8.0 * b) + 6.0 * b - ds * DataConst.FC7 * (61.0 + t * (662.0 + t * (1320.0
                                    + 720.0 * t))))))/ cosphi;
            }
            return lp;
        }

        private LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            lp = new LP();
            double h, g;
            // h is e^(x/esp), so g is the hyperbolic sine of x/esp.
            h = MyMath.Exp(xy.x / esp, ref pj_Error);
            g = .5 * (h - 1.0 / h);
            // h is reused to hold the cosine of phi0 + y/esp.
            h = MyMath.Cos(pjConsts.phi0 + xy.y / esp, ref pj_Error);
            lp.phi = MyMath.Asin(MyMath.Sqrt((1.0 - h * h) / (1.0 + g * g), ref pj_Error), ref pj_Error);
            // The sign of the latitude is taken from y.
            if (xy.y < 0)
                lp.phi = -lp.phi;

            // When g and h are both zero, lam is set to 0 rather than calling Atan2 with both
            // arguments zero.
            if (g != 0 || h != 0)
                lp.lam = MyMath.Atan2(g, h, ref pj_Error);
            else
                lp.lam = 0;
            return lp;
        }
    }
    #endregion 投影类 Pj_Tmerc
}
