namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Ortelius Oval on a sphere: the inner hemisphere uses circular meridians as in Apian, and
    /// beyond 90 degrees of longitude the meridians become semicircles shifted outward. Forward
    /// only: Pj_Bacon's forward with evenly spaced parallels and the outer meridians.
    /// </summary>
    internal class Pj_Ortel : Pj_Bacon
    {
        internal Pj_Ortel(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            bacn = false;
            ortl = true;
            pjConsts.es = 0d;
            return pjConsts;
        }
    }
}
