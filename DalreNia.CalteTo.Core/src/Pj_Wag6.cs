/*
 * Wagner VI on a sphere. Proj fixes the shape constants in instance fields, which hold
 * double.MinValue until then. Fwd and Inv use them in mirror-image formulas: y is scaled by C_y,
 * and x by C_x times a latitude-dependent root term.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Wagner VI
    /// </summary>
    internal class Pj_Wag6 : ProjType
    {

        internal double C_x;
        internal double C_y;
        internal double A;
        internal double B;

        internal Pj_Wag6(String id, String desc)
        {
            C_x = double.MinValue; C_y = double.MinValue;
            A = double.MinValue; B = double.MinValue;

            this.id = id;
            this.desc = desc;
            this.pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            this.pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        #region 实现抽象类 ProjType
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) 
                pjConsts = new PJconsts();

            // With A = 0, x = C_x·lam·asqrt(1 − B·phi²), and C_x and C_y share one value.
            this.C_x = this.C_y = 0.94745;
            this.A = 0.0;
            this.B = 0.30396355092701330;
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
            // Latitude is recovered first because the divisor for x depends on it. At phi = 0 the
            // root term is 1, so lam = x / C_x.
            lp.phi = xy.y / this.C_y;
            lp.lam = xy.x / (this.C_x * (this.A + ComFunc.asqrt(1.0 - this.B * lp.phi * lp.phi ,ref pj_Error)));
          
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            xy.y = this.C_y * lp.phi;
            // At phi = 0 this gives x = C_x·lam and y = 0.
            xy.x = this.C_x * lp.lam * (this.A + ComFunc.asqrt(1.0 - this.B * lp.phi * lp.phi, ref pj_Error));

            return xy;
        }
        #endregion  

    }
}
