namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Ortelius Oval on a sphere: the inner hemisphere uses circular meridians as in Apian, and
    /// beyond 90 degrees of longitude the meridians become semicircles shifted outward. Forward
    /// only.
    /// </summary>
    internal class Pj_Ortel : ProjType
    {
        private static readonly double EPS = 1e-10;

        internal Pj_Ortel(string id, string desc)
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
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double ax, f;
            // Parallels are equally spaced straight lines.
            xy.y = lp.phi;
            if ((ax = MyMath.Abs(lp.lam, ref pj_Error)) >= EPS)
            {
                if (ax >= DataConst.HALFPI)
                    xy.x = MyMath.Sqrt(DataConst.HLFPI2 - lp.phi * lp.phi + EPS, ref pj_Error) + ax - DataConst.HALFPI;
                else
                {
                    f = 0.5 * (DataConst.HLFPI2 / ax + ax);
                    xy.x = ax - f + MyMath.Sqrt(f * f - xy.y * xy.y, ref pj_Error);
                }
                if (lp.lam < 0.0) xy.x = -xy.x;
            }
            else
                xy.x = 0.0;
            return xy;
        }
    }
}
