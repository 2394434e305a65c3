using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Putnins P3': the Putnins P3 formulas with A = 2/pi^2 instead of 4/pi^2, so the poles are
    /// lines rather than points. Fwd and Inv are those of Pj_Putp3.
    /// </summary>
    internal class Pj_Putp3p : Pj_Putp3
    {
        internal Pj_Putp3p(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            pjConsts.es = 0;
            A = 2 * DataConst.RPISQ;
            return pjConsts;
        }
    }
}
