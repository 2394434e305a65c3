namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Apian globular I, sphere only, no inverse: Pj_Bacon's forward with parallels evenly
    /// spaced (y = phi).
    /// </summary>
    internal class Pj_Apian : Pj_Bacon
    {
        internal Pj_Apian(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            bacn = ortl = false;
            pjConsts.es = 0d;
            return pjConsts;
        }
    }
}
