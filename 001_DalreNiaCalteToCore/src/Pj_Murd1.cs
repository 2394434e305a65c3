namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Murdoch I conic on a sphere, set by the standard parallels lat_1 and lat_2 (both required).
    /// Setup forces a sphere by setting es to 0.
    /// </summary>
    internal class Pj_Murd1 : ProjType
    {
        internal double n;
        internal double rho_c;
        internal double rho_0;
        internal double sig;

        internal Pj_Murd1(string id, string desc)
        {
            // MinValue marks these as unset until Proj computes them.
            n = double.MinValue;
            rho_c = double.MinValue;
            rho_0 = double.MinValue;
            sig = double.MinValue;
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
            double del = 0;
            int ret;
            if ((ret = phi12(pjConsts, ref del, ref pj_Error)) != 0)
            {
                pj_Error = ret;
                return null;
            }
            // rho_c is the radius of the equator; parallels are equally spaced (rho = rho_c -
            // phi).
            rho_c = MyMath.Sin(del, ref pj_Error) / (del * MyMath.Tan(sig, ref pj_Error)) + sig;
            rho_0 = rho_c - pjConsts.phi0;
            n = MyMath.Sin(sig, ref pj_Error);
            pjConsts.es = 0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double rho;
            rho = MyMath.Hypot(xy.x, xy.y = rho_0 - xy.y);
            // A negative n flips the cone, so the signs are reversed to keep rho and atan2 in the
            // projection's orientation.
            if (n < 0.0)
            {
                rho = -rho;
                xy.x = -xy.x;
                xy.y = -xy.y;
            }
            lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error) / n;
            lp.phi = rho_c - rho;
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double rho = rho_c - lp.phi;
            xy.x = rho * MyMath.Sin(lp.lam *= n, ref pj_Error);
            xy.y = rho_0 - rho * MyMath.Cos(lp.lam, ref pj_Error);
            return xy;
        }

        /// <summary>
        /// Sets del to half the difference of the parallels and sig to their mean. Returns -41 when
        /// either parallel is missing, -42 when they are equal or symmetric about the equator.
        /// </summary>
        private int phi12(PJconsts pjConsts, ref double del, ref int pj_Error)
        {
            double p1, p2;
            if (!ComFunc.GetParam(pjConsts.paras, "tlat_1", ref pj_Error).t ||
                !ComFunc.GetParam(pjConsts.paras, "tlat_2", ref pj_Error).t)
                return -41;
            p1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
            p2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
            del = 0.5 * (p2 - p1);
            sig = 0.5 * (p2 + p1);
            return (MyMath.Abs(del, ref pj_Error) < DataConst.EPS10 || MyMath.Abs(sig, ref pj_Error) < DataConst.EPS10) ? -42 : 0;
        }
    }
}
