namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Lambert Equal Area Conic: the Albers conic with one standard parallel lat_1 and the other at
    /// the north pole, or at the south pole with +south. Ellipsoid and sphere. The work is
    /// Pj_Aea's.
    /// </summary>
    internal class Pj_Leac : Pj_Aea
    {
        internal Pj_Leac(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            phi2 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
            phi1 = ComFunc.GetParam(pjConsts.paras, "bsouth", ref pj_Error).i != 0 ? -DataConst.HALFPI : DataConst.HALFPI;
            return setup(pjConsts, ref pj_Error);
        }
    }
}
