/*
 * Projects latitude/longitude onto a plane with Airy's azimuthal formula on a sphere. Proj reads
 * lat_b and no_cut and precomputes the constant Cb. It then picks one of four aspects from the
 * origin latitude phi0, caching its sine and cosine for the oblique one, and forces es to 0. Fwd
 * reads mode, Cb and these cached values, and scales the direction to each point by a radius Krho
 * that depends on its angular distance z from the centre.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Airy minimum-error azimuthal, sphere only, no inverse. lat_b is the radius of the region of
    /// least error; no_cut keeps points beyond the hemisphere instead of rejecting them.
    /// </summary>
    internal class Pj_Airy : ProjType
    {
        /// <summary>
        /// Aspect codes stored in mode: centre at the north pole, at the south pole, on the
        /// equator, or elsewhere.
        /// </summary>
        private const int N_POLE = 0;
        private const int S_POLE = 1;
        private const int EQUIT = 2;
        private const int OBLIQ = 3;

        /// <summary>
        /// Latitude of the polar centre, +π/2 or −π/2, used only in the polar branch of Fwd.
        /// </summary>
        internal double p_halfpi;
        internal double sinph0;
        internal double cosph0;
        internal double Cb;
        internal int mode;
        internal int no_cut;

        internal Pj_Airy(string id, string desc)
        {
            p_halfpi = double.MinValue;
            sinph0 = double.MinValue;
            cosph0 = double.MinValue;
            Cb = double.MinValue;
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
            double beta;
            no_cut = ComFunc.GetParam(pjConsts.paras, "bno_cut", ref pj_Error).i;
            // beta is half the angular radius π/2 − lat_b. For lat_b = 0: beta = π/4, tan β = 1
            // and ln cos β ≈ −0.3466, so the next lines give Cb = 1·1·(−0.3466) ≈ −0.3466, since
            // the *= squares Cb and multiplies by the logarithm in one statement.
            beta = 0.5 * (DataConst.HALFPI - ComFunc.GetParam(pjConsts.paras, "rlat_b", ref pj_Error).f);
            // Cb = ln(cos beta) / tan^2 beta; the limit for beta -> 0 is -1/2.
            if (MyMath.Abs(beta, ref pj_Error) < DataConst.EPS10)
                Cb = -0.5;
            else
            {
                Cb = 1d / MyMath.Tan(beta, ref pj_Error);
                Cb *= Cb * MyMath.Log(MyMath.Cos(beta, ref pj_Error), ref pj_Error);
            }
            // A phi0 within EPS10 of a pole chooses a polar aspect, and one within EPS10 of 0 the
            // equatorial one; only the oblique aspect needs sinph0 and cosph0.
            if (MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10)
            {
                if (pjConsts.phi0 < 0d)
                {
                    p_halfpi = -DataConst.HALFPI;
                    mode = S_POLE;
                }
                else
                {
                    p_halfpi = DataConst.HALFPI;
                    mode = N_POLE;
                }
            }
            else
            {
                if (MyMath.Abs(pjConsts.phi0, ref pj_Error) < DataConst.EPS10)
                    mode = EQUIT;
                else
                {
                    mode = OBLIQ;
                    sinph0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
                    cosph0 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
                }
            }
            // es = 0 makes the projection spherical, whatever ellipsoid was given.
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
            double sinlam, coslam, cosphi, sinphi, t, s, Krho, cosz;

            sinlam = MyMath.Sin(lp.lam, ref pj_Error);
            coslam = MyMath.Cos(lp.lam, ref pj_Error);
            switch (mode)
            {
                case EQUIT:
                case OBLIQ:
                    sinphi = MyMath.Sin(lp.phi, ref pj_Error);
                    cosphi = MyMath.Cos(lp.phi, ref pj_Error);
                    // cosz is the cosine of the angular distance from the centre. On the equator,
                    // sin phi0 = 0 and cos phi0 = 1 reduce the oblique formula to cos phi·cos lam.
                    cosz = cosphi * coslam;
                    if (mode == OBLIQ)
                        cosz = sinph0 * sinphi + cosph0 * cosz;
                    // cos z < 0 is the far hemisphere.
                    if (0 == no_cut && cosz < -DataConst.EPS10)
                    {
                        pj_Error = -20;
                        return xy;
                    }
                    if (MyMath.Abs(s = 1d - cosz, ref pj_Error) > DataConst.EPS10)
                    {
                        // With t = cos²(z/2) and s = 2·sin²(z/2), Krho = −ln t / s − Cb / t. As z
                        // → 0, −ln t / s tends to 1/2, which gives 0.5 − Cb when s is within EPS10
                        // of 0.
                        t = 0.5 * (1d + cosz);
                        Krho = -MyMath.Log(t, ref pj_Error) / s - Cb / t;
                    }
                    else
                        Krho = 0.5 - Cb;
                    // Krho multiplies the east and north components cos phi·sin lam and cos
                    // phi0·sin phi − sin phi0·cos phi·cos lam, whose length is sin z.
                    xy.x = Krho * cosphi * sinlam;
                    if (mode == OBLIQ)
                        xy.y = Krho * (cosph0 * sinphi - sinph0 * cosphi * coslam);
                    else
                        xy.y = Krho * sinphi;
                    break;
                case S_POLE:
                case N_POLE:
                    // lp.phi becomes the distance from the centre pole.
                    lp.phi = MyMath.Abs(p_halfpi - lp.phi, ref pj_Error);
                    if (0 == no_cut && (lp.phi - DataConst.EPS10) > DataConst.HALFPI)
                    {
                        pj_Error = -20;
                        return xy;
                    }
                    // lp.phi is halved to z/2 in place, and Krho = −2·(ln cos(z/2)/tan(z/2) +
                    // Cb·tan(z/2)). On the north pole y is negated, so lam = 0 points to negative
                    // y.
                    if ((lp.phi *= 0.5) > DataConst.EPS10)
                    {
                        t = MyMath.Tan(lp.phi, ref pj_Error);
                        Krho = -2d * (MyMath.Log(MyMath.Cos(lp.phi, ref pj_Error), ref pj_Error) / t + t * Cb);
                        xy.x = Krho * sinlam;
                        xy.y = Krho * coslam;
                        if (mode == N_POLE)
                            xy.y = -xy.y;
                    }
                    else
                        xy.x = xy.y = 0d;
                    break;
            }
            return xy;
        }
    }
}
