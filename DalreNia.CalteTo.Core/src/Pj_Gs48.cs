namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Modified stereographic of the 48 conterminous United States, on a sphere of radius 6370997
    /// only. Proj fixes the centre at lon_0 = -96, lat_0 = 39; the work is Pj_Alsk's with a
    /// fourth-order polynomial.
    /// </summary>
    internal class Pj_Gs48 : Pj_Alsk
    {
        private static readonly COMPLEX[] AB = new COMPLEX[] { /* 48 United States */
            new COMPLEX(.98879, 0d),
            new COMPLEX(0d, 0d),
            new COMPLEX(-.050909, 0d),
            new COMPLEX(0d, 0d),
            new COMPLEX(.075528, 0d) };

        internal Pj_Gs48(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            n = 4;
            pjConsts.lam0 = DataConst.DEG_TO_RAD * -96d;
            pjConsts.phi0 = DataConst.DEG_TO_RAD * 39d;
            zcoeff = AB;
            pjConsts.es = 0d;
            pjConsts.e = 0d;
            pjConsts.a = 6370997d;
            return Setup(pjConsts, ref pj_Error);
        }
    }
}
