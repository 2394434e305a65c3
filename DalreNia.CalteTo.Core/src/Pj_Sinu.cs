using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Sinusoidal (Sanson-Flamsteed). On the sphere it is the generalised sinusoid of Pj_Eck6 with
    /// m = 0 and n = 1, so x = lam * cos(phi) and y = phi, and it uses those Fwd and Inv. On the
    /// ellipsoid y is the meridian distance and x the parallel's radius times lam.
    /// </summary>
    class Pj_Sinu : Pj_Eck6
    {
        internal Pj_Sinu(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            if (null == (en = ComFunc.pj_enfn(pjConsts.es)))
                return null;
            if (0 == pjConsts.es)
            {
                n = 1.0;
                m = 0.0;
                // C_y = sqrt((m + 1) / n) = 1 and C_x = C_y / (m + 1) = 1.
                C_x = (C_y = MyMath.Sqrt((m + 1.0) / n, ref pj_Error)) / (m + 1.0);
            }
            return pjConsts;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            if (0 == pjConsts.es)
                return base.Inv(xy, pjConsts, ref pj_Error);
            return e_inverse(xy, pjConsts, ref pj_Error);
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            if (0 == pjConsts.es)
                return base.Fwd(lp, pjConsts, ref pj_Error);
            return e_forward(lp, pjConsts, ref pj_Error);
        }

        private XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double s, c;

            xy.y = ComFunc.pj_mlfn(lp.phi, s = MyMath.Sin(lp.phi, ref pj_Error), c = MyMath.Cos(lp.phi, ref pj_Error), en);
            xy.x = lp.lam * c / MyMath.Sqrt(1.0 - pjConsts.es * s * s, ref pj_Error);
            return xy;
        }

        private LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double s;

            if ((s = MyMath.Abs(lp.phi = ComFunc.pj_inv_mlfn(xy.y, pjConsts.es, en, ref pj_Error), ref pj_Error)) < DataConst.HALFPI)
            {
                s = MyMath.Sin(lp.phi, ref pj_Error);
                lp.lam = xy.x * MyMath.Sqrt(1.0 - pjConsts.es * s * s, ref pj_Error) / MyMath.Cos(lp.phi, ref pj_Error);
            }
            // At a pole (within EPS10) every longitude is the same point, so lam is 0; beyond the
            // pole y is out of range and fails with -20.
            else if ((s - DataConst.EPS10) < DataConst.HALFPI)
                lp.lam = 0.0;
            else
                pj_Error = -20;
            return lp;
        }
    }
}
