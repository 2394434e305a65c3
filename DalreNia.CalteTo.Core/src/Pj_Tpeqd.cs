using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Two Point Equidistant, on a sphere: distances from the two control points (lat_1, lon_1)
    /// and (lat_2, lon_2) are true. Proj sets lam0 to the points' mean longitude; two equal points
    /// fail with -25.
    /// </summary>
    internal class Pj_Tpeqd : ProjType
    {
        internal double cp1, sp1, cp2, sp2, ccs, cs, sc, r2z0, z02, dlam2;
        internal double hz0, thz0, rhshz0, ca, sa, lp, lamc;

        internal Pj_Tpeqd(string id, string desc)
        {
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
            double lam_1, lam_2, phi_1, phi_2, A12, pp;

            phi_1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
            lam_1 = ComFunc.GetParam(pjConsts.paras, "rlon_1", ref pj_Error).f;
            phi_2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
            lam_2 = ComFunc.GetParam(pjConsts.paras, "rlon_2", ref pj_Error).f;
            if (phi_1 == phi_2 && lam_1 == lam_2)
            {
                pj_Error = -25;
                return null;
            }
            pjConsts.lam0 = ComFunc.Adjlon(0.5 * (lam_1 + lam_2), ref pj_Error);
            dlam2 = ComFunc.Adjlon(lam_2 - lam_1, ref pj_Error);
            cp1 = MyMath.Cos(phi_1, ref pj_Error);
            cp2 = MyMath.Cos(phi_2, ref pj_Error);
            sp1 = MyMath.Sin(phi_1, ref pj_Error);
            sp2 = MyMath.Sin(phi_2, ref pj_Error);
            cs = cp1 * sp2;
            sc = sp1 * cp2;
            ccs = cp1 * cp2 * MyMath.Sin(dlam2, ref pj_Error);
            // z02 is the angular distance between the control points; A12 the azimuth from the
            // first to the second.
            z02 = ComFunc.aacos(sp1 * sp2 + cp1 * cp2 * MyMath.Cos(dlam2, ref pj_Error), ref pj_Error);
            hz0 = 0.5 * z02;
            A12 = MyMath.Atan2(cp2 * MyMath.Sin(dlam2, ref pj_Error),
                cp1 * sp2 - sp1 * cp2 * MyMath.Cos(dlam2, ref pj_Error), ref pj_Error);
            // The pole of the great circle through both points, used by Inv to rotate back.
            ca = MyMath.Cos(pp = ComFunc.aasin(cp1 * MyMath.Sin(A12, ref pj_Error), ref pj_Error), ref pj_Error);
            sa = MyMath.Sin(pp, ref pj_Error);
            lp = ComFunc.Adjlon(MyMath.Atan2(cp1 * MyMath.Cos(A12, ref pj_Error), sp1, ref pj_Error) - hz0, ref pj_Error);
            dlam2 *= 0.5;
            lamc = DataConst.HALFPI - MyMath.Atan2(MyMath.Sin(A12, ref pj_Error) * sp1, MyMath.Cos(A12, ref pj_Error), ref pj_Error) - dlam2;
            thz0 = MyMath.Tan(hz0, ref pj_Error);
            rhshz0 = 0.5 / MyMath.Sin(hz0, ref pj_Error);
            r2z0 = 0.5 / z02;
            z02 *= z02;
            pjConsts.es = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double t, z1, z2, dl1, dl2, sp, cp;

            sp = MyMath.Sin(lp.phi, ref pj_Error);
            cp = MyMath.Cos(lp.phi, ref pj_Error);
            // z1 and z2: angular distances to the two control points.
            z1 = ComFunc.aacos(sp1 * sp + cp1 * cp * MyMath.Cos(dl1 = lp.lam + dlam2, ref pj_Error), ref pj_Error);
            z2 = ComFunc.aacos(sp2 * sp + cp2 * cp * MyMath.Cos(dl2 = lp.lam - dlam2, ref pj_Error), ref pj_Error);
            z1 *= z1;
            z2 *= z2;
            xy.x = r2z0 * (t = z1 - z2);
            t = z02 - t;
            xy.y = r2z0 * ComFunc.asqrt(4.0 * z02 * z2 - t * t, ref pj_Error);
            // The side of the base line follows from the sign of the triple product.
            if ((ccs * sp - cp * (cs * MyMath.Sin(dl1, ref pj_Error) - sc * MyMath.Sin(dl2, ref pj_Error))) < 0.0)
                xy.y = -xy.y;
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double cz1, cz2, s, d, cp, sp;

            cz1 = MyMath.Cos(MyMath.Hypot(xy.y, xy.x + hz0), ref pj_Error);
            cz2 = MyMath.Cos(MyMath.Hypot(xy.y, xy.x - hz0), ref pj_Error);
            s = cz1 + cz2;
            d = cz1 - cz2;
            lp.lam = -MyMath.Atan2(d, (s * thz0), ref pj_Error);
            lp.phi = ComFunc.aacos(MyMath.Hypot(thz0 * s, d) * rhshz0, ref pj_Error);
            if (xy.y < 0.0)
                lp.phi = -lp.phi;
            // lam and phi are now relative to the great circle through both points; rotate back.
            sp = MyMath.Sin(lp.phi, ref pj_Error);
            cp = MyMath.Cos(lp.phi, ref pj_Error);
            lp.phi = ComFunc.aasin(sa * sp + ca * cp * (s = MyMath.Cos(lp.lam -= this.lp, ref pj_Error)), ref pj_Error);
            lp.lam = MyMath.Atan2(cp * MyMath.Sin(lp.lam, ref pj_Error), sa * cp * s - ca * sp, ref pj_Error) + lamc;
            return lp;
        }
    }
}
