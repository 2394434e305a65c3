/*
 * Perspective conic projection on a sphere. Proj must run first: it reads two standard latitudes
 * through phi12, derives n, c1, c2 and rho_0, and stores them in this instance's fields. Fwd and
 * Inv then read those fields. Until Proj succeeds, the fields hold double.MinValue. Fwd and Inv
 * also overwrite part of the LP or XY object they are given.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    //Perspective conic
    internal class Pj_Pconic : ProjType
    {
        /// <summary>
        /// Set by Proj: n = sin(sig), c1 = 1/tan(sig), c2 = cosine of the half-difference of the
        /// standard latitudes, rho_0 = radius at phi0, sig = mean standard latitude.
        /// </summary>
        internal double n;
        internal double rho_c;
        internal double rho_0;
        internal double sig;
        internal double c1;
        internal double c2;

        internal Pj_Pconic(String id, String desc)
        {
            this.n = double.MinValue; this.rho_c = double.MinValue; this.rho_0 = double.MinValue; this.sig = double.MinValue;
            this.c1 = double.MinValue; this.c2 = double.MinValue;

            this.id = id;
            this.desc = desc;

            this.pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            this.pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        #region 实现抽象类
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            
            // The one-slot array lets phi12 hand back the half-difference next to its error code.
            double[] del = new double[1];
            int _err;

            if (0 != (_err = this.phi12(pjConsts, del, ref pj_Error)))
            {
                pj_Error = _err;
                return null;
            }
            double del0 = del[0];

            this.n = MyMath.Sin(this.sig, ref pj_Error);
            this.c2 = MyMath.Cos(del0, ref pj_Error);
            this.c1 = 1.0 / MyMath.Tan(this.sig, ref pj_Error);
            // del0 is reused here as phi0 − sig, after c2 has already taken the cosine of the
            // half-difference. If that offset comes within EPS10 of π/2, the tangent below would
            // be unbounded, so -43 is set and null returned.
            if (MyMath.Abs(del0 = pjConsts.phi0 - this.sig, ref pj_Error) - DataConst.EPS10 >= DataConst.HALFPI)
            {
                pj_Error = -43;
                return null;
            }
            this.rho_0 = this.c2 * (this.c1 - MyMath.Tan(del0, ref pj_Error));
            pjConsts.es = 0.0;

            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();

            // The caller's xy.y is replaced by its offset from the origin radius rho_0.
            xy.y = this.rho_0 - xy.y;
            double r;
            double _rho = xy.x * xy.x + xy.y * xy.y;
            r = MyMath.Sqrt(_rho, ref pj_Error);

            // When n is negative, the radius and both coordinates are negated so that atan2 and
            // the latitude formula see the mirrored cone.
            if (this.n < 0.0) { r = -r; xy.x = -xy.x; xy.y = -xy.y; }
            lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error) / this.n;
            lp.phi = MyMath.Atan(this.c1 - r / this.c2, ref pj_Error) + this.sig;

            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double rho;

            rho = this.c2 * (this.c1 - MyMath.Tan(lp.phi - this.sig, ref pj_Error));
            // The caller's lp.lam is overwritten with n·lam before the sine and cosine use it.
            xy.x = rho * MyMath.Sin(lp.lam = lp.lam * this.n, ref pj_Error);
            xy.y = this.rho_0 - rho * MyMath.Cos(lp.lam, ref pj_Error);

            return xy;
        }

        #endregion

        private int phi12(PJconsts pjConsts, double[] del, ref int pj_Error)
        {

            double lat_1, lat_2;
            int err = 0;

            // A zero .i on either t-prefixed lookup gives -41 without reading the latitude values.
            if (0 == ComFunc.GetParam(pjConsts.paras, "tlat_1", ref pj_Error).i ||
                   0 == ComFunc.GetParam(pjConsts.paras, "tlat_2", ref pj_Error).i)
            {
                err = -41;
            }
            else
            {
                lat_1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
                lat_2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
                // Example: lat_1 = 0.2 and lat_2 = 0.6 give del = 0.2 and sig = 0.4. Equal
                // latitudes (del ≈ 0) or latitudes symmetric about the equator (sig ≈ 0) give -42.
                del[0] = .5 * (lat_2 - lat_1);
                this.sig = 0.5 * (lat_2 + lat_1);
                err = MyMath.Abs(del[0], ref pj_Error) < DataConst.EPS10 || MyMath.Abs(this.sig, ref pj_Error) < DataConst.EPS10 ? -42 : 0;
            }
            return err;
        }

    }
}
