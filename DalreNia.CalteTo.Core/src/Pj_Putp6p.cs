using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Putnins P6': the Putnins P6 formulas with flat poles. Fwd and Inv are those of Pj_Putp6.
    /// </summary>
    internal class Pj_Putp6p : Pj_Putp6
    {
        internal Pj_Putp6p(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            C_x = 0.44329;
            C_y = 0.80404;
            A = 6.0;
            B = 5.61125;
            D = 3.0;
            pjConsts.es = 0.0;
            return pjConsts;
        }
    }
}
