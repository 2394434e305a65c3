namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// van der Grinten IV, on a sphere; forward only, as in PROJ.4. The world fits in a circle
    /// whose meridians and parallels are circular arcs.
    /// </summary>
    internal class Pj_Vandg4 : Pj_ForwardOnly
    {
        internal Pj_Vandg4(string id, string desc)
            : base(id, desc)
        {
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double x1, t, bt, ct, ft, bt2, ct2, dt, dt2;

            // The equator and the central meridian are straight and true to scale; the poles
            // map onto the central meridian.
            if (MyMath.Abs(lp.phi, ref pj_Error) < DataConst.TOL)
            {
                xy.x = lp.lam;
                xy.y = 0.0;
            }
            else if (MyMath.Abs(lp.lam, ref pj_Error) < DataConst.TOL || MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < DataConst.TOL)
            {
                xy.x = 0.0;
                xy.y = lp.phi;
            }
            else
            {
                bt = MyMath.Abs(DataConst.TWORPI * lp.phi, ref pj_Error);
                bt2 = bt * bt;
                ct = 0.5 * (bt * (8.0 - bt * (2.0 + bt2)) - 5.0)
                    / (bt2 * (bt - 1.0));
                ct2 = ct * ct;
                dt = DataConst.TWORPI * lp.lam;
                dt = dt + 1.0 / dt;
                dt = MyMath.Sqrt(dt * dt - 4.0, ref pj_Error);
                if ((MyMath.Abs(lp.lam, ref pj_Error) - DataConst.HALFPI) < 0.0) dt = -dt;
                dt2 = dt * dt;
                x1 = bt + ct; x1 *= x1;
                t = bt + 3.0 * ct;
                ft = x1 * (bt2 + ct2 * dt2 - 1.0) + (1.0 - bt2) * (
                    bt2 * (t * t + 4.0 * ct2) +
                    ct2 * (12.0 * bt * ct + 4.0 * ct2));
                x1 = (dt * (x1 + ct2 - 1.0) + 2.0 * MyMath.Sqrt(ft, ref pj_Error)) /
                    (4.0 * x1 + dt2);
                xy.x = DataConst.HALFPI * x1;
                xy.y = DataConst.HALFPI * MyMath.Sqrt(1.0 + dt * MyMath.Abs(x1, ref pj_Error) - x1 * x1, ref pj_Error);
                // The formulas work on absolute values; the quadrant comes from the input signs.
                if (lp.lam < 0.0) xy.x = -xy.x;
                if (lp.phi < 0.0) xy.y = -xy.y;
            }
            return xy;
        }
    }
}
