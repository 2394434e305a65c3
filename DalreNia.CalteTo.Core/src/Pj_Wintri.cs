using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Winkel Tripel: the mean of Aitoff and equirectangular, computed by the mode branch of
    /// Pj_Aitoff.Fwd. Forward only, as is Aitoff.
    /// </summary>
    internal class Pj_Wintri : Pj_Aitoff
    {
        internal Pj_Wintri(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();

            this.mode = 1;
            // Without lat_1 the standard parallel is acos(2/pi), about 50d28'. A cosine of exactly
            // zero fails with -22.
            if (ComFunc.GetParam(pjConsts.paras, "tlat_1", ref pj_Error).t)
            {
                if ((this.cosphi1 = MyMath.Cos(ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f, ref pj_Error)) == 0.0)
                {
                    pj_Error = -22;
                    return null;
                }
            }
            else
                this.cosphi1 = 0.636619772367581343;
            pjConsts.es = 0.0;
            return pjConsts;
        }
    }
}
