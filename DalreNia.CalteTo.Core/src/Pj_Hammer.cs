/*
 * Forward-only spherical mapping. Proj reads the optional W and M and stores w, rm = 1/M and m =
 * M/W. Fwd uses these to stretch an equatorial Lambert azimuthal of the shrunk longitude. Proj
 * must run first, since the fields start at double.MinValue.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Hammer-Aitoff and Eckert-Greifendorff, sphere only, no inverse: the equatorial Lambert
    /// azimuthal of lam * W, stretched by M / W across and 1 / M up. W defaults to 0.5 (Hammer)
    /// and M to 1; a W or M of 0 fails with -27.
    /// </summary>
    internal class Pj_Hammer : ProjType
    {
        internal double w;
        internal double m;
        internal double rm;

        internal Pj_Hammer(string id, string desc)
        {
            w = double.MinValue;
            m = double.MinValue;
            rm = double.MinValue;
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
            if (0 != ComFunc.GetParam(pjConsts.paras, "tW", ref pj_Error).i)
            {
                // The absolute value is taken, so a negative W is used as its magnitude and only
                // zero is rejected.
                if ((w = MyMath.Abs(ComFunc.GetParam(pjConsts.paras, "dW", ref pj_Error).f, ref pj_Error)) <= 0d)
                {
                    pj_Error = -27;
                    return null;
                }
            }
            else
                w = .5;
            if (0 != ComFunc.GetParam(pjConsts.paras, "tM", ref pj_Error).i)
            {
                if ((m = MyMath.Abs(ComFunc.GetParam(pjConsts.paras, "dM", ref pj_Error).f, ref pj_Error)) <= 0d)
                {
                    pj_Error = -27;
                    return null;
                }
            }
            else
                m = 1d;
            // rm must be taken before m is divided by w. For example, W = 0.5 and M = 1 give rm =
            // 1 and m = 2.
            rm = 1d / m;
            m /= w;
            pjConsts.es = 0d;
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
            double cosphi, d;
            // lp.lam is multiplied by w in place, so the sine below uses the shrunk longitude. For
            // example, with W = 0.5, phi = 0 and lam = pi: lam becomes pi/2, d = sqrt 2, x = 2 *
            // sqrt 2 ≈ 2.83 and y = 0.
            d = MyMath.Sqrt(2d / (1d + (cosphi = MyMath.Cos(lp.phi, ref pj_Error)) * MyMath.Cos(lp.lam *= w, ref pj_Error)), ref pj_Error);
            xy.x = m * d * cosphi * MyMath.Sin(lp.lam, ref pj_Error);
            xy.y = rm * d * MyMath.Sin(lp.phi, ref pj_Error);
            return xy;
        }
    }
}
