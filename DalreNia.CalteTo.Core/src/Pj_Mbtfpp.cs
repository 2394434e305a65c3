/*
 * Maps spherical coordinates forward and back for the McBryde-Thomas flat-polar parabolic
 * projection, using fixed DataConst coefficients. Proj only sets es to 0, and Fwd and Inv keep no
 * state between calls. Fwd replaces phi by an auxiliary angle asin(CS_Mbtfpp * sin phi), which
 * sets both x and y. Inv recovers that angle from y, then lam from x, then phi.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// McBryde-Thomas Flat-Polar Parabolic, pseudocylindrical equal-area on a sphere.
    /// </summary>
    internal class Pj_Mbtfpp : ProjType
    {
        internal Pj_Mbtfpp(string id, string desc)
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
            pjConsts.es = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            // Each arcsine argument may pass 1 by rounding up to ONEEPS_Mbtfpp and is then clamped
            // to a pole; further out the point is off the map and -20 is set.
            lp.phi = xy.y / DataConst.FYC_Mbtfpp;
            if (MyMath.Abs(lp.phi, ref pj_Error) >= 1.0)
            {
                if (MyMath.Abs(lp.phi, ref pj_Error) > DataConst.ONEEPS_Mbtfpp)
                {
                    pj_Error = -20;
                    return lp;
                }
                lp.phi = (lp.phi < 0.0) ? -DataConst.HALFPI : DataConst.HALFPI;
            }
            else
                lp.phi = MyMath.Asin(lp.phi, ref pj_Error);
            // The arcsine is tripled before use. The tripled angle feeds the x divisor through C23
            // and then the sine divided by CS. On the central meridian x = 0 gives lam = 0.
            lp.lam = xy.x / (DataConst.FXC_Mbtfpp * (2.0 * MyMath.Cos(DataConst.C23_Mbtfpp * (lp.phi *= 3.0), ref pj_Error) - 1.0));
            // This reverses Fwd's first step, since sin(angle) = CS_Mbtfpp * sin(phi).
            if (MyMath.Abs(lp.phi = MyMath.Sin(lp.phi, ref pj_Error) / DataConst.CS_Mbtfpp, ref pj_Error) >= 1.0)
            {
                if (MyMath.Abs(lp.phi, ref pj_Error) > DataConst.ONEEPS_Mbtfpp)
                {
                    pj_Error = -20;
                    return lp;
                }
                lp.phi = (lp.phi < 0.0) ? -DataConst.HALFPI : DataConst.HALFPI;
            }
            else
                lp.phi = MyMath.Asin(lp.phi, ref pj_Error);
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            // lp.phi is overwritten by the auxiliary angle; lam is left as it is.
            lp.phi = MyMath.Asin(DataConst.CS_Mbtfpp * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error);
            // The bracket 2 cos(C23 * angle) - 1 shortens parallels toward the flat poles; lam = 0
            // gives x = 0.
            xy.x = DataConst.FXC_Mbtfpp * lp.lam * (2.0 * MyMath.Cos(DataConst.C23_Mbtfpp * lp.phi, ref pj_Error) - 1.0);
            xy.y = DataConst.FYC_Mbtfpp * MyMath.Sin(DataConst.C13_Mbtfpp * lp.phi, ref pj_Error);
            return xy;
        }
    }
}
