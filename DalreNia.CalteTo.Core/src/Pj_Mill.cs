namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Miller Cylindrical on a sphere: a Mercator with latitude scaled by 0.8 and y stretched back
    /// by 1.25, so the poles have finite y.
    /// </summary>
    internal class Pj_Mill : ProjType
    {
        internal Pj_Mill(string id, string desc)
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
            pjConsts.es = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            lp.lam = xy.x;
            lp.phi = 2.5 * (MyMath.Atan(MyMath.Exp(0.8 * xy.y, ref pj_Error), ref pj_Error) - DataConst.FORTPI);
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            xy.x = lp.lam;
            // y = 1.25 * ln(tan(pi/4 + 0.4 * phi)); at the pole that is 1.25 * ln(tan(0.9 * pi/2)).
            xy.y = MyMath.Log(MyMath.Tan(DataConst.FORTPI + lp.phi * 0.4, ref pj_Error), ref pj_Error) * 1.25;
            return xy;
        }
    }
}
