/*
 * Sphere-only projection in which x is cos(phi)*sin(lam)/k0 and y is k0 times the angle atan2(tan
 * phi, cos lam) measured from phi0. Proj caches rk0 = 1/k0 and forces es to 0, so it must run
 * before Fwd or Inv; k0 = 0 makes rk0 infinite.
 */
namespace DalreNia.CalteTo.Core
{
    internal class Pj_Tcea : ProjType
    {
        internal double rk0;

        internal Pj_Tcea(string id, string desc)
        {
            rk0 = double.MinValue;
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
            if (null == pjConsts) pjConsts = new PJconsts();
            rk0 = 1d / pjConsts.k0;
            pjConsts.es = 0d;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = default(LP);
            // Undoes Fwd's scaling first (y back to an angle plus phi0, x back to
            // cos(phi)*sin(lam)), then solves the sphere relations. Example: k0 = 1, phi0 = 0 and
            // xy = (0, 0) give t = 1, phi = 0 and lam = 0. When |x*k0| is above 1, the Sqrt
            // argument is negative.
            xy.y = xy.y * rk0 + pjConsts.phi0;
            xy.x *= pjConsts.k0;
            double t = MyMath.Sqrt(1d - xy.x * xy.x, ref pj_Error);
            lp.phi = MyMath.Asin(t * MyMath.Sin(xy.y, ref pj_Error), ref pj_Error);
            lp.lam = MyMath.Atan2(xy.x, t * MyMath.Cos(xy.y, ref pj_Error), ref pj_Error);
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            xy.x = rk0 * MyMath.Cos(lp.phi, ref pj_Error) * MyMath.Sin(lp.lam, ref pj_Error);
            xy.y = pjConsts.k0 * (MyMath.Atan2(MyMath.Tan(lp.phi, ref pj_Error), MyMath.Cos(lp.lam, ref pj_Error), ref pj_Error) - pjConsts.phi0);
            return xy;
        }
    }
}
