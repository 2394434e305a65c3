/*
 * Projects points between geographic and planar coordinates for one family of equal-area azimuthal
 * formulas, on either a sphere or an ellipsoid. Proj must run first. It chooses one of four
 * aspects from the origin latitude phi0 and fills the shared fields qp, rq, dd, xmf, ymf, sinb1,
 * cosb1 and apa. Fwd and Inv then pick the ellipsoidal or spherical routine from es, and each
 * routine branches on mode. Failures are reported by setting pj_Error to -20 and returning the
 * point as far as it was computed.
 */
using System;
using System.Linq;
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Ported from : proj4
    /// </summary>
    internal class Pj_Laea : ProjType
    {
        /// <summary>
        /// Values for the mode field. Because mode starts at 0, an instance on which Proj has not
        /// run behaves as N_POLE.
        /// </summary>
        internal const int N_POLE = 0;
        internal const int S_POLE = 1;
        internal const int EQUIT = 2;
        internal const int OBLIQ = 3;
        /// <summary>
        /// Written into pj_Error when a point lies where a formula would divide by about zero or go
        /// outside its range, such as the antipode of the origin.
        /// </summary>
        private const int PJD_ERR_TOLERANCE_CONDITION = -20;

        internal Pj_Laea(string id, string desc)
        {
            this.id = id;
            this.desc = desc;
            pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            // Only the datum type is preset; the projection parameters are read later from the
            // PJconsts passed to Proj.
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        /// <summary>
        /// The double.MinValue values mean "not yet set". In the spherical case Proj sets only
        /// sinb1 and cosb1, and only for OBLIQ, so the other fields keep the MinValue in spherical
        /// use.
        /// </summary>
        internal double sinb1 = double.MinValue;   /* sin(latitude of 1st std parallel or pole) */
        internal double cosb1 = double.MinValue;   /* cos(latitude of 1st std parallel or pole) */
        internal double xmf = double.MinValue;
        internal double ymf = double.MinValue;     /* y-axis multiplier for ellipsoidal and spheroidal cases */
        internal double mmf = double.MinValue;
        internal double qp = double.MinValue;
        internal double dd = double.MinValue;      /* distances in meridional plane */
        internal double rq = double.MinValue;      /* radius divided by q in xy plane */
        internal double[] apa = null; /* authalic latitude coefficients array */
        internal int mode;

        /// <summary>
        /// Picks the aspect from t = |phi0|: within EPS10 of HALFPI gives a pole, with the sign of
        /// phi0 choosing north or south; within EPS10 of zero gives EQUIT; anything else gives
        /// OBLIQ. For example, phi0 = -HALFPI gives t = HALFPI and so S_POLE.
        /// </summary>
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            // The parameter hides the pjConsts field. If it is null, a fresh PJconsts is created
            // and returned, so the caller should keep the return value.
            if (null == pjConsts) pjConsts = new PJconsts();
            double t;
            if (MyMath.Abs((t = MyMath.Abs(pjConsts.phi0,ref pj_Error)) - DataConst.HALFPI,ref pj_Error) < DataConst.EPS10)
                this.mode = pjConsts.phi0 < 0.0 ? Pj_Laea.S_POLE : Pj_Laea.N_POLE;
            else if (MyMath.Abs(t,ref pj_Error) < DataConst.EPS10) this.mode = Pj_Laea.EQUIT;
            else this.mode = Pj_Laea.OBLIQ;
            // Fwd and Inv make the same es != 0 test, so they must get the same es given here, or
            // they will read fields this branch never set.
            if (pjConsts.es != 0.0)
            {
                pjConsts.e = MyMath.Sqrt(pjConsts.es,ref pj_Error);
                // qp is the q value at latitude 90 degrees (sinphi = 1). The forward and inverse
                // routines divide q by it to get the sine of the authalic latitude.
                qp = ComFunc.pj_qsfn(1.0, pjConsts.e, pjConsts.one_es,ref pj_Error);
                mmf = 0.5 / (1.0 - pjConsts.es);
                // apa holds the coefficients that pj_authlat later uses in e_inverse to turn an
                // authalic latitude back into a geodetic one.
                apa = ComFunc.pj_authset(pjConsts.es);
                switch (mode)
                {
                    case N_POLE:
                        dd = 1;
                        break;
                    case S_POLE:
                        dd = 1;
                        break;
                    case EQUIT:
                        // For EQUIT, rq = sqrt(qp/2) and dd = 1/rq, while xmf = 1 and ymf = qp/2.
                        dd = 1 / (rq = MyMath.Sqrt(0.5 * qp,ref pj_Error));
                        xmf = 1.0;
                        ymf = 0.5 * qp;
                        break;
                    case OBLIQ:
                        rq = MyMath.Sqrt(0.5 * qp,ref pj_Error);
                        double sinphi = MyMath.Sin(pjConsts.phi0,ref pj_Error);
                        sinb1 = ComFunc.pj_qsfn(sinphi, pjConsts.e, pjConsts.one_es,ref pj_Error) / qp;
                        cosb1 = MyMath.Sqrt(1.0 - sinb1 * sinb1,ref pj_Error);
                        dd = MyMath.Cos(pjConsts.phi0,ref pj_Error) / (MyMath.Sqrt(1.0 - pjConsts.es * sinphi * sinphi,ref pj_Error)
                             * rq * cosb1);
                        // The chained assignment first sets xmf = rq and ymf = rq/dd, and the next
                        // line makes xmf = rq*dd, so x is stretched and y shrunk by dd.
                        ymf = (xmf = rq) / dd;
                        xmf *= dd;
                        break;
                }
            }
            else
            {
                // On the sphere only the oblique aspect needs stored values, the sine and cosine
                // of phi0.
                if (mode == Pj_Laea.OBLIQ)
                {
                    sinb1 = MyMath.Sin(pjConsts.phi0,ref pj_Error);
                    cosb1 = MyMath.Cos(pjConsts.phi0,ref pj_Error);
                }
            }
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            // Both Inv and Fwd choose the routine from es, which matches the branch Proj took only
            // if es is unchanged.
            return (pjConsts.es != 0.0) ? e_inverse(xy, pjConsts, ref pj_Error) : s_inverse(xy, pjConsts, ref pj_Error);
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            return (pjConsts.es != 0.0) ? e_forward(lp, pjConsts, ref pj_Error) : s_forward(lp, pjConsts, ref pj_Error);
        }

        private XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double coslam, sinlam, sinphi, q, sinb = 0.0, cosb = 0.0, b = 0.0;
            coslam = MyMath.Cos(lp.lam,ref pj_Error);
            sinlam = MyMath.Sin(lp.lam,ref pj_Error);
            sinphi = MyMath.Sin(lp.phi,ref pj_Error);
            q = ComFunc.pj_qsfn(sinphi, pjConsts.e, pjConsts.one_es,ref pj_Error);
            if (mode == OBLIQ || mode == EQUIT)
            {
                // sinb = q/qp is the sine of the authalic latitude of the point; the polar cases
                // use q directly instead.
                sinb = q / qp;
                cosb = MyMath.Sqrt(1.0 - sinb * sinb,ref pj_Error);
            }
            switch (mode)
            {
                case OBLIQ:
                    b = 1.0 + sinb1 * sinb + cosb1 * cosb * coslam;
                    break;
                case EQUIT:
                    b = 1.0 + cosb * coslam;
                    break;
                case N_POLE:
                    // For the poles, b becomes zero at the opposite pole, and q becomes qp - q for
                    // north or qp + q for south, which is the squared polar radius.
                    b = DataConst.HALFPI + lp.phi;
                    q = qp - q;
                    break;
                case S_POLE:
                    b = lp.phi - DataConst.HALFPI;
                    q = qp + q;
                    break;
            }
            // This catches the antipode of the origin, where the next step would divide by b.
            if (MyMath.Abs(b,ref pj_Error) < DataConst.EPS10) { pj_Error = PJD_ERR_TOLERANCE_CONDITION; return xy; }
            switch (mode)
            {
                case OBLIQ:
                    xy.y = ymf * (b = MyMath.Sqrt(2.0 / b,ref pj_Error)) * (cosb1 * sinb - sinb1 * cosb * coslam);
                    xy.x = xmf * b * cosb * sinlam;
                    break;
                case EQUIT:
                    xy.y = (b = MyMath.Sqrt(2.0 / (1.0 + cosb * coslam),ref pj_Error)) * sinb * ymf;
                    xy.x = xmf * b * cosb * sinlam;
                    break;
                case N_POLE:
                case S_POLE:
                    // Worked example for N_POLE at phi = HALFPI: q equals qp, so the radius q -
                    // qp... more exactly q becomes qp - qp = 0, giving x = y = 0 at the pole. A
                    // negative q from rounding is also sent to the origin. Polar output is not
                    // scaled by xmf or ymf.
                    if (q >= 0.0)
                    {
                        xy.x = (b = MyMath.Sqrt(q,ref pj_Error)) * sinlam;
                        xy.y = coslam * ((mode == S_POLE) ? b : -b);
                    }
                    else
                        xy.x = xy.y = 0.0;
                    break;
            }
            return xy;
        }

        private XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double coslam, sinphi, cosphi;
            sinphi = MyMath.Sin(lp.phi,ref pj_Error);
            cosphi = MyMath.Cos(lp.phi,ref pj_Error);
            coslam = MyMath.Cos(lp.lam,ref pj_Error);
            switch (mode)
            {
                case EQUIT:
                case OBLIQ:
                    // The y field first holds the term 1 + cos of the angular distance from the
                    // origin, and a value of EPS10 or less means the antipode. The next line
                    // replaces it with k = sqrt(2/term). For EQUIT at lam = 0 and phi = 0, the
                    // term is 2 and k = 1, which gives the origin.
                    xy.y = (mode == EQUIT) ? 1.0 + cosphi * coslam : 1.0 + sinb1 * sinphi + cosb1 * cosphi * coslam;
                    if (xy.y <= DataConst.EPS10) { pj_Error = PJD_ERR_TOLERANCE_CONDITION; return xy; }
                    xy.x = (xy.y = MyMath.Sqrt(2.0 / xy.y,ref pj_Error)) * cosphi * MyMath.Sin(lp.lam,ref pj_Error);
                    xy.y *= (mode == EQUIT) ? sinphi : cosb1 * sinphi - sinb1 * cosphi * coslam;
                    break;
                case N_POLE:
                    // Negating coslam makes the north-polar y come out as -2 sin(pi/4 - phi/2)
                    // cos(lam), so y points away from the prime meridian.
                    coslam = -coslam;
                    // phi + phi0 is near zero only at the pole opposite the origin, where the
                    // polar radius reaches its limit of 2.
                    if (MyMath.Abs(lp.phi + pjConsts.phi0,ref pj_Error) < DataConst.EPS10) { pj_Error = PJD_ERR_TOLERANCE_CONDITION; return xy; }
                    xy.y = DataConst.FORTPI - lp.phi * 0.5;
                    xy.y = 2.0 * MyMath.Sin(xy.y,ref pj_Error);
                    xy.x = xy.y * MyMath.Sin(lp.lam,ref pj_Error);
                    xy.y *= coslam;
                    break;
                case S_POLE:
                    if (MyMath.Abs(lp.phi + pjConsts.phi0,ref pj_Error) < DataConst.EPS10) { pj_Error = PJD_ERR_TOLERANCE_CONDITION; return xy; }
                    xy.y = DataConst.FORTPI - lp.phi * 0.5;
                    xy.y = 2.0 * MyMath.Cos(xy.y,ref pj_Error);
                    xy.x = xy.y * MyMath.Sin(lp.lam,ref pj_Error);
                    xy.y *= coslam;
                    break;
            }
            return xy;
        }

        private LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double cCe, sCe, q, rho, ab = 0.0;
            switch (mode)
            {
                case EQUIT:
                case OBLIQ:
                    // This undoes the dd scaling applied by xmf and ymf in e_forward before the
                    // distance from the origin is measured.
                    xy.x /= dd;
                    xy.y *= dd;
                    // A point within EPS10 of the origin maps straight to (0, phi0), which avoids
                    // dividing by rho below.
                    if ((rho = MyMath.Hypot(xy.x, xy.y)) < DataConst.EPS10) { lp.lam = 0.0; lp.phi = pjConsts.phi0; return lp; }
                    // sCe first holds the angular distance 2*asin(rho/(2*rq)), and the sine of
                    // that angle then overwrites it.
                    sCe = 2.0 * MyMath.Asin(0.5 * rho / rq,ref pj_Error);
                    cCe = MyMath.Cos(sCe,ref pj_Error);
                    xy.x *= (sCe = MyMath.Sin(sCe,ref pj_Error));
                    if (mode == OBLIQ)
                    {
                        // ab is the sine of the authalic latitude, which pj_authlat converts after
                        // the switch.
                        q = qp * (ab = cCe * sinb1 + xy.y * sCe * cosb1 / rho);
                        xy.y = rho * cosb1 * cCe - xy.y * sinb1 * sCe;
                    }
                    else
                    {
                        q = qp * (ab = xy.y * sCe / rho);
                        xy.y = rho * cCe;
                    }
                    break;
                case N_POLE:
                    // Flipping y for the north pole matches the sign e_forward gave to north-polar
                    // y.
                    xy.y = -xy.y;
                    q = (xy.x * xy.x + xy.y * xy.y);
                    if (0.0 == q)
                    {
                        lp.lam = 0.0;
                        lp.phi = pjConsts.phi0;
                        return lp;
                    }
                    ab = 1.0 - q / qp;
                    if (mode == S_POLE)
                        ab = -ab;
                    break;
                case S_POLE:
                    q = (xy.x * xy.x + xy.y * xy.y);
                    if (0.0 == q)
                    {
                        lp.lam = 0.0;
                        lp.phi = pjConsts.phi0;
                        return lp;
                    }
                    // For S_POLE the test below always holds, so ab = -(1 - q/qp). At q = qp, ab
                    // is 0, which is the authalic equator.
                    ab = 1.0 - q / qp;
                    if (mode == S_POLE)
                        ab = -ab;
                    break;
            }
            lp.lam = MyMath.Atan2(xy.x, xy.y,ref pj_Error);
            // pj_authlat uses the apa coefficients from Proj to turn the authalic latitude
            // asin(ab) back into a geodetic latitude.
            lp.phi = ComFunc.pj_authlat(MyMath.Asin(ab,ref pj_Error), apa,ref pj_Error);
            return lp;
        }

        private LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double cosz = 0.0, rh, sinz = 0.0;
            rh = MyMath.Hypot(xy.x, xy.y);
            // Spherical output lies within a disk of radius 2, so rh/2 above 1 cannot be inverted.
            // For example, rh = 2 gives an angular distance of exactly pi, the antipode.
            if ((lp.phi = rh * 0.5) > 1.0)
            {
                pj_Error = PJD_ERR_TOLERANCE_CONDITION;
                return lp;
            }
            // lp.phi holds the angular distance c = 2*asin(rh/2) until the switch turns it into a
            // latitude.
            lp.phi = 2.0 * MyMath.Asin(lp.phi,ref pj_Error);
            if (mode == OBLIQ || mode == EQUIT)
            {
                sinz = MyMath.Sin(lp.phi,ref pj_Error);
                cosz = MyMath.Cos(lp.phi,ref pj_Error);
            }
            switch (mode)
            {
                case EQUIT:
                    if (MyMath.Abs(rh,ref pj_Error) <= DataConst.EPS10) lp.phi = 0.0;
                    else lp.phi = MyMath.Asin(xy.y * sinz / rh,ref pj_Error);
                    xy.x *= sinz;
                    xy.y = cosz * rh;
                    break;
                case OBLIQ:
                    if (MyMath.Abs(rh,ref pj_Error) <= DataConst.EPS10) lp.phi = pjConsts.phi0;
                    else lp.phi = MyMath.Asin(cosz * sinb1 + xy.y * sinz * cosb1 / rh,ref pj_Error);
                    xy.x *= sinz * cosb1;
                    xy.y = (cosz - MyMath.Sin(lp.phi,ref pj_Error) * sinb1) * rh;
                    // Clearing tiny y values lets the longitude rule below return 0 rather than an
                    // atan2 of rounding noise.
                    if (MyMath.Abs(xy.y,ref pj_Error) < 1e-18) xy.y = 0.0;
                    break;
                case N_POLE:
                    xy.y = -xy.y;
                    // For the poles the latitude is HALFPI - c for north and c - HALFPI for south.
                    // For example, c = 0 gives phi = HALFPI at the north pole.
                    lp.phi = DataConst.HALFPI - lp.phi;
                    break;
                case S_POLE:
                    lp.phi -= DataConst.HALFPI;
                    break;
            }
            // In EQUIT and OBLIQ a y of zero gives a longitude of 0, but the polar cases always
            // use atan2.
            lp.lam = (xy.y == 0.0 && (mode == OBLIQ || mode == EQUIT)) ? 0.0 : MyMath.Atan2(xy.x, xy.y,ref pj_Error);
            return lp;
        }
    }
}
