/*
 * Mercator projection with spherical and ellipsoidal forms, chosen by whether pjConsts.es is
 * nonzero. Proj only validates the optional lat_ts and, when it is given, sets the scale factor k0
 * from it. Fwd and Inv dispatch to e_forward/e_inverse or s_forward/s_inverse, which scale by k0;
 * the ellipsoidal pair relies on the local tsfn and pj_phi2 helpers. Fact throws.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    class Pj_Merc:ProjType 
    {
        internal Pj_Merc(string id, string desc)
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
            double phits=0.0;
            bool phits_tf=false;
            if (pjConsts.paras.ContainsKey("lat_ts"))
            {
                if(!string.IsNullOrEmpty(pjConsts.paras["lat_ts"]))
                {
                    // lat_ts counts only when the key exists, its text is non-empty and the t
                    // query confirms it. Its absolute value is used, and |lat_ts| ≥ π/2 is
                    // rejected with -24 and a null result.
                    if((phits_tf=ComFunc.GetParam(pjConsts.paras, "tlat_ts", ref pj_Error).t) ==true)
                    {
                        phits = MyMath.Abs(ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f, ref pj_Error);
                        if (phits >= DataConst.HALFPI)
                        {
                            pj_Error = -24;
                            return null;
                        }
                    }
                }
            }
            // Sets true scale at lat_ts: on the ellipsoid k0 = cos φ/√(1 − es·sin²φ), on the
            // sphere k0 = cos φ; for example lat_ts = 60° on the sphere gives k0 = 0.5. Without
            // lat_ts, k0 is left as it was.
            if (pjConsts.es != 0)
            {
                if (phits_tf)
                    pjConsts.k0 = pj_msfn(MyMath.Sin(phits,ref pj_Error), MyMath.Cos(phits,ref pj_Error), pjConsts.es, ref pj_Error);
            }
            else
            {
                if (phits_tf)
                    pjConsts.k0 = MyMath.Cos(phits,ref pj_Error);
            }
            return pjConsts;
        }
        double pj_msfn(double sinphi,double cosphi,double es, ref int pj_Error)
        {
            return cosphi / MyMath.Sqrt(1.0 - es * sinphi * sinphi,ref pj_Error);
        }
        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            if (pjConsts.es != 0)
            {
                return e_inverse(xy, pjConsts, ref pj_Error);
            }
            else
                return s_inverse(xy, pjConsts, ref pj_Error);
        }
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            if (pjConsts.es != 0)
            {
                return e_forward(lp, pjConsts, ref pj_Error);
            }
            else
                return s_forward(lp, pjConsts, ref pj_Error);
        }
        XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            // Poles map to infinite y, so latitudes within DataConst.EPS10 of ±π/2 are rejected
            // with -20.
            if (MyMath.Abs(MyMath.Abs(lp.phi,ref pj_Error) - DataConst.HALFPI,ref pj_Error) <= DataConst.EPS10)
            {
                pj_Error = -20;
                return xy;
            }
            xy.x = pjConsts.k0 * lp.lam;
            // y = −k0·ln(tsfn(φ)), reading pjConsts.e as the caller left it; on the equator tsfn
            // is 1 and y is 0.
            xy.y = -pjConsts.k0 * MyMath.Log(this.tsfn(lp.phi,MyMath.Sin(lp.phi,ref pj_Error),pjConsts.e,ref pj_Error),ref pj_Error);
            return xy;
        }
        XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            if (MyMath.Abs(MyMath.Abs(lp.phi,ref pj_Error) - DataConst.HALFPI,ref pj_Error) <= DataConst.EPS10)
            {
                pj_Error = -20;
                return xy;
            }
            xy.x = pjConsts.k0 * lp.lam;
            // φ = 0 gives tan(π/4) = 1 and y = 0; φ = 45° gives y = k0·ln(tan 67.5°) ≈ 0.8814·k0.
            xy.y = pjConsts.k0 * MyMath.Log(MyMath.Tan(DataConst.FORTPI+0.5*lp.phi,ref pj_Error),ref pj_Error);
            return xy;
        }
        //corresponding C:pj_merc.c,select 't'
        LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            lp = new LP();
            // exp(−y/k0) recovers the ts value whose logarithm the forward step took, and pj_phi2
            // turns it back into a latitude.
            if ((lp.phi = pj_phi2(MyMath.Exp(-xy.y / pjConsts.k0,ref pj_Error), pjConsts.e,ref pj_Error)) == double.PositiveInfinity)
            {
                pj_Error = -20;
                return lp;
            }
            lp.lam = xy.x / pjConsts.k0;
            return lp;
        }
        LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            // Closed-form inverse of s_forward: y = 0 gives atan(1) = π/4 and φ = 0.
            lp.phi = DataConst.HALFPI - 2.0 * MyMath.Atan(MyMath.Exp(-xy.y / pjConsts.k0,ref pj_Error),ref pj_Error);
            lp.lam = xy.x / pjConsts.k0;
            return lp;
        }
        //ts function
        double tsfn(double phi, double sinphi, double e, ref int pj_Error)
        {
            // ts = tan((π/2 − φ)/2) / ((1 − e·sin φ)/(1 + e·sin φ))^(e/2); with e = 0 it reduces
            // to the spherical tan((π/2 − φ)/2).
            sinphi *= e;
            return (MyMath.Tan(.5 * (DataConst.HALFPI - phi),ref pj_Error) /
            MyMath.Pow((1.0 - sinphi) / (1.0 + sinphi), .5 * e,ref pj_Error));
        }
        //pj_phi2 function 
        double pj_phi2(double ts, double e, ref int pj_Error)
        {
            double eccnth;
            double Phi;     /* current latitude */
            double con;     /* temporary angle */
            double dphi;    /* current delta phi */
            int i;
            eccnth = .5 * e;
            // Starts from the spherical latitude for ts and re-evaluates with the eccentricity
            // correction at the current estimate. It stops when the change is at most
            // DataConst.TOL or after DataConst.N_ITER passes.
            Phi = DataConst.HALFPI - 2.0 * MyMath.Atan(ts,ref pj_Error);
            i = DataConst.N_ITER;
            do
            {
                con = e * MyMath.Sin(Phi,ref pj_Error);
                dphi = DataConst.HALFPI - 2.0 * MyMath.Atan(ts * MyMath.Pow((1.0 - con) / (1.0 + con),eccnth,ref pj_Error),ref pj_Error) - Phi;
                Phi += dphi;
            }
            while (MyMath.Abs(dphi,ref pj_Error) > DataConst.TOL && --i > 0);
            // Non-convergence sets -18, but the last estimate is still returned, so callers must
            // check pj_Error.
            if (i <= 0) pj_Error = -18;
            return Phi;
        }
    }
}
