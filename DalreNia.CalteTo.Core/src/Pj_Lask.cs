/*
 * Sphere-only projection computed from fixed polynomial coefficients in DataConst: Proj forces es
 * to 0, and Fwd evaluates one polynomial for x and one for y from longitude and latitude.
 */
namespace DalreNia.CalteTo.Core
{
    internal class Pj_Lask : ProjType
    {
        internal Pj_Lask(string id, string desc)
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
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            // x is odd in lam and has only phi², while y is odd in phi and has only lam². So
            // negating lam flips only x, negating phi flips only y, and lam = phi = 0 maps to the
            // origin.
            double lamSquared = lp.lam * lp.lam;
            double phiSquared = lp.phi * lp.phi;
            xy.x = lp.lam * (DataConst.a10 + phiSquared * (DataConst.a12 + lamSquared * DataConst.a32 + phiSquared * DataConst.a14));
            xy.y = lp.phi * (DataConst.b01 + lamSquared * (DataConst.b21 + phiSquared * DataConst.b23 + lamSquared * DataConst.b41) + phiSquared * (DataConst.b03 + phiSquared * DataConst.b05));
            return xy;
        }
    }
}
