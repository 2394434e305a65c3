/*
 * Craster parabolic projection. Proj zeroes es on the given PJconsts or on a new one, Fwd maps
 * lam/phi to x/y, and Inv maps x/y back. Both directions scale by DataConst constants and report
 * math errors through pj_Error.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    internal class Pj_Crast: ProjType
    {
        /// <summary>
        /// Craster Parabolic Projection.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="desc"></param>
        internal Pj_Crast( string id, string desc)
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
            /* inverse projection */
            LP lp;
            
            lp = new LP();
            // Undoes Fwd: phi = 3·asin(y·RYM), and (phi+phi)·THIRD gives back the 2phi/3 angle
            // whose longitude factor is divided out.
            lp.phi = 3 * MyMath.Asin(xy.y * DataConst.RYM, ref pj_Error);
            lp.lam = xy.x * DataConst.RXM / (2 * MyMath.Cos((lp.phi + lp.phi) * DataConst.THIRD, ref pj_Error) - 1);

            return lp;
        }
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            /* forward projection */
            XY xy = new XY();
            // Works with phi/3 from here on: x = XM·lam·(2cos(2phi/3)−1) and y = YM·sin(phi/3).
            lp.phi *= DataConst.THIRD;
            xy.x = DataConst.XM * lp.lam * (2 * MyMath.Cos(lp.phi + lp.phi, ref pj_Error) - 1);
            xy.y = DataConst.YM * MyMath.Sin(lp.phi, ref pj_Error);

            return xy;
        }
    }
}
