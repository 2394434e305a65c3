/*
 * Forward and inverse formulas for a projection whose x is longitude scaled by 0.5(1 + cos phi)
 * and whose y is 2(phi − tan(phi/2)). Proj only sets es to 0 and keeps no other state, so Fwd and
 * Inv use no prepared constants. Fact always throws.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    internal class Pj_Nell_h : ProjType
    {
        #region constructor

        internal Pj_Nell_h(string id, string desc)
        {
            this.id = id;
            this.desc = desc;

            this.pjConsts = new PJconsts();
            _InitPJconsts();
        }

        #endregion

        #region override private methods

        /// <summary>
        /// Initialize the PJconsts struct of projection type.
        /// </summary>
        private void _InitPJconsts()
        {
            this.pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        #endregion

        #region override public methods

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            pjConsts.es = 0;

            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw (new Exception("The method or operation is not implemented."));
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            lp = new LP();

            double V, c;
            // Inv solves phi − tan(phi/2) = y/2 by Newton steps, where the divisor 1 −
            // 0.5/cos²(phi/2) is the derivative of that expression.
            double p = 0.5 * xy.y;

            int i;
            for (i = DataConst.NITER9; i > 0; --i)
            {
                c = MyMath.Cos(0.5 * lp.phi, ref pj_Error);
                lp.phi -= V = (lp.phi - MyMath.Tan(lp.phi / 2, ref pj_Error) - p) / (1.0 - 0.5 / (c * c));
                if (MyMath.Abs(V, ref pj_Error) < DataConst.EPS07)
                {
                    break;
                }
            }
            // i reaches 0 only when all NITER9 steps ran without V dropping below EPS07. phi is
            // then clamped to ±HALFPI by the sign of p, where 1 + cos phi is 1, hence lam = 2x.
            if (i == 0)
            {
                if (p < 0)
                    lp.phi = -DataConst.HALFPI;
                else
                    lp.phi = DataConst.HALFPI;
                lp.lam = 2.0 * xy.x;
            }
            else
                lp.lam = 2.0 * xy.x / (1.0 + MyMath.Cos(lp.phi, ref pj_Error));
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            // Example: phi = 0 gives x = lam and y = 0. Inv then gets p = 0 and V = 0 on its first
            // step, so lam = 2x/2 = x.
            return new XY { x = 0.5 * lp.lam * (1.0 + MyMath.Cos(lp.phi, ref pj_Error)), y = 2.0 * (lp.phi - MyMath.Tan(0.5 * lp.phi, ref pj_Error)) };
        }

        #endregion
    }
}
