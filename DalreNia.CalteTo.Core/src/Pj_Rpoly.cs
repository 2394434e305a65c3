using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Rectangular Polyconic, on a sphere; forward only, as in PROJ.4. Meridians cross the
    /// parallels at right angles; lat_ts, when nonzero, is the latitude of true scale.
    /// </summary>
    internal class Pj_Rpoly : ProjType
    {
        internal double phi1;
        internal double fxa;
        internal double fxb;
        internal int mode;

        private const double EPS = 1e-9;

        internal Pj_Rpoly(string id, string desc)
        {
            phi1 = double.MinValue;
            fxa = double.MinValue;
            fxb = double.MinValue;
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
            // mode is 1 when a true-scale latitude away from the equator is given.
            if ((mode = (phi1 = MyMath.Abs(ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f, ref pj_Error)) > EPS ? 1 : 0) != 0)
            {
                fxb = 0.5 * MyMath.Sin(phi1, ref pj_Error);
                fxa = 0.5 / fxb;
            }
            pjConsts.es = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double fa;

            if (0 != mode)
                fa = MyMath.Tan(lp.lam * fxb, ref pj_Error) * fxa;
            else
                fa = 0.5 * lp.lam;
            // The equator is straight; elsewhere the parallel is an arc of radius cot(phi).
            if (MyMath.Abs(lp.phi, ref pj_Error) < EPS)
            {
                xy.x = fa + fa;
                xy.y = -pjConsts.phi0;
            }
            else
            {
                xy.y = 1.0 / MyMath.Tan(lp.phi, ref pj_Error);
                xy.x = MyMath.Sin(fa = 2.0 * MyMath.Atan(fa * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error), ref pj_Error) * xy.y;
                xy.y = lp.phi - pjConsts.phi0 + (1.0 - MyMath.Cos(fa, ref pj_Error)) * xy.y;
            }
            return xy;
        }
    }
}
