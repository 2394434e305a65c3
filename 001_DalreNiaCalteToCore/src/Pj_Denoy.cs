using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Denoyer semi-elliptical, sphere only, no inverse. Parallels are straight and evenly spaced;
    /// meridians bend inward by an empirical cosine factor.
    /// </summary>
    internal class Pj_Denoy : ProjType
    {
        internal Pj_Denoy(string id, string desc)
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
            xy.y = lp.phi;
            xy.x = lp.lam;
            lp.lam = MyMath.Abs(lp.lam, ref pj_Error);
            xy.x *= MyMath.Cos((DataConst.C0 + lp.lam * (DataConst.C1_Denoy + lp.lam * lp.lam * DataConst.C3_Denoy)) *
                (lp.phi * (DataConst.D1 + DataConst.D5 * lp.phi * lp.phi * lp.phi * lp.phi)), ref pj_Error);
            return xy;
        }
    }
}
