/*
 * Proj has to run before Fwd or Inv, because it fills en, s0 and the A, B, C and D coefficients
 * from phi0 and es, and both of the other methods only read those fields. Fwd turns a point into a
 * meridian distance measured from phi0 (s) and a longitude scaled by the parallel's radius (al),
 * evaluates the two series, and multiplies the result by k0. Inv divides by k0 and uses the C and
 * D series to get back al and s. It then adds s0, inverts the meridian distance to find phi, and
 * recovers lam from al.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Roussilhe oblique stereographic, ellipsoid only. Fwd and Inv are power series in the
    /// meridian distance from phi0 and the reduced longitude, with the coefficients A*, B*, C*
    /// and D* that Proj derives from phi0.
    /// </summary>
    internal class Pj_Rouss : ProjType
    {
        /// <summary>
        /// Meridian distance from the equator to phi0. Fwd subtracts it and Inv adds it back; it
        /// stays double.MinValue until Proj runs.
        /// </summary>
        internal double s0;
        internal double A1, A2, A3, A4, A5, A6;
        internal double B1, B2, B3, B4, B5, B6, B7, B8;
        internal double C1, C2, C3, C4, C5, C6, C7, C8;
        internal double D1, D2, D3, D4, D5, D6, D7, D8, D9, D10, D11;
        /// <summary>
        /// Meridian-distance coefficients for this es, produced by pj_enfn and read by pj_mlfn and
        /// pj_inv_mlfn. They stay null until Proj succeeds.
        /// </summary>
        internal double[] en;

        internal Pj_Rouss(string id, string desc)
        {
            s0 = double.MinValue;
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
            double N0, es2, t, t2, R_R0_2, R_R0_4;

            // If pj_enfn returns null, Proj returns null and sets no coefficient at all.
            if (null == (en = ComFunc.pj_enfn(pjConsts.es)))
                return null;
            // For now es2 holds sin(phi0), and it is passed to pj_mlfn as the sine before being
            // reused.
            es2 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
            s0 = ComFunc.pj_mlfn(pjConsts.phi0, es2, MyMath.Cos(pjConsts.phi0, ref pj_Error), en);
            // es2 becomes es * sin^2(phi0), and t = 1 - es2.
            t = 1.0 - (es2 = pjConsts.es * es2 * es2);
            N0 = 1.0 / MyMath.Sqrt(t, ref pj_Error);
            // On a sphere (es = 0) this gives t = 1, N0 = 1, R_R0_2 = 1 and R_R0_4 = 1, which
            // leaves only the tan(phi0) terms.
            R_R0_2 = t * t / pjConsts.one_es;
            R_R0_4 = R_R0_2 * R_R0_2;
            t = MyMath.Tan(pjConsts.phi0, ref pj_Error);
            t2 = t * t;
            // C1 shares A1's value and C2 shares A2's, so Inv's series reuses them. With es = 0
            // and phi0 = 0, t2 = 0, which gives A1 = C1 = 0.25 and A2 = C2 = -1/12.
            C1 = A1 = R_R0_2 / 4.0;
            C2 = A2 = R_R0_2 * (2 * t2 - 1.0 - 2.0 * es2) / 12.0;
            A3 = R_R0_2 * t * (1.0 + 4.0 * t2) / (12.0 * N0);
            A4 = R_R0_4 / 24.0;
            A5 = R_R0_4 * (-1.0 + t2 * (11.0 + 12.0 * t2)) / 24.0;
            A6 = R_R0_4 * (-2.0 + t2 * (11.0 - 2.0 * t2)) / 240.0;
            B1 = t / (2.0 * N0);
            B2 = R_R0_2 / 12.0;
            B3 = R_R0_2 * (1.0 + 2.0 * t2 - 2.0 * es2) / 4.0;
            B4 = R_R0_2 * t * (2.0 - t2) / (24.0 * N0);
            B5 = R_R0_2 * t * (5.0 + 4.0 * t2) / (8.0 * N0);
            B6 = R_R0_4 * (-2.0 + t2 * (-5.0 + 6.0 * t2)) / 48.0;
            B7 = R_R0_4 * (5.0 + t2 * (19.0 + 12.0 * t2)) / 24.0;
            B8 = R_R0_4 / 120.0;
            C3 = R_R0_2 * t * (1.0 + t2) / (3.0 * N0);
            C4 = R_R0_4 * (-3.0 + t2 * (34.0 + 22.0 * t2)) / 240.0;
            C5 = R_R0_4 * (4.0 + t2 * (13.0 + 12.0 * t2)) / 24.0;
            C6 = R_R0_4 / 16.0;
            C7 = R_R0_4 * t * (11.0 + t2 * (33.0 + t2 * 16.0)) / (48.0 * N0);
            C8 = R_R0_4 * t * (1.0 + t2 * 4.0) / (36.0 * N0);
            // D1 and D2 equal B1 and B2; when phi0 = 0, t = 0, so B1 = D1 = 0.
            D1 = t / (2.0 * N0);
            D2 = R_R0_2 / 12.0;
            D3 = R_R0_2 * (2 * t2 + 1.0 - 2.0 * es2) / 4.0;
            D4 = R_R0_2 * t * (1.0 + t2) / (8.0 * N0);
            D5 = R_R0_2 * t * (1.0 + t2 * 2.0) / (4.0 * N0);
            D6 = R_R0_4 * (1.0 + t2 * (6.0 + t2 * 6.0)) / 16.0;
            D7 = R_R0_4 * t2 * (3.0 + t2 * 4.0) / 8.0;
            D8 = R_R0_4 / 80.0;
            D9 = R_R0_4 * t * (-21.0 + t2 * (178.0 - t2 * 324.0)) / 720.0;
            D10 = R_R0_4 * t * (29.0 + t2 * (86.0 + t2 * 48.0)) / (96.0 * N0);
            D11 = R_R0_4 * t * (37.0 + t2 * 44.0) / (96.0 * N0);
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double s, al, cp, sp, al2, s2;

            cp = MyMath.Cos(lp.phi, ref pj_Error);
            sp = MyMath.Sin(lp.phi, ref pj_Error);
            // s is the meridian distance from phi0; al the longitude times the parallel's radius.
            s = ComFunc.pj_mlfn(lp.phi, sp, cp, en) - s0;
            s2 = s * s;
            al = lp.lam * cp / MyMath.Sqrt(1.0 - pjConsts.es * sp * sp, ref pj_Error);
            al2 = al * al;
            // x contains only odd powers of al, so it flips sign with the longitude.
            xy.x = pjConsts.k0 * al * (1.0 + s2 * (A1 + s2 * A4) - al2 * (A2 + s * A3 + s2 * A5
                        + al2 * A6));
            xy.y = pjConsts.k0 * (al2 * (B1 + al2 * B4) +
                s * (1.0 + al2 * (B3 - al2 * B6) + s2 * (B2 + s2 * B8) +
                s * al2 * (B5 + s * B7)));
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            // Dividing by k0 here undoes the k0 factor applied in Fwd.
            double s, al, x = xy.x / pjConsts.k0, y = xy.y / pjConsts.k0, x2, y2;

            x2 = x * x;
            y2 = y * y;
            al = x * (1.0 - C1 * y2 + x2 * (C2 + C3 * y - C4 * x2 + C5 * y2 - C7 * x2 * y)
                + y2 * (C6 * y2 - C8 * x2 * y));
            // Adding s0 back gives pj_inv_mlfn the distance from the equator that it expects.
            s = s0 + y * (1.0 + y2 * (-D2 + D8 * y2)) +
                x2 * (-D1 + y * (-D3 + y * (-D5 + y * (-D7 + y * D11))) +
                x2 * (D4 + y * (D6 + y * D10) - x2 * D9));
            lp.phi = ComFunc.pj_inv_mlfn(s, pjConsts.es, en, ref pj_Error);
            s = MyMath.Sin(lp.phi, ref pj_Error);
            // This reverses Fwd's al = lam * cos(phi) / sqrt(1 - es sin^2 phi); close to a pole
            // the cosine approaches zero.
            lp.lam = al * MyMath.Sqrt(1.0 - pjConsts.es * s * s, ref pj_Error) / MyMath.Cos(lp.phi, ref pj_Error);
            return lp;
        }
    }
}
