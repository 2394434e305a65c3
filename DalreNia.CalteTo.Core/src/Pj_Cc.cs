/*
 * Sphere-only cylindrical projection in which x is the longitude and y is tan of the latitude, and
 * Inv undoes this with atan. Proj only forces es to 0.
 */
namespace DalreNia.CalteTo.Core
{
    internal class Pj_Cc : ProjType
    {
        internal double ap;

        internal Pj_Cc(string id, string desc)
        {
            ap = double.MinValue;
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
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = default(LP);
            // No range check is needed here: atan accepts any y and returns a latitude strictly
            // inside ±HALFPI. Example: y = 1 gives phi = π/4.
            lp.phi = MyMath.Atan(xy.y, ref pj_Error);
            lp.lam = xy.x;
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            // Latitudes within EPS10 of ±HALFPI are rejected with -20 and a zero point, since tan
            // grows without bound there.
            if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10)
            {
                pj_Error = -20;
                return xy;
            }
            else
            {
                xy.x = lp.lam;
                xy.y = MyMath.Tan(lp.phi, ref pj_Error);
                return xy;
            }
        }
    }
}
