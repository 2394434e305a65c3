using System;

namespace DalreNia.CalteTo.Core
{
    internal class Pj_Wag7 : ProjType
    {
        internal Pj_Wag7(string id, string desc)
        {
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
            // A spherical projection: es is forced to zero, so ellipsoid settings have no effect.
            if (null == pjConsts)
                pjConsts = new PJconsts();
            pjConsts.es = 0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /****************************************************************************/
        //don't implement it
        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /******************************************************************************
          * internal XY Fwd(LP lp, PJconsts pjconsts)
          * These codes are converted from pj_wag7.c function XY PJ_FWD(LP lp, PJ * P)
          * forward process.
         *****************************************************************************/
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double c = 0, c1, s, s1;
            // s1 and c1 are fixed projection constants; c1 is reused later as a scale factor.
            s1 = 0.9063077870366499;
            c1 = 2.66723;
            xy.y = s = s1 * MyMath.Sin(lp.phi, ref pj_Error);
            c = MyMath.Cos(MyMath.Asin(s, ref pj_Error), ref pj_Error);
            // The longitude is divided by three in place, so lp.lam no longer holds the input
            // value after this call.
            xy.x = c1 * c * MyMath.Sin(lp.lam /= 3.0, ref pj_Error);
            // The assignment sets c1 to the inverse square root, and the next line applies the
            // same factor to x.
            xy.y *= 1.24104 * (c1 = 1.0 / MyMath.Sqrt(0.5 * (1 + c * MyMath.Cos(lp.lam, ref pj_Error)), ref pj_Error));
            xy.x *= c1;
            return xy;
        }
    }
}
