/*
 * Maps spherical coordinates forward and back for the McBryde-Thomas flat-polar quartic
 * projection, using fixed DataConst coefficients. Proj only sets es to 0. Fwd solves for an
 * auxiliary angle theta by Newton iteration and uses it in both x and y. Inv gets theta directly
 * from y, then lam from x, then phi from the defining equation, so it needs no iteration.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// McBryde-Thomas Flat-Polar Quartic, pseudocylindrical equal-area on a sphere.
    /// </summary>
    internal class Pj_Mbtfpq : ProjType
    {
        internal Pj_Mbtfpq(string id, string desc)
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
            if (null == pjConsts) pjConsts = new PJconsts();
            pjConsts.es = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double t;
            // RYC scales y back to sin(theta / 2).
            lp.phi = DataConst.RYC_Mbtfpq * xy.y;
            // t is sin(theta/2); lp.phi then holds theta.
            if (MyMath.Abs(lp.phi, ref pj_Error) > 1.0)
            {
                if (MyMath.Abs(lp.phi, ref pj_Error) > DataConst.ONETOL_Mbtfpq)
                {
                    pj_Error = -20;
                    return lp;
                }
                else if (lp.phi < 0.0) { t = -1.0; lp.phi = -DataConst.PI; }
                else { t = 1.0; lp.phi = DataConst.PI; }
            }
            else
                lp.phi = 2.0 * MyMath.Asin(t = lp.phi, ref pj_Error);
            // This divides by the same bracket Fwd uses; at theta = 0 the bracket is 3.
            lp.lam = DataConst.RXC_Mbtfpq * xy.x / (1.0 + 2.0 * MyMath.Cos(lp.phi, ref pj_Error) / MyMath.Cos(0.5 * lp.phi, ref pj_Error));
            // This rebuilds sin(phi) from the equation Fwd solves, sin(theta / 2) + sin(theta) = C
            // * sin(phi).
            lp.phi = DataConst.RC_Mbtfpq * (t + MyMath.Sin(lp.phi, ref pj_Error));
            if (MyMath.Abs(lp.phi, ref pj_Error) > 1.0)
            {
                if (MyMath.Abs(lp.phi, ref pj_Error) > DataConst.ONETOL_Mbtfpq)
                {
                    pj_Error = -20;
                    return lp;
                }
                lp.phi = (lp.phi < 0.0) ? -DataConst.HALFPI : DataConst.HALFPI;
            }
            else
                lp.phi = MyMath.Asin(lp.phi, ref pj_Error);
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double th1, c;
            int i;
            // Newton iteration on sin(theta/2) + sin(theta) = C * sin(phi), with lp.phi holding
            // theta.
            c = DataConst.C_Mbtfpq * MyMath.Sin(lp.phi, ref pj_Error);
            // At most NITER20 passes, starting from theta = phi. For example, phi = 0 gives c = 0
            // and a first step of 0, so the loop stops with theta = 0.
            for (i = DataConst.NITER20; i > 0; --i)
            {
                lp.phi -= th1 = (MyMath.Sin(0.5 * lp.phi, ref pj_Error) + MyMath.Sin(lp.phi, ref pj_Error) - c) /
                    (0.5 * MyMath.Cos(0.5 * lp.phi, ref pj_Error) + MyMath.Cos(lp.phi, ref pj_Error));
                if (MyMath.Abs(th1, ref pj_Error) < DataConst.EPS07) break;
            }
            // At theta = 0 the bracket is 3, so x = 3 * FXC_Mbtfpq * lam on the equator.
            xy.x = DataConst.FXC_Mbtfpq * lp.lam * (1.0 + 2.0 * MyMath.Cos(lp.phi, ref pj_Error) / MyMath.Cos(0.5 * lp.phi, ref pj_Error));
            // y depends on theta alone, so it is the same for every longitude at a given latitude.
            xy.y = DataConst.FYC_Mbtfpq * MyMath.Sin(0.5 * lp.phi, ref pj_Error);
            return xy;
        }
    }
}
