using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Putnins P5': the Putnins P5 formulas with A = 1.5 and B = 0.5. Fwd and Inv are those of
    /// Pj_Putp5.
    /// </summary>
    internal class Pj_Putp5p : Pj_Putp5
    {
        internal Pj_Putp5p(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            this.A = 1.5;
            this.B = 0.5;
            pjConsts.es = 0.0;
            return pjConsts;
        }
    }
}
