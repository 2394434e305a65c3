using System;

namespace DalreNia.CalteTo.Core
{
    #region "Eck1"
    /********************************************************/
    /*                         Eckert I     	            */
    /********************************************************/

    class Pj_Eck1 : ProjType
    {
        internal Pj_Eck1(string id, string desc)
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
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            lp = new LP();
            // Latitude comes first because the x scale depends on |phi|.
            lp.phi = xy.y / DataConst.FC;
            lp.lam = xy.x / (DataConst.FC * (1 - DataConst.RP * MyMath.Abs(lp.phi, ref pj_Error)));
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            // |phi| makes both hemispheres narrow the same way toward the poles.
            xy.x = DataConst.FC * lp.lam * (1 - DataConst.RP * MyMath.Abs(lp.phi, ref pj_Error));
            xy.y = DataConst.FC * lp.phi;
            return xy;
        }
    }
    #endregion
}
