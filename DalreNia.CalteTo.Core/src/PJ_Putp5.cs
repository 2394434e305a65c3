using System;

namespace DalreNia.CalteTo.Core
{
    internal class Pj_Putp5 : ProjType
    {
        internal double A;
        internal double B;

        internal Pj_Putp5(string id, string desc)
        {
            this.A = Double.MinValue;
            this.B = Double.MinValue;

            this.id = id;
            this.desc = desc;

            this.pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            //Default is PJD_UNKNOWN. You should set PJconsts.datum_type to assure the datum to
            //be checked, as well as ellipsoid, nadgrids, etc. during usage
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        /******************************************************************************
          * internal PJconsts Proj(PJconsts pjconsts)
          * These codes are converted from projects.h function PJ *(*pj_ellipsoid(PJ *));
          * Do some chore work of datum and ellipsoid. PJconsts has been initialized
          * by pjconsts, so just use this one directly
         *****************************************************************************/
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            // A and B are only set here, so Fwd and Inv use the MinValue placeholders unless Proj
            // has run first.
            this.A = 2.0;
            this.B = 1.0;
            pjConsts.es = 0.0;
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
            // Inverts y = C * phi first, because the x term depends on the recovered latitude.
            lp.phi = xy.y / DataConst.C_Putp5;
            lp.lam = xy.x / (DataConst.C_Putp5 * (this.A - this.B * MyMath.Sqrt(1 + DataConst.D * lp.phi * lp.phi, ref pj_Error)));
            return lp;
        }

        /******************************************************************************
          * internal XY Fwd(LP lp, PJconsts pjconsts)
          * These codes are converted from pj_putp5.c function XY PJ_FWD(LP lp, PJ * P)
          * forward process.
         *****************************************************************************/
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            xy.x = DataConst.C_Putp5 * lp.lam * (A - B * MyMath.Sqrt(1 + DataConst.D * lp.phi * lp.phi, ref pj_Error));
            xy.y = DataConst.C_Putp5 * lp.phi;
            return xy;
        }
    }
}
