/*
 * Implements a spherical projection. Proj forces es to 0, Fwd maps longitude and latitude to x and
 * y, and Inv reverses the mapping, both scaled by DataConst.FXC_Collg and FYC_Collg. Fact is not
 * implemented and throws.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    class Pj_Collg:ProjType
    {
        internal Pj_Collg(string id, string desc)
        {
            this.id = id;
            this.desc = desc;
            pjConsts = new PJconsts();
            _InitPJconsts();
        }
        void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();

            pjConsts.es = 0;
            return pjConsts;
        }
        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            lp = new LP();
            // y/FYC_Collg − 1 equals −s from Fwd, so t = 1 − s² equals sin φ; for example y = 0
            // gives s = 1, t = 0 and φ = 0.
            lp.phi = xy.y /DataConst.FYC_Collg  - 1.0;
            double t;
            lp.phi = t = 1.0 - lp.phi * lp.phi;   /* t == r^2 */
            // A t with magnitude of 1 or more is accepted only within DataConst.ONEEPS and then
            // snapped to ±π/2; anything beyond that sets -20.
            if (MyMath.Abs(t,ref pj_Error) < 1.0)
                lp.phi = MyMath.Asin(lp.phi,ref pj_Error);
            else if (MyMath.Abs(lp.phi,ref pj_Error) > DataConst.ONEEPS) {
                pj_Error = -20;
                return lp;
            }
            else
                lp.phi = lp.phi < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
            lp.lam = t = 1.0 - MyMath.Sin(lp.phi,ref pj_Error);
            // λ divides by FXC_Collg·√(1 − sin φ); at the pole that factor is zero, so λ is
            // returned as 0 instead.
            lp.lam = t <= 0.0 ? 0.0 : xy.x / (DataConst.FXC_Collg * MyMath.Sqrt(lp.lam,ref pj_Error));
            return lp;
        }
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy=new XY();
            // s = √(1 − sin φ), clamped to 0 at φ = π/2. φ = 0 gives s = 1, so y = 0 and x =
            // FXC_Collg·λ, while the pole gives x = 0 and y = FYC_Collg.
            if ((xy.y = 1.0 - MyMath.Sin(lp.phi,ref pj_Error)) <= 0.0) xy.y = 0.0;
            else xy.y = MyMath.Sqrt(xy.y,ref pj_Error);
            xy.x = DataConst.FXC_Collg * lp.lam * xy.y;
            xy.y = DataConst.FYC_Collg * (1.0 - xy.y);
            return xy;
        }
    }
}
