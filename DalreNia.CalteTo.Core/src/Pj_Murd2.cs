namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Murdoch II conic on a sphere, set by the standard parallels lat_1 and lat_2 (both required).
    /// Setup forces a sphere by setting es to 0.
    /// </summary>
    internal class Pj_Murd2 : Pj_Sconics
    {
        internal Pj_Murd2(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            double del;
            if (!phi12(pjConsts, out del, ref pj_Error)) return null;
            double cs;
            // Parallels lie at rho = rho_c + tan(sig - phi), so rho_c is the radius of the mean
            // parallel sig.
            rho_c = (cs = MyMath.Sqrt(MyMath.Cos(del, ref pj_Error), ref pj_Error)) / MyMath.Tan(sig, ref pj_Error);
            rho_0 = rho_c + MyMath.Tan(sig - pjConsts.phi0, ref pj_Error);
            n = MyMath.Sin(sig, ref pj_Error) * cs;
            pjConsts.es = 0;
            return pjConsts;
        }

        internal override double Rho(double phi, ref int pj_Error)
        {
            return rho_c + MyMath.Tan(sig - phi, ref pj_Error);
        }

        internal override double Phi(double rho, ref int pj_Error)
        {
            return sig - MyMath.Atan(rho - rho_c, ref pj_Error);
        }
    }
}
