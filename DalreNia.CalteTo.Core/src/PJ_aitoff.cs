using System;

namespace DalreNia.CalteTo.Core
{
    internal class Pj_Aitoff : ProjType
    {
        internal double cosphi1;
        internal int mode;

        internal Pj_Aitoff(string id, string desc)
        {
            this.cosphi1 = Double.MinValue;

            this.id = id;
            this.desc = desc;

            this.pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            //Default is PJD_UNKNOWN. You should set PJconsts.datum_type to assure the datum to
            //be checked, as well as ellipsoid, nadgrids, etc. during usage
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        /******************************************************************************
          * internal PJconsts Proj(PJconsts pjconsts)
          * These codes are converted from projects.h function PJ *(*pj_ellipsoid(PJ *));
          * Do some chore work of datum and ellipsoid. PJconsts has been initialized
          * by pjconsts, so just use this one directly
         *****************************************************************************/
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();

            this.mode = 0;
            pjConsts.es = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /******************************************************************************
          * internal XY Fwd(LP lp, PJconsts pjconsts)
          * These codes are converted from pj_aitoff.c function XY PJ_FWD(LP lp, PJ * P)
          * forward process.
         *****************************************************************************/
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double c, d;
            // d is the angular distance from the centre point. When d is zero, 1/sin(d) would
            // divide by zero, so the origin maps directly to (0, 0).
            if ((d = MyMath.Acos(MyMath.Cos(lp.phi, ref pj_Error) * MyMath.Cos(c = 0.5 * lp.lam, ref pj_Error), ref pj_Error)) != 0)
            {
                // The inline assignment sets xy.y to 1/sin(d) as a shared factor, and the next
                // line multiplies it into y.
                xy.x = 2 * d * MyMath.Cos(lp.phi, ref pj_Error) * MyMath.Sin(c, ref pj_Error) * (xy.y = 1 / MyMath.Sin(d, ref pj_Error));
                xy.y *= d * MyMath.Sin(lp.phi, ref pj_Error);
            }
            else
                xy.x = xy.y = 0;
            // mode is always set to 0 by Proj, so this averaging branch only runs if mode is
            // changed elsewhere. It would also use the MinValue cosphi1 unless that is set.
            if (0 != this.mode)
            { /* bwin modification */
                xy.x = 0.5 * (xy.x + lp.lam * this.cosphi1);
                xy.y = 0.5 * (xy.y + lp.phi);
            }
            return xy;
        }
    }
}
