using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Ginsburg VIII (TsNIIGAiK), sphere only, no inverse: a polynomial pseudocylindrical.
    /// </summary>
    internal class Pj_Gins8 : ProjType
    {
        internal Pj_Gins8(string id, string desc)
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
            if (null == pjConsts) pjConsts = new PJconsts();
            pjConsts.es = 0d;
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
            double t = lp.phi * lp.phi;
            xy.y = lp.phi * (1d + t * DataConst.C12);
            xy.x = lp.lam * (1d - DataConst.Cp * t);
            t = lp.lam * lp.lam;
            xy.x *= (0.87 - DataConst.Cl_Gins8 * t * t);
            return xy;
        }
    }
}
