using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Euler's simple conic, sphere only. lat_1 and lat_2 are both required (-41 if either is
    /// missing); equal parallels, or parallels symmetric about the equator, fail with -42.
    /// </summary>
    internal class Pj_Euler : ProjType
    {
        internal double n;
        internal double rho_c;
        internal double rho_0;
        internal double sig;

        internal Pj_Euler(string id, string desc)
        {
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
            double[] del = new double[2];
            int ret;
            if (0 != (ret = phi12(pjConsts, del, ref pj_Error)))
            {
                pj_Error = ret;
                return null;
            }
            // del[1] is half the spread of the parallels and sig their mean.
            n = MyMath.Sin(sig, ref pj_Error) * MyMath.Sin(del[1], ref pj_Error) / del[1];
            del[1] *= 0.5;
            rho_c = del[1] / (MyMath.Tan(del[1], ref pj_Error) * MyMath.Tan(sig, ref pj_Error)) + sig;
            rho_0 = rho_c - pjConsts.phi0;
            pjConsts.es = 0d;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double rho = rho_c - lp.phi;
            xy.x = rho * MyMath.Sin(lp.lam *= n, ref pj_Error);
            xy.y = rho_0 - rho * MyMath.Cos(lp.lam, ref pj_Error);
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double rho;
            rho = MyMath.Hypot(xy.x, xy.y = rho_0 - xy.y);
            if (n < 0d)
            {
                rho = -rho;
                xy.x = -xy.x;
                xy.y = -xy.y;
            }
            lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error) / n;
            lp.phi = rho_c - rho;
            return lp;
        }

        private int phi12(PJconsts pjConsts, double[] del, ref int pj_Error)
        {
            double p1, p2;
            if ((ComFunc.GetParam(pjConsts.paras, "tlat_1", ref pj_Error).i == 0) ||
                (0 == ComFunc.GetParam(pjConsts.paras, "tlat_2", ref pj_Error).i))
                return -41;
            p1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
            p2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
            del[1] = 0.5 * (p2 - p1);
            sig = 0.5 * (p2 + p1);
            if ((MyMath.Abs(del[1], ref pj_Error) < DataConst.EPS10) || (MyMath.Abs(sig, ref pj_Error) < DataConst.EPS10))
                return -42;
            return 0;
        }
    }
}
