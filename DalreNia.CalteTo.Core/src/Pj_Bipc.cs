/*
 * Projects spherical longitude and latitude onto the plane with two oblique conformal cones, and
 * back again. Proj reads the integer parameter "bns" into noskew and forces es to 0, so Proj must
 * run before Fwd or Inv. Fwd picks a cone from the point's azimuth, turns the angular distance z
 * from that cone's pole into a radius, stretches the radius inside the overlap zone and offsets y
 * to that cone's apex. Inv undoes the rotation, picks the cone by the sign of x and iterates the
 * radius back to z. Failures set pj_Error to -20 and return whatever was filled so far.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Bipolar oblique conic conformal (the Americas), sphere only. Two oblique cones with poles
    /// in the Pacific and the Atlantic meet along a line. With ns the plane is turned by the azimuth
    /// Azc so that the result is not skewed.
    /// </summary>
    internal class Pj_Bipc : ProjType
    {
        /// <summary>
        /// Nonzero turns the output by Azc; it is 0 until Proj sets it.
        /// </summary>
        internal int noskew;

        internal Pj_Bipc(string id, string desc)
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
            // Any ellipsoid the caller gave is discarded by the next line.
            noskew = ComFunc.GetParam(pjConsts.paras, "bns", ref pj_Error).i;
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
            double cphi, sphi, tphi, t, al, Az, z, Av, cdlam, sdlam, r;
            bool tag;

            cphi = MyMath.Cos(lp.phi, ref pj_Error);
            sphi = MyMath.Sin(lp.phi, ref pj_Error);
            // sdlam first holds the longitude difference lamB - lam and is then overwritten with
            // its sine.
            cdlam = MyMath.Cos(sdlam = DataConst.lamB - lp.lam, ref pj_Error);
            sdlam = MyMath.Sin(sdlam, ref pj_Error);
            // At a pole tan(phi) is infinite, so the azimuth is fixed at pi for the south pole and
            // 0 for the north; tphi set to infinity tells the second-cone branch to keep this Az.
            if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10)
            {
                Az = lp.phi < 0d ? DataConst.PI : 0d;
                tphi = double.PositiveInfinity;
            }
            else
            {
                tphi = sphi / cphi;
                Az = MyMath.Atan2(sdlam, DataConst.C45 * (tphi - cdlam), ref pj_Error);
            }
            // Azimuths beyond Azba from the first pole belong to the second cone.
            if (tag = (Az > DataConst.Azba))
            {
                // The second pole's longitude difference is measured as lam + R110.
                cdlam = MyMath.Cos(sdlam = lp.lam + DataConst.R110, ref pj_Error);
                sdlam = MyMath.Sin(sdlam, ref pj_Error);
                // z is the cosine of the angular distance from the second pole; a magnitude beyond
                // ONEEPS gives error -20.
                z = DataConst.S20 * sphi + DataConst.C20 * cphi * cdlam;
                if (MyMath.Abs(z, ref pj_Error) > 1d)
                {
                    if (MyMath.Abs(z, ref pj_Error) > DataConst.ONEEPS) { pj_Error = -20; return xy; }
                    else z = z < 0d ? -1d : 1d;
                }
                else
                    z = MyMath.Acos(z, ref pj_Error);
                if (tphi != double.PositiveInfinity)
                    Az = MyMath.Atan2(sdlam, (DataConst.C20 * tphi - DataConst.S20 * cdlam), ref pj_Error);
                // Av is the cone axis azimuth the plane angle is measured from; y starts at this
                // cone's apex, +rhoc.
                Av = DataConst.Azab;
                xy.y = DataConst.rhoc;
            }
            else
            {
                z = DataConst.S45 * (sphi + cphi * cdlam);
                if (MyMath.Abs(z, ref pj_Error) > 1d)
                {
                    if (MyMath.Abs(z, ref pj_Error) > DataConst.ONEEPS) { pj_Error = -20; return xy; }
                    else z = z < 0d ? -1d : 1d;
                }
                else
                    z = MyMath.Acos(z, ref pj_Error);
                Av = DataConst.Azba;
                // The first cone's apex lies at -rhoc.
                xy.y = -DataConst.rhoc;
            }
            if (z < 0d) { pj_Error = -20; return xy; }
            // Plain conic radius F tan^n(z/2); t keeps tan^n(z/2) for the overlap test.
            r = DataConst.F * (t = MyMath.Pow(MyMath.Tan(.5 * z, ref pj_Error), DataConst.n, ref pj_Error));
            // A negative half-angle means z exceeds R104, which is an error.
            if ((al = .5 * (DataConst.R104 - z)) < 0d) { pj_Error = -20; return xy; }
            // Half-angle of the zone where the two cones overlap at this distance.
            al = (t + MyMath.Pow(MyMath.Tan(al, ref pj_Error), DataConst.n, ref pj_Error)) / DataConst.T;
            if (MyMath.Abs(al, ref pj_Error) > 1d)
            {
                if (MyMath.Abs(al, ref pj_Error) > DataConst.ONEEPS) { pj_Error = -20; return xy; }
                else al = al < 0d ? -1d : 1d;
            }
            else
                al = MyMath.Acos(al, ref pj_Error);
            // t is the plane angle n(Av - Az); inside the overlap zone (|t| < al) the radius is
            // divided by cos(al ± t), with the sign set by the cone.
            if (MyMath.Abs(t = DataConst.n * (Av - Az), ref pj_Error) < al)
                r /= MyMath.Cos(al + (tag ? t : -t), ref pj_Error);
            xy.x = r * MyMath.Sin(t, ref pj_Error);
            // The second cone's radius runs downward from +rhoc, the first cone's upward from
            // -rhoc.
            xy.y += (tag ? -r : r) * MyMath.Cos(t, ref pj_Error);
            if (0 != noskew)
            {
                t = xy.x;
                xy.x = -xy.x * DataConst.cAzc - xy.y * DataConst.sAzc;
                xy.y = -xy.y * DataConst.cAzc + t * DataConst.sAzc;
            }
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double t, r, rp, rl, al, z = 0d, fAz, Az, s, c, Av;
            bool neg;
            int i;

            // The caller's xy is changed in place.
            if (0 != noskew)
            {
                t = xy.x;
                // Inverse of the forward rotation, so Inv(Fwd(p)) matches when noskew is the same.
                xy.x = -xy.x * DataConst.cAzc + xy.y * DataConst.sAzc;
                xy.y = -xy.y * DataConst.cAzc - t * DataConst.sAzc;
            }
            // x < 0 marks the second cone; y becomes the distance below its apex at rhoc.
            if (neg = (xy.x < 0d))
            {
                xy.y = DataConst.rhoc - xy.y;
                s = DataConst.S20;
                c = DataConst.C20;
                Av = DataConst.Azab;
            }
            else
            {
                xy.y += DataConst.rhoc;
                s = DataConst.S45;
                c = DataConst.C45;
                Av = DataConst.Azba;
            }
            // rp keeps the plane radius fixed, rl holds the previous estimate.
            rl = rp = r = MyMath.Hypot(xy.x, xy.y);
            fAz = MyMath.Abs(Az = MyMath.Atan2(xy.x, xy.y, ref pj_Error), ref pj_Error);
            // Fixed-point loop: z inverts r = F tan^n(z/2), al is recomputed as in Fwd, and within
            // the overlap the radius is re-estimated as rp cos(al ± Az); it stops once successive
            // radii differ by less than EPS10.
            for (i = DataConst.NITER; i > 0; --i)
            {
                z = 2d * MyMath.Atan(MyMath.Pow(r / DataConst.F, 1 / DataConst.n, ref pj_Error), ref pj_Error);
                al = MyMath.Acos((MyMath.Pow(MyMath.Tan(.5 * z, ref pj_Error), DataConst.n, ref pj_Error) +
                    MyMath.Pow(MyMath.Tan(.5 * (DataConst.R104 - z), ref pj_Error), DataConst.n, ref pj_Error)) / DataConst.T, ref pj_Error);
                if (fAz < al)
                    r = rp * MyMath.Cos(al + (neg ? Az : -Az), ref pj_Error);
                if (MyMath.Abs(rl - r, ref pj_Error) < DataConst.EPS10)
                    break;
                rl = r;
            }
            // NITER steps without settling.
            if (0 == i) { pj_Error = -20; return lp; }
            // Plane angle back to an azimuth from the chosen pole.
            Az = Av - Az / DataConst.n;
            // Spherical triangle from the pole (sine s, cosine c), the distance z and the azimuth
            // Az.
            lp.phi = MyMath.Asin(s * MyMath.Cos(z, ref pj_Error) + c * MyMath.Sin(z, ref pj_Error) * MyMath.Cos(Az, ref pj_Error), ref pj_Error);
            lp.lam = MyMath.Atan2(MyMath.Sin(Az, ref pj_Error), c / MyMath.Tan(z, ref pj_Error) - s * MyMath.Cos(Az, ref pj_Error), ref pj_Error);
            // Longitude back from the chosen pole's reference meridian.
            if (neg)
                lp.lam -= DataConst.R110;
            else
                lp.lam = DataConst.lamB - lp.lam;
            return lp;
        }
    }
}
