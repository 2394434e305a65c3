namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Kavraisky VII, pseudocylindrical on a sphere: y = phi and x = C_x * lam * sqrt(1 - B *
    /// phi^2), where B = 3/pi^2 so the poles close to points. Fwd and Inv are those of Pj_Wag6, as
    /// in PROJ.4's eck3.c.
    /// </summary>
    internal class Pj_Kav7 : Pj_Wag6
    {
        internal Pj_Kav7(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            // C_x = sqrt(3)/2, so the equator keeps 0.866 of its length and the central meridian
            // keeps its full length.
            C_x = 0.8660254037844;
            C_y = 1.0;
            A = 0.0;
            B = 0.30396355092701331433;
            pjConsts.es = 0.0;
            return pjConsts;
        }
    }
}
