/*
 * Base contract for projections: Proj prepares and returns the parameters, Fwd maps LP to XY, and
 * Inv maps XY back. Subclasses report failures through pj_Error.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    internal abstract class ProjType
    {
        internal PJconsts pjConsts;
        internal String id;
        internal String desc;//Descriptive Name


        internal abstract PJconsts Proj(PJconsts pjConsts, ref int pj_Error);

        internal abstract LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error);

        internal abstract XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error);

        internal abstract void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error);
    }
}
