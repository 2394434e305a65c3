/*
 * Gall stereographic on a sphere. x is a fixed multiple of longitude and y a fixed multiple of
 * tan(phi/2). Inv applies the reciprocal factors RXF_Gall and RYF_Gall, then 2 atan, to undo them.
 * Proj only forces a sphere, no state is kept between calls, and Fact is not implemented.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Gall stereographic, sphere only: a cylinder secant at 45 degrees, y = (1 + sqrt(2)/2)
    /// tan(phi/2).
    /// </summary>
    internal class Pj_Gall : ProjType
    {
        internal Pj_Gall(string id, string desc)
        {
            this.id = id;
            this.desc = desc;
            pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            pjConsts.es = 0d;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            xy.x = DataConst.XF_Gall * lp.lam;
            xy.y = DataConst.YF_Gall * MyMath.Tan(.5 * lp.phi, ref pj_Error);
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            lp.lam = DataConst.RXF_Gall * xy.x;
            // 2 atan undoes the half-angle tangent; for example, y * RYF_Gall = 1 gives phi = 2 *
            // 45 = 90 degrees.
            lp.phi = 2d * MyMath.Atan(xy.y * DataConst.RYF_Gall, ref pj_Error);
            return lp;
        }
    }
}
