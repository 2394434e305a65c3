namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// General sinusoidal series, sphere only: m*theta + sin(theta) = n*sin(phi) with m and n
    /// given as parameters (both required, else -99). This is Pj_Mbtfps's forward and inverse with
    /// the fixed m and n replaced by the given ones.
    /// </summary>
    internal class Pj_Gn_sinu : Pj_Mbtfps
    {
        internal Pj_Gn_sinu(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            if (0 != ComFunc.GetParam(pjConsts.paras, "tn", ref pj_Error).i && 0 != ComFunc.GetParam(pjConsts.paras, "tm", ref pj_Error).i)
            {
                n = ComFunc.GetParam(pjConsts.paras, "dn", ref pj_Error).f;
                m = ComFunc.GetParam(pjConsts.paras, "dm", ref pj_Error).f;
            }
            else
            {
                pj_Error = -99;
                return null;
            }
            pjConsts.es = 0;
            C_x = (C_y = MyMath.Sqrt((m + 1d) / n, ref pj_Error)) / (m + 1d);
            return pjConsts;
        }
    }
}
