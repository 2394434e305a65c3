using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Putnins P1, of the same family as Wagner VI (x = C_x * lam * (A + sqrt(1 - B * phi^2)), y =
    /// C_y * phi), with its own coefficients. Fwd and Inv are those of Pj_Wag6.
    /// </summary>
    internal class Pj_Putp1 : Pj_Wag6
    {
        internal Pj_Putp1(String id, String desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts)
                pjConsts = new PJconsts();

            // A = -0.5 with B = 3/pi^2: the poles are lines half as long as the equator.
            this.C_x = 1.89490;
            this.C_y = 0.94745;
            this.A = -0.5;
            this.B = 0.30396355092701331433;
            pjConsts.es = 0.0;

            return pjConsts;
        }
    }
}
