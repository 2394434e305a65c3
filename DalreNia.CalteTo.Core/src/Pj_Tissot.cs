namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Tissot conic, on a sphere. n and the radii come from the two standard parallels lat_1
    /// and lat_2, as in PROJ.4's simple conics. Without both parallels Proj fails with -41; equal
    /// parallels, or a mean parallel on the equator, fail with -42.
    /// </summary>
    internal class Pj_Tissot : Pj_Sconics
    {
        internal Pj_Tissot(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();

            double del, cs;
            if (!this.phi12(pjConsts, out del, ref pj_Error)) return null;
            // n is the sine of the mean parallel; rho_0 is the radius of the arc through phi0.
            this.n = MyMath.Sin(this.sig, ref pj_Error);
            cs = MyMath.Cos(del, ref pj_Error);
            this.rho_c = this.n / cs + cs / this.n;
            this.rho_0 = MyMath.Sqrt((this.rho_c - 2 * MyMath.Sin(pjConsts.phi0, ref pj_Error)) / this.n, ref pj_Error);
            pjConsts.es = 0.0;

            return pjConsts;
        }
    }
}
