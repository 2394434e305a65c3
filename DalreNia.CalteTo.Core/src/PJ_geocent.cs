/*
 * Geocentric pass-through projection. Proj flags the parameters as geocentric and zeroes the false
 * origin. Fwd and Inv copy longitude to x and latitude to y, and back, with no scaling.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    internal class Pj_Geocent : ProjType
    {
        internal Pj_Geocent(string id, string desc)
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

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            // Returns the object it was given, or a new one when null was passed, with isGeocent
            // set and the false origin x0, y0 zeroed.
            pjConsts.isGeocent = true;
            pjConsts.x0 = 0.0;
            pjConsts.y0 = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            // Inv mirrors Fwd exactly: an input x of 0.3 and y of 0.8 returns lam 0.3 and phi 0.8.
            LP lp = new LP();
            lp.phi = xy.y;
            lp.lam = xy.x;
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            xy.x = lp.lam;
            xy.y = lp.phi;
            return xy;
        }
    }
}
