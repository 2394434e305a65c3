namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Murdoch I conic on a sphere, set by the standard parallels lat_1 and lat_2 (both required).
    /// Setup forces a sphere by setting es to 0.
    /// </summary>
    internal class Pj_Murd1 : Pj_Sconics
    {
        internal Pj_Murd1(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            double del;
            if (!phi12(pjConsts, out del, ref pj_Error)) return null;
            // rho_c is the radius of the equator; parallels are equally spaced (rho = rho_c -
            // phi).
            rho_c = MyMath.Sin(del, ref pj_Error) / (del * MyMath.Tan(sig, ref pj_Error)) + sig;
            rho_0 = rho_c - pjConsts.phi0;
            n = MyMath.Sin(sig, ref pj_Error);
            pjConsts.es = 0;
            return pjConsts;
        }
    }
}
