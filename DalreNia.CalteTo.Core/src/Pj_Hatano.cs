/*
 * Spherical mapping with separate constants for each hemisphere. Fwd solves for an auxiliary angle
 * by Newton iteration, halves it, and takes the north or south constants from the sign of phi. Inv
 * reverses this in closed form and picks the constants from the sign of y. Proj only forces a
 * sphere, and the class keeps no fields of its own.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Hatano asymmetrical equal-area, sphere only: a Mollweide-like auxiliary angle with
    /// different constants north and south of the equator.
    /// </summary>
    internal class Pj_Hatano : ProjType
    {
        internal Pj_Hatano(string id, string desc)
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

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double th1, c;
            int i;

            // Newton steps on theta + sin(theta) = C sin(phi); lp.phi ends as theta.
            c = MyMath.Sin(lp.phi, ref pj_Error) * (lp.phi < 0d ? DataConst.CS : DataConst.CN);
            for (i = DataConst.NITER_Hatano; i > 0; --i)
            {
                // Newton step with f = theta + sin theta - c and f' = 1 + cos theta. The loop ends
                // when a step falls below EPS07 or after NITER_Hatano steps, whichever comes
                // first.
                lp.phi -= th1 = (lp.phi + MyMath.Sin(lp.phi, ref pj_Error) - c) / (1d + MyMath.Cos(lp.phi, ref pj_Error));
                if (MyMath.Abs(th1, ref pj_Error) < DataConst.EPS07) break;
            }
            // phi is halved in place, and the sign of the half angle then picks the y constant.
            xy.x = DataConst.FXC_Hatano * lp.lam * MyMath.Cos(lp.phi *= .5, ref pj_Error);
            xy.y = MyMath.Sin(lp.phi, ref pj_Error) * (lp.phi < 0d ? DataConst.FYCS : DataConst.FYCN);
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double th;

            // The sign of y picks the hemisphere, undoing the choice made in Fwd.
            th = xy.y * (xy.y < 0d ? DataConst.RYCS : DataConst.RYCN);
            // Values just past 1 in magnitude, up to ONETOL_Hatano, clamp to 90 degrees. Beyond
            // that, error -20 is set and a default LP is returned.
            if (MyMath.Abs(th, ref pj_Error) > 1d)
            {
                if (MyMath.Abs(th, ref pj_Error) > DataConst.ONETOL_Hatano)
                {
                    pj_Error = -20;
                    return lp;
                }
                else
                    th = th > 0d ? DataConst.HALFPI : -DataConst.HALFPI;
            }
            else
                th = MyMath.Asin(th, ref pj_Error);
            // lam is computed before th is doubled because it needs the half angle.
            lp.lam = DataConst.RXC_Hatano * xy.x / MyMath.Cos(th, ref pj_Error);
            // th is doubled back to the full auxiliary angle for theta + sin theta.
            th += th;
            lp.phi = (th + MyMath.Sin(th, ref pj_Error)) * (xy.y < 0d ? DataConst.RCS : DataConst.RCN);
            // The same tolerance applies. On failure a new default LP is returned, which discards
            // the lam already computed.
            if (MyMath.Abs(lp.phi, ref pj_Error) > 1d)
            {
                if (MyMath.Abs(lp.phi, ref pj_Error) > DataConst.ONETOL_Hatano)
                {
                    pj_Error = -20;
                    return new LP();
                }
                else
                    lp.phi = lp.phi > 0d ? DataConst.HALFPI : -DataConst.HALFPI;
            }
            else
                lp.phi = MyMath.Asin(lp.phi, ref pj_Error);
            return lp;
        }
    }
}
