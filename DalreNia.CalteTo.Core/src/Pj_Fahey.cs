using System;

namespace DalreNia.CalteTo.Core
{
    #region "Fahey"
    /**************************************************************

    Fahey
    Pseudocylindrical, Spherical

    --------------------------------------------------------------

    The Fahey projection is a pseudocylindrical, equal area
    map projection with the following traits:

    * central meridian is a straight line half the
    length of the equator.
    * Parallels are unequally spaced straight lines with
    poles appearing as points.
    * Meridians are equally spaced circular arcs.
    * Aspect is pseudocylindrical

    **************************************************************/

    class Pj_Fahey : ProjType
    {

        internal XY p;
        internal double beta_0;
        internal double beta_1;
        internal double beta_2;

        internal Pj_Fahey(string id, string desc)
        {
            p = null;
            beta_0 = double.MinValue;
            beta_1 = double.MinValue;
            beta_2 = double.MinValue;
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
            if (null == pjConsts)
                pjConsts = new PJconsts();
            pjConsts.es = 0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            lp = new LP();
            double k = 2.0;
            double t;
            // XY is a reference type, so Inv overwrites the caller's xy.y, first with t and then
            // with 1 - t*t. After scaling, t is tan(phi/2), which is why phi = 2*atan(t).
            t = xy.y /= 1.819152;
            lp.phi = k * MyMath.Atan(t, ref pj_Error);
            xy.y = t = 1.0 - t * t;
            // At the poles t = +/-1, so 1 - t*t is near 0. lam is then set to 0 rather than
            // divided by a zero root.
            if (MyMath.Abs(t, ref pj_Error) < DataConst.TOL_Fahey)
                lp.lam = 0.0;
            else
                lp.lam = xy.x / (0.819152 * MyMath.Sqrt(t, ref pj_Error));
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            // xy.x briefly holds tan(phi/2) so the next line can reuse it. At phi = 0: y = 0 and x
            // = 0.819152 * lam.
            xy.y = 1.819152 * (xy.x = MyMath.Tan(0.5 * lp.phi, ref pj_Error));
            xy.x = 0.819152 * lp.lam * ComFunc.asqrt(1.0 - xy.x * xy.x, ref pj_Error);
            return xy;
        }

    }
    #endregion
}
