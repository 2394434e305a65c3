namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Foucaut stereographic equivalent, sphere only: x = lam cos(phi) cos^2(phi/2) and y =
    /// 2 tan(phi/2), the tangent form of the p, q family with p = q = 2.
    /// </summary>
    internal class Pj_Fouc : Pj_Sts
    {
        internal Pj_Fouc(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            return setup(pjConsts, 2d, 2d, true);
        }
    }
}
