using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Vitkovsky I conic, on a sphere. n and the radii come from the two standard parallels lat_1
    /// and lat_2, as in PROJ.4's simple conics. Without both parallels Proj fails with -41; equal
    /// parallels, or a mean parallel on the equator, fail with -42.
    /// </summary>
    internal class Pj_Vitk1 : ProjType
    {
        internal double n;
        internal double rho_c;
        internal double rho_0;
        internal double sig;

        internal Pj_Vitk1(String id, String desc)
        {
            this.n = double.MinValue; this.rho_c = double.MinValue; this.rho_0 = double.MinValue; this.sig = double.MinValue;

            this.id = id;
            this.desc = desc;

            this.pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            this.pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();

            double del, cs;
            int _err;

            if (0 != (_err = this.phi12(pjConsts, out del, ref pj_Error)))
            {
                pj_Error = _err;
                return null;
            }
            // Equidistant along the meridians: rho grows linearly with the distance from rho_c.
            this.n = (cs = MyMath.Tan(del, ref pj_Error)) * MyMath.Sin(this.sig, ref pj_Error) / del;
            this.rho_c = del / (cs * MyMath.Tan(this.sig, ref pj_Error)) + this.sig;
            this.rho_0 = this.rho_c - pjConsts.phi0;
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
            double rho;

            rho = MyMath.Hypot(xy.x, xy.y = this.rho_0 - xy.y);
            // When n < 0, rho and both coordinates are negated so that atan2 measures from the
            // cone's own axis.
            if (this.n < 0.0) { rho = -rho; xy.x = -xy.x; xy.y = -xy.y; }
            lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error) / this.n;
            lp.phi = this.rho_c - rho;

            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double rho;

            rho = this.rho_c - lp.phi;
            xy.x = rho * MyMath.Sin(lp.lam *= this.n, ref pj_Error);
            xy.y = this.rho_0 - rho * MyMath.Cos(lp.lam, ref pj_Error);

            return xy;
        }

        /// <summary>
        /// Reads lat_1 and lat_2: sig is their mean and del half their difference.
        /// </summary>
        private int phi12(PJconsts pjConsts, out double del, ref int pj_Error)
        {
            double lat_1, lat_2;
            int err = 0;

            del = 0.0;
            if (0 == ComFunc.GetParam(pjConsts.paras, "tlat_1", ref pj_Error).i ||
                   0 == ComFunc.GetParam(pjConsts.paras, "tlat_2", ref pj_Error).i)
            {
                err = -41;
            }
            else
            {
                lat_1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
                lat_2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
                del = .5 * (lat_2 - lat_1);
                this.sig = 0.5 * (lat_2 + lat_1);
                err = MyMath.Abs(del, ref pj_Error) < DataConst.EPS10 || MyMath.Abs(this.sig, ref pj_Error) < DataConst.EPS10 ? -42 : 0;
            }
            return err;
        }
    }
}
