using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Eckert III, sphere only: straight parallels, elliptical meridians and a pole line half the
    /// equator's length. The form C_x, C_y, A, B is the one Wagner VI shares.
    /// </summary>
    internal class Pj_Eck3 : ProjType
    {
        internal double C_x;
        internal double C_y;
        internal double A;
        internal double B;

        internal Pj_Eck3(string id, string desc)
        {
            C_x = double.MinValue; C_y = double.MinValue;
            A = double.MinValue; B = double.MinValue;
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
            C_x = .42223820031577120149;
            C_y = .84447640063154240298;
            A = 1d;
            // B = 4 / pi^2, so the root reaches 0 at the poles.
            B = 0.4052847345693510857755;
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
            xy.y = C_y * lp.phi;
            xy.x = C_x * lp.lam * (A + ComFunc.asqrt(1d - B * lp.phi * lp.phi, ref pj_Error));
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            lp.phi = xy.y / C_y;
            lp.lam = xy.x / (C_x * (A + ComFunc.asqrt(1d - B * lp.phi * lp.phi, ref pj_Error)));
            return lp;
        }
    }
}
