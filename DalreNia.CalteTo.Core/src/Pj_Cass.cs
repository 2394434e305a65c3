using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Cassini (Cassini-Soldner), sphere and ellipsoid: a transverse equidistant cylindrical. The
    /// ellipsoid uses the usual series in the distance from the central meridian, so it holds only
    /// a few degrees either side of it. k0 is not applied.
    /// </summary>
    internal class Pj_Cass : ProjType
    {
        internal double m0;
        internal double[] en;

        internal Pj_Cass(string id, string desc)
        {
            m0 = double.MinValue;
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
            if (0d != pjConsts.es)
            {
                if (null == (en = ComFunc.pj_enfn(pjConsts.es))) return null;
                // Meridian distance of the origin latitude.
                m0 = ComFunc.pj_mlfn(pjConsts.phi0, MyMath.Sin(pjConsts.phi0, ref pj_Error), MyMath.Cos(pjConsts.phi0, ref pj_Error), en);
            }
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

        private XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double n, c, tn, t, a1, a2;

            xy.y = ComFunc.pj_mlfn(lp.phi, n = MyMath.Sin(lp.phi, ref pj_Error), c = MyMath.Cos(lp.phi, ref pj_Error), en);
            // n becomes the prime-vertical radius N, c the term e'^2 cos^2(phi), t tan^2(phi) and
            // a1 the longitude scaled to the parallel.
            n = 1d / MyMath.Sqrt(1d - pjConsts.es * n * n, ref pj_Error);
            tn = MyMath.Tan(lp.phi, ref pj_Error);
            t = tn * tn;
            a1 = lp.lam * c;
            c *= pjConsts.es * c / (1d - pjConsts.es);
            a2 = a1 * a1;
            // x = N [A - T A^3 / 6 - (8 - T + 8C) T A^5 / 120], as Snyder gives it.
            xy.x = n * a1 * (1d - a2 * t * (DataConst.C1 + (8d - t + 8d * c) * a2 * DataConst.C2));
            xy.y -= m0 - n * tn * a2 * (.5 + (5d - t + 6d * c) * a2 * DataConst.C3);
            return xy;
        }

        private XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            xy.x = MyMath.Asin(MyMath.Cos(lp.phi, ref pj_Error) * MyMath.Sin(lp.lam, ref pj_Error), ref pj_Error);
            xy.y = MyMath.Atan2(MyMath.Tan(lp.phi, ref pj_Error), MyMath.Cos(lp.lam, ref pj_Error), ref pj_Error) - pjConsts.phi0;
            return xy;
        }

        private LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double ph1, tn, t, n, r, dd, d2;

            // Footpoint latitude, then the series back from it.
            ph1 = ComFunc.pj_inv_mlfn(m0 + xy.y, pjConsts.es, en, ref pj_Error);
            tn = MyMath.Tan(ph1, ref pj_Error);
            t = tn * tn;
            n = MyMath.Sin(ph1, ref pj_Error);
            r = 1d / (1d - pjConsts.es * n * n);
            n = MyMath.Sqrt(r, ref pj_Error);
            r *= (1d - pjConsts.es) * n;
            dd = xy.x / n;
            d2 = dd * dd;
            lp.phi = ph1 - (n * tn / r) * d2 * (.5 - (1d + 3d * t) * d2 * DataConst.C3);
            lp.lam = dd * (1d + t * d2 * (-DataConst.C4 + (1d + 3d * t) * d2 * DataConst.C5)) / MyMath.Cos(ph1, ref pj_Error);
            return lp;
        }

        private LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double dd;
            lp.phi = MyMath.Asin(MyMath.Sin(dd = xy.y + pjConsts.phi0, ref pj_Error) * MyMath.Cos(xy.x, ref pj_Error), ref pj_Error);
            lp.lam = MyMath.Atan2(MyMath.Tan(xy.x, ref pj_Error), MyMath.Cos(dd, ref pj_Error), ref pj_Error);
            return lp;
        }
    }
}
