using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Wagner I (Kavraiskiy VI): Urmaev flat-polar sinusoidal with n fixed at sqrt(3)/2 instead of
    /// read from the parameters. Fwd and Inv are those of Pj_Urmfps.
    /// </summary>
    internal class Pj_Wag1 : Pj_Urmfps
    {
        internal Pj_Wag1(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();

            n = 0.8660254037844386467637231707;
            C_y = DataConst.Cy_Urmfps / n;
            pjConsts.es = 0.0;
            return pjConsts;
        }
    }
}
