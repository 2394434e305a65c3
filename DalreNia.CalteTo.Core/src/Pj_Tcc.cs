namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Transverse Central Cylindrical, on a sphere; forward only, as in PROJ.4. Points 90 degrees
    /// from the central meridian on the equator go to infinity and fail with -20.
    /// </summary>
    internal class Pj_Tcc : Pj_ForwardOnly
    {
        internal Pj_Tcc(string id, string desc)
            : base(id, desc)
        {
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double b, bt;

            // b is the sine of the angular distance from the central meridian.
            b = MyMath.Cos(lp.phi, ref pj_Error) * MyMath.Sin(lp.lam, ref pj_Error);
            if ((bt = 1.0 - b * b) < DataConst.EPS10)
            {
                pj_Error = -20;
                return xy;
            }
            xy.x = b / MyMath.Sqrt(bt, ref pj_Error);
            xy.y = MyMath.Atan2(MyMath.Tan(lp.phi, ref pj_Error), MyMath.Cos(lp.lam, ref pj_Error), ref pj_Error);
            return xy;
        }
    }
}
