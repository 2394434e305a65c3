namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// August epicycloidal, sphere only, no inverse. A conformal map of the whole sphere inside a
    /// two-cusped epicycloid.
    /// </summary>
    internal class Pj_August : Pj_ForwardOnly
    {
        internal Pj_August(string id, string desc)
            : base(id, desc)
        {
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
