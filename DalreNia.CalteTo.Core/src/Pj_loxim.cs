/*
 * Spherical projection set by a central latitude lat_1. Proj caches phi1, its cosine and tan(π/4 +
 * phi1/2) on the instance and forces es to 0. Fwd and Inv use those cached values, so Proj must
 * run first; Fact throws.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    class Pj_Loxim:ProjType
    {
        internal double phi1;
        internal double cosphi1;
        internal double tanphi1;
        internal Pj_Loxim(string id, string desc)
        {
            phi1 = double.MinValue;
            cosphi1 = double.MinValue;
            tanphi1 = double.MinValue;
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
            this.phi1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
            // A latitude whose cosine is below DataConst.EPS08, at or near a pole, is rejected
            // with -22, since Inv divides by cosphi1.
            if ((this.cosphi1 = MyMath.Cos(this.phi1,ref pj_Error)) < DataConst.EPS08) {
                pj_Error = -22;
                return null;
            }
            this.tanphi1 = MyMath.Tan(DataConst.FORTPI + .5 * this.phi1,ref pj_Error);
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
            // Mirrors Fwd: φ = y + phi1, and the same three cases give λ by dividing by the factor
            // Fwd multiplied by.
            lp.phi = xy.y + this.phi1;
            if (MyMath.Abs(xy.y,ref pj_Error) < DataConst.EPS08) 
                lp.lam = xy.x / this.cosphi1;
            else if (MyMath.Abs(lp.lam = DataConst.FORTPI + .5 * lp.phi,ref pj_Error) < DataConst.EPS08 ||
                MyMath.Abs(MyMath.Abs(lp.lam,ref pj_Error) - DataConst.HALFPI,ref pj_Error) < DataConst.EPS08) 
                lp.lam = 0.0;
            else
              lp.lam = xy.x * MyMath.Log(MyMath.Tan(lp.lam,ref pj_Error) / this.tanphi1,ref pj_Error) / xy.y;
            return lp;
        }
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
           XY xy=new XY();
           xy.y = lp.phi - this.phi1;
            // Along the central parallel the log ratio below tends to 0/0, so the limit x =
            // λ·cosphi1 is used; for example φ = phi1 gives y = 0 and x = λ·cosphi1.
            if (MyMath.Abs(xy.y,ref pj_Error) < DataConst.EPS08) 
                xy.x = lp.lam * this.cosphi1;
            else {
                xy.x = DataConst.FORTPI + .5 * lp.phi;
                // When π/4 + φ/2 is near 0 or ±π/2, the tangent is 0 or unbounded and the log
                // ratio is unusable, so x is set to 0.
                if (MyMath.Abs(xy.x,ref pj_Error) < DataConst.EPS08 || MyMath.Abs(MyMath.Abs(xy.x,ref pj_Error) - DataConst.HALFPI,ref pj_Error) < DataConst.EPS08) 
                    xy.x = 0.0;
                else
                    xy.x = lp.lam * xy.y / MyMath.Log(MyMath.Tan(xy.x,ref pj_Error) / this.tanphi1,ref pj_Error);
            }
            return xy;
        }
    }
}
