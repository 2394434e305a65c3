using System;

namespace DalreNia.CalteTo.Core
{
    internal class Pj_Urmfps : ProjType
    {
        #region properties

        internal double n;
        internal double C_y;

        #endregion

        #region constructor

        internal Pj_Urmfps(string id, string desc)
        {
            // Both stay MinValue until Proj succeeds, so Fwd and Inv need Proj first.
            n = double.MinValue;
            C_y = double.MinValue;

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

        /// <summary>
        /// Calculate and set the parameters for the projection.
        /// </summary>
        /// <param name="pjConsts">The PJconsts instance contains the parameters to setup.</param>
        /// <param name="pj_Error">carry the variable of failure information when the function return null.</param>
        /// <returns>Return null if found failure in the process and carry the failure information by the
        /// variable of pj_Error</returns>
        internal override PJconsts Proj(
            PJconsts pjConsts,
            ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();

            // "tn" tells whether "dn" was given; without it, or with n outside (0, 1], error -40
            // is set and null returned.
            if (0 != ComFunc.GetParam(pjConsts.paras, "tn", ref pj_Error).i)
            {
                n = ComFunc.GetParam(pjConsts.paras, "dn", ref pj_Error).f;
                // n > 0 keeps the division for C_y finite, and n <= 1 keeps n*sin(phi) within [-1,
                // 1] for aasin.
                if (n <= 0.0 || n > 1.0)
                {
                    pj_Error = -40;
                    return null;
                }
            }
            else
            {
                pj_Error = -40;
                return null;
            }

            // A smaller n stretches y; n = 0.5 doubles the constant.
            C_y = DataConst.Cy_Urmfps / n;
            pjConsts.es = 0.0;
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

            // y is scaled back to the auxiliary angle before both sin and cos use it.
            xy.y /= C_y;
            // Undoes the forward step sin(aux) = n*sin(phi).
            lp.phi = ComFunc.aasin(MyMath.Sin(xy.y, ref pj_Error) / n, ref pj_Error);
            lp.lam = xy.x / (DataConst.C_x_Urmfps * MyMath.Cos(xy.y, ref pj_Error));

            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();

            // phi is replaced by the auxiliary angle asin(n*sin(phi)), which both x and y use; n =
            // 1 makes it equal phi.
            lp.phi = ComFunc.aasin(n * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error);
            xy.x = DataConst.C_x_Urmfps * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
            xy.y = C_y * lp.phi;

            return xy;
        }

        #endregion
    }
}
