#region USING...
using System;
#endregion
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// van der Grinten III: the second formula of Pj_Vandg2, chosen by setting vdg3 after the
    /// common setup. Forward only, as is van der Grinten II.
    /// </summary>
    internal class Pj_Vandg3 : Pj_Vandg2
    {
        internal Pj_Vandg3(String id, String desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            pjConsts = base.Proj(pjConsts, ref pj_Error);
            vdg3 = 1;
            return pjConsts;
        }
    }
}
