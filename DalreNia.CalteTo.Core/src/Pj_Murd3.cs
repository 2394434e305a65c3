/*
 * Implements a spherical conic-style projection whose constants come from two latitudes. Proj must
 * run first: through phi12 it reads the rlat parameters into del[1] (half their difference) and
 * sig (half their sum). It then fills rho_c, rho_0 and n, which Fwd and Inv read. Until Proj
 * succeeds those fields hold double.MinValue. Fact throws.
 */
using System;


namespace DalreNia.CalteTo.Core
{
    class Pj_Murd3 : ProjType
    {
        internal double n;
        internal double rho_c;
        internal double rho_0;
        internal double sig;
        internal double c1;
        internal double c2;

        internal Pj_Murd3(string id, string desc)
        {
            n = double.MinValue;
            rho_c = double.MinValue;
            rho_0 = double.MinValue;
            sig = double.MinValue;
            c1 = double.MinValue;
            c2 = double.MinValue;

            this.id = id;
            this.desc = desc;
            pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }
        /// <summary>
        /// A null pjConsts is replaced with a new instance, and on a phi12 error that code goes
        /// into pj_Error and null is returned. Example: rlat_1 0.2 and rlat_2 0.6 give del[1] 0.2
        /// and sig 0.4, so rho_c = 0.2/(tan 0.4 · tan 0.2) + 0.4 and rho_0 = rho_c − phi0. Setting
        /// es to 0 clears the eccentricity squared.
        /// </summary>
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts)
                pjConsts = new PJconsts();

            double[] del = new double[2];

            int ret;
            if (!((ret = phi12(pjConsts, del, ref pj_Error)) == 0))
            {
                pj_Error = ret;
                return null;
            }

            rho_c = del[1] / (MyMath.Tan(sig, ref pj_Error) *
                MyMath.Tan(del[1], ref pj_Error)) + sig;
            rho_0 = rho_c - pjConsts.phi0;
            n = MyMath.Sin(sig, ref pj_Error) * MyMath.Sin(del[1], ref pj_Error) * MyMath.Tan(del[1], ref pj_Error) / (del[1] * del[1]);
            pjConsts.es = 0;
            return pjConsts;

        }
        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// Reverses Fwd. y is re-measured from rho_0 and rho is the radial distance. When n is
        /// negative, rho, x and y are all negated so that Atan2 gives the angle in the matching
        /// half-plane before it is divided by n.
        /// </summary>
        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            lp = new LP();

            xy.y = rho_0 - xy.y;
            double rho;
            double x_Pow2;
            double y_Pow2;
            x_Pow2 = xy.x * xy.x;
            y_Pow2 = xy.y * xy.y;
            double addResult = x_Pow2 + y_Pow2;
            rho = MyMath.Sqrt(addResult, ref pj_Error);
            if (n < 0)
            {
                rho = -rho;
                xy.x = -xy.x;
                xy.y = -xy.y;
            }

            lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error) / n;
            lp.phi = rho_c - rho;

            return lp;
        }
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();

            double rho = rho_c - lp.phi;
            // The assignment inside the Sin call scales lp.lam by n, so the Cos on the next line
            // also uses the scaled longitude.
            xy.x = rho * MyMath.Sin(lp.lam *= n, ref pj_Error);
            xy.y = rho_0 - rho * MyMath.Cos(lp.lam, ref pj_Error);
            return xy;
        }

        /// <summary>
        /// Returns -41 when the .i value of tlat_1 or tlat_2 is zero. Returns -42 when the half
        /// difference or half sum is smaller than EPS10 in magnitude, which happens for equal or
        /// opposite latitudes. Otherwise it returns 0. del[1] and sig are set only when both tlat
        /// checks pass.
        /// </summary>
        private int phi12(PJconsts pjConsts, double[] del, ref int pj_Error)
        {
            double p1, p2;
            int err = 0;


            if ((ComFunc.GetParam(pjConsts.paras, "tlat_1", ref pj_Error).i == 0) ||
                (0 == ComFunc.GetParam(pjConsts.paras, "tlat_2", ref pj_Error).i))
            {
                err = -41;
            }
            else
            {
                p1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
                p2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
                del[1] = 0.5 * (p2 - p1);
                sig = 0.5 * (p2 + p1);
                if ((MyMath.Abs(del[1], ref pj_Error) < DataConst.EPS10) || (MyMath.Abs(sig, ref pj_Error) < DataConst.EPS10))
                    err = -42;
                else
                    err = 0;
            }

            return err;
        }


    }
}
