namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Lee Oblated Stereographic (Pacific Ocean): an oblique stereographic centred on 10S 165W
    /// followed by a complex polynomial. Spherical; Proj writes lam0 and phi0 into the PJconsts.
    /// The work is Pj_Alsk's with a second-order polynomial.
    /// </summary>
    internal class Pj_Lee_os : Pj_Alsk
    {
        private static readonly COMPLEX[] AB = new COMPLEX[] {
            new COMPLEX(0.721316, 0.0),
            new COMPLEX(0.0, 0.0),
            new COMPLEX(-0.0088162, -0.00617325) };

        internal Pj_Lee_os(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            n = 2;
            pjConsts.lam0 = DataConst.DEG_TO_RAD * -165.0;
            pjConsts.phi0 = DataConst.DEG_TO_RAD * -10.0;
            zcoeff = AB;
            pjConsts.es = 0.0;
            pjConsts.e = 0.0;
            return Setup(pjConsts, ref pj_Error);
        }
    }
}
