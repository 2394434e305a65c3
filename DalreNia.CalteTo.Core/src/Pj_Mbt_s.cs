namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// McBryde-Thomas Flat-Polar Sine (No. 1), pseudocylindrical on a sphere. It is the sine member
    /// of the family x = C_x * lam * cos(phi) / cos(C_p * phi), y = C_y * sin(C_p * phi), with p =
    /// 1.48875 and q = 1.36509.
    /// </summary>
    internal class Pj_Mbt_s : Pj_Sts
    {
        internal Pj_Mbt_s(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            return setup(pjConsts, 1.48875, 1.36509, false);
        }
    }
}
