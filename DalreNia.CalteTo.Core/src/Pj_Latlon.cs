/*
 * Geographic pass-through that only rescales coordinates by pjConsts.a. Proj flags pjConsts as
 * lat/long and zeroes the false offsets x0 and y0.
 */
namespace DalreNia.CalteTo.Core
{
    internal class Pj_Latlon : ProjType
    {
        internal Pj_Latlon(string id, string desc)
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

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            pjConsts.isLatlong = true;
            pjConsts.x0 = 0d;
            pjConsts.y0 = 0d;
            return pjConsts;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = default(LP);
            // Multiplying by a undoes Fwd's division. Example: with a = 2, lam = 1 gives x = 0.5
            // in Fwd and returns to 1 here. With a = 0, Fwd yields infinite or NaN values.
            lp.phi = xy.y * pjConsts.a;
            lp.lam = xy.x * pjConsts.a;
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            xy.x = lp.lam / pjConsts.a;
            xy.y = lp.phi / pjConsts.a;
            return xy;
        }
    }
}
