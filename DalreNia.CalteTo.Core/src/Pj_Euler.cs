namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Euler's simple conic, sphere only. lat_1 and lat_2 are both required (-41 if either is
    /// missing); equal parallels, or parallels symmetric about the equator, fail with -42.
    /// </summary>
    internal class Pj_Euler : Pj_Sconics
    {
        internal Pj_Euler(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            double del;
            if (!phi12(pjConsts, out del, ref pj_Error)) return null;
            // del is half the spread of the parallels and sig their mean.
            n = MyMath.Sin(sig, ref pj_Error) * MyMath.Sin(del, ref pj_Error) / del;
            del *= 0.5;
            rho_c = del / (MyMath.Tan(del, ref pj_Error) * MyMath.Tan(sig, ref pj_Error)) + sig;
            rho_0 = rho_c - pjConsts.phi0;
            pjConsts.es = 0d;
            return pjConsts;
        }
    }
}
