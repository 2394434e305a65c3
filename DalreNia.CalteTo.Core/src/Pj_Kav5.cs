namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Kavraisky V, pseudocylindrical on a sphere. It is the sine member of the family x = C_x *
    /// lam * cos(phi) / cos(C_p * phi), y = C_y * sin(C_p * phi), with p = 1.50488 and q = 1.35439.
    /// </summary>
    internal class Pj_Kav5 : Pj_Sts
    {
        internal Pj_Kav5(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            return setup(pjConsts, 1.50488, 1.35439, false);
        }
    }
}
