using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The simple conics of PROJ.4's sconics.c (Euler, Murdoch I and II, Tissot, Vitkovsky I), on
    /// a sphere. Each reads the standard parallels lat_1 and lat_2 through phi12 and sets n, rho_c
    /// and rho_0 in its own Proj; Fwd and Inv are shared. Parallels lie at rho = rho_c - phi,
    /// except where a projection overrides Rho and Phi (Murdoch II).
    /// </summary>
    internal abstract class Pj_Sconics : ProjType
    {
        internal double n;
        internal double rho_c;
        internal double rho_0;
        internal double sig;

        internal Pj_Sconics(string id, string desc)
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

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double rho = Rho(lp.phi, ref pj_Error);
            xy.x = rho * MyMath.Sin(lp.lam *= n, ref pj_Error);
            xy.y = rho_0 - rho * MyMath.Cos(lp.lam, ref pj_Error);
            return xy;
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
            lp.phi = Phi(rho, ref pj_Error);
            return lp;
        }

        /// <summary>
        /// Radius of the parallel phi: equally spaced parallels.
        /// </summary>
        internal virtual double Rho(double phi, ref int pj_Error)
        {
            return rho_c - phi;
        }

        /// <summary>
        /// Latitude of the parallel of radius rho; the inverse of Rho.
        /// </summary>
        internal virtual double Phi(double rho, ref int pj_Error)
        {
            return rho_c - rho;
        }

        /// <summary>
        /// Sets del to half the difference of the parallels and sig to their mean. False, with
        /// pj_Error -41 when either parallel is missing or -42 when they are equal or symmetric
        /// about the equator.
        /// </summary>
        internal bool phi12(PJconsts pjConsts, out double del, ref int pj_Error)
        {
            double p1, p2;
            del = 0.0;
            if (!ComFunc.GetParam(pjConsts.paras, "tlat_1", ref pj_Error).t ||
                !ComFunc.GetParam(pjConsts.paras, "tlat_2", ref pj_Error).t)
            {
                pj_Error = -41;
                return false;
            }
            p1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
            p2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
            del = 0.5 * (p2 - p1);
            sig = 0.5 * (p2 + p1);
            if (MyMath.Abs(del, ref pj_Error) < DataConst.EPS10 || MyMath.Abs(sig, ref pj_Error) < DataConst.EPS10)
            {
                pj_Error = -42;
                return false;
            }
            return true;
        }
    }
}
