using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Universal Polar Stereographic: the polar ellipsoidal stereographic of Pj_Stere centred on
    /// the north pole (the south one with +south), with k0 = 0.994 at the pole and false easting
    /// and northing of 2000000 m. Proj writes phi0, lam0, k0, x0 and y0 into pjConsts.
    /// </summary>
    internal class Pj_Ups : Pj_Stere
    {
        internal Pj_Ups(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            pjConsts.phi0 = ComFunc.GetParam(pjConsts.paras, "tsouth", ref pj_Error).t ? -DataConst.HALFPI : DataConst.HALFPI;
            // UPS is defined on the ellipsoid only.
            if (0 == pjConsts.es)
            {
                pj_Error = -34;
                return null;
            }
            pjConsts.k0 = 0.994;
            pjConsts.x0 = 2000000.0;
            pjConsts.y0 = 2000000.0;
            phits = DataConst.HALFPI;
            pjConsts.lam0 = 0.0;
            return setup(pjConsts, ref pj_Error);
        }
    }
}
