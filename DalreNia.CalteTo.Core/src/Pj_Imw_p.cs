namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// International Map of the World Polyconic, for one sheet bounded by the parallels lat_1 and
    /// lat_2 (both required). lon_1 is the meridian of true scale; without it the sheet's mean
    /// latitude picks 2, 4 or 8 degrees. Ellipsoid.
    /// </summary>
    internal class Pj_Imw_p : ProjType
    {
        private static readonly double TOL = 1e-10;
        private static readonly double EPS = 1e-10;

        internal double P;
        internal double Pp;
        internal double Q;
        internal double Qp;
        internal double R_1;
        internal double R_2;
        internal double sphi_1;
        internal double sphi_2;
        internal double C2;
        internal double phi_1;
        internal double phi_2;
        internal double lam_1;
        internal double[] en;
        /// <summary>
        /// 0 when both parallels are off the equator, 1 when phi_1 is on it, -1 when phi_2 is.
        /// </summary>
        internal int mode;

        internal Pj_Imw_p(string id, string desc)
        {
            P = double.MinValue;
            Pp = double.MinValue;
            Q = double.MinValue;
            Qp = double.MinValue;
            R_1 = double.MinValue;
            R_2 = double.MinValue;
            sphi_1 = double.MinValue;
            sphi_2 = double.MinValue;
            C2 = double.MinValue;
            phi_1 = double.MinValue;
            phi_2 = double.MinValue;
            lam_1 = double.MinValue;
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
            double del = 0, sig = 0, s, t, x1, x2, T2, y1, m1, m2, y2;
            int i;
            en = ComFunc.pj_enfn(pjConsts.es);
            if ((i = phi12(pjConsts, ref del, ref sig, ref pj_Error)) != 0)
            {
                pj_Error = i;
                return null;
            }
            // phi_1 is made the southern parallel.
            if (phi_2 < phi_1)
            {
                del = phi_1;
                phi_1 = phi_2;
                phi_2 = del;
            }
            if (ComFunc.GetParam(pjConsts.paras, "tlon_1", ref pj_Error).t)
                lam_1 = ComFunc.GetParam(pjConsts.paras, "rlon_1", ref pj_Error).f;
            else
            {
                // The meridians of true scale used on the published sheets.
                sig = MyMath.Abs(sig * DataConst.RAD_TO_DEG, ref pj_Error);
                if (sig <= 60) sig = 2.0;
                else if (sig <= 76) sig = 4.0;
                else sig = 8.0;
                lam_1 = sig * DataConst.DEG_TO_RAD;
            }
            mode = 0;
            if (phi_1 != 0.0)
                xy(pjConsts, phi_1, out x1, out y1, out sphi_1, out R_1, ref pj_Error);
            else
            {
                mode = 1;
                sphi_1 = 0.0;
                y1 = 0.0;
                x1 = lam_1;
            }
            if (phi_2 != 0.0)
                xy(pjConsts, phi_2, out x2, out T2, out sphi_2, out R_2, ref pj_Error);
            else
            {
                mode = -1;
                sphi_2 = 0.0;
                T2 = 0.0;
                x2 = lam_1;
            }
            m1 = ComFunc.pj_mlfn(phi_1, sphi_1, MyMath.Cos(phi_1, ref pj_Error), en);
            m2 = ComFunc.pj_mlfn(phi_2, sphi_2, MyMath.Cos(phi_2, ref pj_Error), en);
            t = m2 - m1;
            s = x2 - x1;
            y2 = MyMath.Sqrt(t * t - s * s, ref pj_Error) + y1;
            C2 = y2 - T2;
            t = 1.0 / t;
            P = (m2 * y1 - m1 * y2) * t;
            Q = (y2 - y1) * t;
            Pp = (m2 * x1 - m1 * x2) * t;
            Qp = (x2 - x1) * t;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            XY t;
            double yc = 0;
            int i = 1000;
            // Secant-like iteration: latitude is interpolated between phi_1 and the last guess,
            // longitude rescaled by the ratio of x values, until the forward matches.
            lp.phi = phi_2;
            lp.lam = xy.x / MyMath.Cos(lp.phi, ref pj_Error);
            do
            {
                t = loc_for(lp, pjConsts, ref yc, ref pj_Error);
                lp.phi = ((lp.phi - phi_1) * (xy.y - yc) / (t.y - yc)) + phi_1;
                lp.lam = lp.lam * xy.x / t.x;
            } while (--i > 0 && (MyMath.Abs(t.x - xy.x, ref pj_Error) > TOL || MyMath.Abs(t.y - xy.y, ref pj_Error) > TOL));
            if (0 == i)
            {
                lp.lam = lp.phi = double.PositiveInfinity;
                pj_Error = -20;
            }
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            double yc = 0;
            return loc_for(lp, pjConsts, ref yc, ref pj_Error);
        }

        /// <summary>
        /// Forward for one point. yc returns the y of the point's longitude on the southern
        /// parallel's arc, which the inverse needs.
        /// </summary>
        private XY loc_for(LP lp, PJconsts pjConsts, ref double yc, ref int pj_Error)
        {
            XY xy = new XY();
            if (lp.phi == 0.0)
            {
                xy.x = lp.lam;
                xy.y = 0.0;
            }
            else
            {
                double xa, ya, xb, yb, xc, D, B, m, sp, t, R, C;
                sp = MyMath.Sin(lp.phi, ref pj_Error);
                m = ComFunc.pj_mlfn(lp.phi, sp, MyMath.Cos(lp.phi, ref pj_Error), en);
                xa = Pp + Qp * m;
                ya = P + Q * m;
                R = 1.0 / (MyMath.Tan(lp.phi, ref pj_Error) * MyMath.Sqrt(1.0 - pjConsts.es * sp * sp, ref pj_Error));
                C = MyMath.Sqrt(R * R - xa * xa, ref pj_Error);
                if (lp.phi < 0.0) C = -C;
                C += ya - R;
                if (mode < 0)
                {
                    xb = lp.lam;
                    yb = C2;
                }
                else
                {
                    t = lp.lam * sphi_2;
                    xb = R_2 * MyMath.Sin(t, ref pj_Error);
                    yb = C2 + R_2 * (1.0 - MyMath.Cos(t, ref pj_Error));
                }
                if (mode > 0)
                {
                    xc = lp.lam;
                    yc = 0.0;
                }
                else
                {
                    t = lp.lam * sphi_1;
                    xc = R_1 * MyMath.Sin(t, ref pj_Error);
                    yc = R_1 * (1.0 - MyMath.Cos(t, ref pj_Error));
                }
                // The point is where the line through the two bounding-parallel points of its
                // meridian meets the circle of its own parallel.
                D = (xb - xc) / (yb - yc);
                B = xc + D * (C + R - yc);
                xy.x = D * MyMath.Sqrt(R * R * (1 + D * D) - B * B, ref pj_Error);
                if (lp.phi > 0) xy.x = -xy.x;
                xy.x = (B + xy.x) / (1.0 + D * D);
                xy.y = MyMath.Sqrt(R * R - xy.x * xy.x, ref pj_Error);
                if (lp.phi > 0) xy.y = -xy.y;
                xy.y += C + R;
            }
            return xy;
        }

        /// <summary>
        /// Reads both parallels; -41 when either is missing, -42 when they are equal or symmetric
        /// about the equator.
        /// </summary>
        private int phi12(PJconsts pjConsts, ref double del, ref double sig, ref int pj_Error)
        {
            if (!ComFunc.GetParam(pjConsts.paras, "tlat_1", ref pj_Error).t ||
                !ComFunc.GetParam(pjConsts.paras, "tlat_2", ref pj_Error).t)
                return -41;
            phi_1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
            phi_2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
            del = 0.5 * (phi_2 - phi_1);
            sig = 0.5 * (phi_2 + phi_1);
            return (MyMath.Abs(del, ref pj_Error) < EPS || MyMath.Abs(sig, ref pj_Error) < EPS) ? -42 : 0;
        }

        /// <summary>
        /// Position of the point at longitude lam_1 on the circle of parallel phi, with its radius R
        /// and sine sp.
        /// </summary>
        private void xy(PJconsts pjConsts, double phi, out double x, out double y, out double sp, out double R, ref int pj_Error)
        {
            double F;
            sp = MyMath.Sin(phi, ref pj_Error);
            R = 1.0 / (MyMath.Tan(phi, ref pj_Error) * MyMath.Sqrt(1.0 - pjConsts.es * sp * sp, ref pj_Error));
            F = lam_1 * sp;
            y = R * (1 - MyMath.Cos(F, ref pj_Error));
            x = R * MyMath.Sin(F, ref pj_Error);
        }
    }
}
