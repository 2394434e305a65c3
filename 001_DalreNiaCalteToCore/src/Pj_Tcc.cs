using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Transverse Central Cylindrical, on a sphere; forward only, as in PROJ.4. Points 90 degrees
    /// from the central meridian on the equator go to infinity and fail with -20.
    /// </summary>
    internal class Pj_Tcc : ProjType
    {
        internal Pj_Tcc(string id, string desc)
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
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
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
