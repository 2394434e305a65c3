namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Miller Oblated Stereographic (Europe and Africa): an oblique stereographic centred on 18N
    /// 20E followed by a complex polynomial. Spherical; Proj writes lam0 and phi0 into the
    /// PJconsts. The work is Pj_Alsk's with a second-order polynomial.
    /// </summary>
    internal class Pj_Mil_os : Pj_Alsk
    {
        private static readonly COMPLEX[] AB = new COMPLEX[] {
            new COMPLEX(0.924500, 0.0),
            new COMPLEX(0.0, 0.0),
            new COMPLEX(0.019430, 0.0) };

        internal Pj_Mil_os(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            n = 2;
            pjConsts.lam0 = DataConst.DEG_TO_RAD * 20.0;
            pjConsts.phi0 = DataConst.DEG_TO_RAD * 18.0;
            zcoeff = AB;
            pjConsts.es = 0.0;
            pjConsts.e = 0.0;
            return Setup(pjConsts, ref pj_Error);
        }
    }
}
