namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Eckert III, sphere only: straight parallels, elliptical meridians and a pole line half the
    /// equator's length. The form C_x, C_y, A, B is the one Wagner VI shares: Fwd and Inv are
    /// those of Pj_Wag6, as in PROJ.4's eck3.c.
    /// </summary>
    internal class Pj_Eck3 : Pj_Wag6
    {
        internal Pj_Eck3(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            C_x = .42223820031577120149;
            C_y = .84447640063154240298;
            A = 1d;
            // B = 4 / pi^2, so the root reaches 0 at the poles.
            B = 0.4052847345693510857755;
            pjConsts.es = 0d;
            return pjConsts;
        }
    }
}
