namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Vitkovsky I conic, on a sphere. n and the radii come from the two standard parallels lat_1
    /// and lat_2, as in PROJ.4's simple conics. Without both parallels Proj fails with -41; equal
    /// parallels, or a mean parallel on the equator, fail with -42.
    /// </summary>
    internal class Pj_Vitk1 : Pj_Sconics
    {
        internal Pj_Vitk1(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();

            double del, cs;
            if (!this.phi12(pjConsts, out del, ref pj_Error)) return null;
            // Equidistant along the meridians: rho grows linearly with the distance from rho_c.
            this.n = (cs = MyMath.Tan(del, ref pj_Error)) * MyMath.Sin(this.sig, ref pj_Error) / del;
            this.rho_c = del / (cs * MyMath.Tan(this.sig, ref pj_Error)) + this.sig;
            this.rho_0 = this.rho_c - pjConsts.phi0;
            pjConsts.es = 0.0;

            return pjConsts;
        }
    }
}
