namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Lagrange conformal projection of the sphere into a circle. W (required, positive) sets the
    /// longitude compression and lat_1 the latitude that maps to a straight parallel. Forward only.
    /// </summary>
    internal class Pj_Lagrng : ProjType
    {
        private static readonly double TOL = 1e-10;

        internal double hrw;
        internal double rw;
        internal double a1;

        internal Pj_Lagrng(string id, string desc)
        {
            hrw = double.MinValue;
            rw = double.MinValue;
            a1 = double.MinValue;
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
            double phi1;
            // A missing W reads as 0, so W must be given and positive, otherwise -27.
            if ((rw = ComFunc.GetParam(pjConsts.paras, "dW", ref pj_Error).f) <= 0)
            {
                pj_Error = -27;
                return null;
            }
            hrw = 0.5 * (rw = 1.0 / rw);
            phi1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
            // lat_1 at a pole would put the straight parallel at infinity: -22.
            if (MyMath.Abs(MyMath.Abs(phi1 = MyMath.Sin(phi1, ref pj_Error), ref pj_Error) - 1.0, ref pj_Error) < TOL)
            {
                pj_Error = -22;
                return null;
            }
            a1 = MyMath.Pow((1.0 - phi1) / (1.0 + phi1), hrw, ref pj_Error);
            pjConsts.es = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double v, c;
            // The poles map to the top and bottom of the bounding circle of radius 2.
            if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < TOL)
            {
                xy.x = 0;
                xy.y = lp.phi < 0 ? -2.0 : 2.0;
            }
            else
            {
                lp.phi = MyMath.Sin(lp.phi, ref pj_Error);
                v = a1 * MyMath.Pow((1.0 + lp.phi) / (1.0 - lp.phi), hrw, ref pj_Error);
                // c reaches 0 at the far meridian of the equator, which maps to infinity: -20.
                if ((c = 0.5 * (v + 1.0 / v) + MyMath.Cos(lp.lam *= rw, ref pj_Error)) < TOL)
                {
                    pj_Error = -20;
                    return xy;
                }
                xy.x = 2.0 * MyMath.Sin(lp.lam, ref pj_Error) / c;
                xy.y = (v - 1.0 / v) / c;
            }
            return xy;
        }
    }
}
