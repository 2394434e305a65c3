/*
 * Eckert V on a sphere. Fwd maps latitude linearly to y and scales longitude by 1 + cos(phi). Inv
 * undoes both in closed form using the reciprocal factors RXF and RYF. Proj only forces a sphere,
 * and Fact is not implemented.
 */
using System;


namespace DalreNia.CalteTo.Core
{
    class Pj_Eck5 : ProjType
    {

        internal Pj_Eck5(string id, string desc)
        {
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
            if (null == pjConsts)
                pjConsts = new PJconsts();

            pjConsts.es = 0;
            return pjConsts;

        }
        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            lp = new LP();

            // lp.phi is assigned inside the Cos argument, so the latitude is set from y before
            // that same value fixes the divisor for x.
            lp.lam = DataConst.RXF * xy.x / (1 + MyMath.Cos(lp.phi = DataConst.RYF * xy.y, ref pj_Error));
            return lp;
        }
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            xy.x = DataConst.XF * (1 + MyMath.Cos(lp.phi, ref pj_Error)) * lp.lam;
            xy.y = DataConst.YF * lp.phi;

            return xy;


        }


    }
}
