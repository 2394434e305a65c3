/*
 * A projection where y equals latitude and x is longitude scaled by C_x·cos(2phi/3). Proj must run
 * first, because it derives C_x from the rlat_ts parameter while the constructor leaves C_x at
 * double.MinValue. Inv reverses Fwd with the same C_x, and Fact always throws.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    internal class Pj_Wag3 : ProjType
    {
        #region properties

        internal double C_x;    // Parameter defined for faster calculations

        #endregion

        #region constructor

        internal Pj_Wag3(string id, string desc)
        {
            C_x = double.MinValue;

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
            double lat;

            lat = ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f;
            // Example: rlat_ts = 0 gives C_x = cos 0 / cos 0 = 1, so Fwd then yields x = lam at
            // phi = 0.
            C_x = MyMath.Cos(lat, ref pj_Error) / MyMath.Cos(2.0 * lat / 3.0, ref pj_Error);
            pjConsts.es = 0.0;

            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw (new Exception("The method or operation is not implemented."));
        }

        internal override LP Inv(
            XY xy,
            PJconsts pjConsts,
            ref int pj_Error)
        {
            LP lp;
            lp = new LP();

            lp.phi = xy.y;
            // phi comes straight from y because Fwd stores phi unchanged, and lam divides out the
            // same C_x·cos(2phi/3) factor that Fwd multiplied in.
            lp.lam = xy.x / (C_x * MyMath.Cos(DataConst.TWOTHIRD * lp.phi, ref pj_Error));

            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();

            xy.x = C_x * lp.lam * MyMath.Cos(DataConst.TWOTHIRD * lp.phi, ref pj_Error);
            xy.y = lp.phi;

            return xy;
        }

        #endregion
    }
}
