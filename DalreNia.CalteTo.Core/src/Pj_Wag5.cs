namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Wagner V: the Mollweide-type formulas of Pj_Wag4 with fixed coefficients instead of the ones
    /// derived from p. Fwd and Inv are those of Pj_Wag4.
    /// </summary>
    internal class Pj_Wag5 : Pj_Wag4
    {
        internal Pj_Wag5(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            pjConsts.es = 0d;
            C_x = 0.90977;
            C_y = 1.65014;
            C_p = 3.00896;
            return pjConsts;
        }
    }
}
