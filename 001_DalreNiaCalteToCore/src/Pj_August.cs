using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// August epicycloidal, sphere only, no inverse. A conformal map of the whole sphere inside a
    /// two-cusped epicycloid.
    /// </summary>
    internal class Pj_August : ProjType
    {
        internal Pj_August(string id, string desc)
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
            pjConsts.es = 0d;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double t, c1, c, x1, x12, y1, y12;

            // (x1, y1) is the Lagrange disc of the half-longitude; the cubic then maps the disc
            // onto the epicycloid.
            t = MyMath.Tan(.5 * lp.phi, ref pj_Error);
            c1 = MyMath.Sqrt(1d - t * t, ref pj_Error);
            c = 1d + c1 * MyMath.Cos(lp.lam *= .5, ref pj_Error);
            x1 = MyMath.Sin(lp.lam, ref pj_Error) * c1 / c;
            y1 = t / c;
            xy.x = DataConst.M * x1 * (3d + (x12 = x1 * x1) - 3d * (y12 = y1 * y1));
            xy.y = DataConst.M * y1 * (3d + 3d * x12 - y12);
            return xy;
        }
    }
}
