/*
 * Projection with an azimuth-dependent correction. Proj reads the "bno_rot" flag and the "razi"
 * azimuth, then precomputes curvature-based constants (kRg, p0s, A, C) and correction coefficients
 * (Ca, Cb, Cc, Cd) into instance fields. Fwd maps latitude to an auxiliary latitude ps, expands x
 * and y as power series in longitude, and adds cubic terms weighted by Ca and Cb. Inv removes
 * those terms with a higher-order correction, recovers latitude by fixed-point iteration and
 * finishes with series in x. Both Fwd and Inv read only fields that Proj sets, so Proj must run
 * first.
 */
namespace DalreNia.CalteTo.Core
{
    internal class Pj_Labrd : ProjType
    {
        internal double Az;
        internal double kRg;
        internal double p0s;
        internal double A;
        internal double C;
        internal double Ca;
        internal double Cb;
        internal double Cc;
        internal double Cd;
        internal int rot;

        internal Pj_Labrd(string id, string desc)
        {
            Az = double.MinValue;
            kRg = double.MinValue;
            p0s = double.MinValue;
            A = double.MinValue;
            C = double.MinValue;
            Ca = double.MinValue;
            Cb = double.MinValue;
            Cc = double.MinValue;
            Cd = double.MinValue;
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
            // rot is 1 when "bno_rot" is absent or zero, and 0 otherwise.
            if (ComFunc.GetParam(pjConsts.paras, "bno_rot", ref pj_Error).i == 0) rot = 1; else rot = 0;
            double azimuth = ComFunc.GetParam(pjConsts.paras, "razi", ref pj_Error).f;
            double sinPhi0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
            double meridianRadius, normalRadius;
            // temp = 1 - es*sin²(phi0); normalRadius and meridianRadius are the two radii of
            // curvature at phi0 in units of pjConsts.a, and kRg scales their geometric mean by k0.
            double temp = 1d - pjConsts.es * sinPhi0 * sinPhi0;
            normalRadius = 1d / MyMath.Sqrt(temp, ref pj_Error);
            meridianRadius = pjConsts.one_es * normalRadius / temp;
            kRg = pjConsts.k0 * MyMath.Sqrt(normalRadius * meridianRadius, ref pj_Error);
            p0s = MyMath.Atan(MyMath.Sqrt(meridianRadius / normalRadius, ref pj_Error) * MyMath.Tan(pjConsts.phi0, ref pj_Error), ref pj_Error);
            A = sinPhi0 / MyMath.Sin(p0s, ref pj_Error);
            temp = pjConsts.e * sinPhi0;
            // C is chosen so that Fwd maps phi0 exactly to p0s: at lp.phi = phi0, v1 - v2 + C
            // equals log(tan(π/4 + p0s/2)), so ps = p0s and i1 = 0.
            C = 0.5 * pjConsts.e * A * MyMath.Log((1d + temp) / (1d - temp), ref pj_Error) + -A * MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * pjConsts.phi0, ref pj_Error), ref pj_Error) + MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * p0s, ref pj_Error), ref pj_Error);
            temp = azimuth + azimuth;
            // Cb first holds 1/(12*kRg²), which Ca reuses, and only afterwards is multiplied by
            // sin(2*azimuth). Example: azimuth 0 gives Ca = Cb = 0, hence Cc = Cd = 0, and the
            // corrections in Fwd and Inv vanish.
            Ca = (1d - MyMath.Cos(temp, ref pj_Error)) * (Cb = 1d / (12d * kRg * kRg));
            Cb *= MyMath.Sin(temp, ref pj_Error);
            Cc = 3d * (Ca * Ca - Cb * Cb);
            Cd = 6d * Ca * Cb;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = default(LP);
            double x2 = xy.x * xy.x;
            double y2 = xy.y * xy.y;
            // v1 and v2 are the cubic terms Fwd used, and v3 and v4 are fifth-power terms.
            // Subtracting the Ca/Cb part and adding the Cc/Cd part approximately undoes Fwd's
            // correction.
            double v1 = 3d * xy.x * y2 - xy.x * x2;
            double v2 = xy.y * y2 - 3d * x2 * xy.y;
            double v3 = xy.x * (5d * y2 * y2 + x2 * (-10d * y2 + x2));
            double v4 = xy.y * (5d * x2 * x2 + y2 * (-10d * x2 + y2));
            xy.x += -Ca * v1 - Cb * v2 + Cc * v3 + Cd * v4;
            xy.y += Cb * v1 - Ca * v2 - Cd * v3 + Cc * v4;
            double temp, tanSquared;
            // ps reverses Fwd's leading term y ≈ kRg*(ps - p0s); pe starts at ps shifted by phi0 -
            // p0s as the first latitude guess.
            double ps = p0s + xy.y / kRg;
            double pe = ps + pjConsts.phi0 - p0s;
            double sinTerm, kRgSquared, i7, i8, i9, i10, i11, denominator, radius;
            // Each pass pushes pe through Fwd's latitude-to-ps mapping and adds the gap to ps onto
            // pe. The loop stops when the step drops below EPS10 or after 20 passes; in the latter
            // case the last pe is used and pj_Error is not set.
            for (int iteration = 20; iteration > 0; iteration--)
            {
                v1 = A * MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * pe, ref pj_Error), ref pj_Error);
                sinTerm = pjConsts.e * MyMath.Sin(pe, ref pj_Error);
                v2 = 0.5 * pjConsts.e * A * MyMath.Log((1d + sinTerm) / (1d - sinTerm), ref pj_Error);
                temp = ps - 2d * (MyMath.Atan(MyMath.Exp(v1 - v2 + C, ref pj_Error), ref pj_Error) - DataConst.FORTPI);
                pe += temp;
                if (MyMath.Abs(temp, ref pj_Error) < DataConst.EPS10)
                {
                    break;
                }
            }

            temp = pjConsts.e * MyMath.Sin(pe, ref pj_Error);
            temp = 1d - temp * temp;
            // radius is the meridian radius of curvature at the found latitude, (1 - es)/(1 -
            // es*sin²)^(3/2).
            radius = pjConsts.one_es / (temp * MyMath.Sqrt(temp, ref pj_Error));
            temp = MyMath.Tan(ps, ref pj_Error);
            tanSquared = temp * temp;
            kRgSquared = kRg * kRg;
            denominator = radius * pjConsts.k0 * kRg;
            // i7 and i8 correct latitude and i9 to i11 give longitude as series in x; all of them
            // use tan and cos of ps rather than pe.
            i7 = temp / (2d * denominator);
            i8 = temp * (5d + 3d * tanSquared) / (24d * denominator * kRgSquared);
            denominator = MyMath.Cos(ps, ref pj_Error) * kRg * A;
            i9 = 1d / denominator;
            denominator *= kRgSquared;
            i10 = (1d + 2d * tanSquared) / (6d * denominator);
            i11 = (5d + tanSquared * (28d + 24d * tanSquared)) / (120d * denominator * kRgSquared);
            x2 = xy.x * xy.x;
            lp.phi = pe + x2 * (-i7 + i8 * x2);
            lp.lam = xy.x * (i9 + x2 * (-i10 + x2 * i11));
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            // v1 - v2 + C turns latitude into ps through the same log-tan form that Inv's
            // iteration uses.
            double v1 = A * MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * lp.phi, ref pj_Error), ref pj_Error);
            double v2, ps, sinPs, cosPs, sinPs2, cosPs2, i1, i2, i3, i4, i5, i6, x2, y2;
            double t = pjConsts.e * MyMath.Sin(lp.phi, ref pj_Error);
            v2 = 0.5 * pjConsts.e * A * MyMath.Log((1d + t) / (1d - t), ref pj_Error);
            ps = 2d * (MyMath.Atan(MyMath.Exp(v1 - v2 + C, ref pj_Error), ref pj_Error) - DataConst.FORTPI);
            // i1 to i6 are the lam² series coefficients, so lam = 0 gives x = 0 and y = kRg*(ps -
            // p0s).
            i1 = ps - p0s;
            cosPs = MyMath.Cos(ps, ref pj_Error);
            cosPs2 = cosPs * cosPs;
            sinPs = MyMath.Sin(ps, ref pj_Error);
            sinPs2 = sinPs * sinPs;
            i4 = A * cosPs;
            i2 = 0.5 * A * i4 * sinPs;
            i3 = i2 * A * A * (5d * cosPs2 - sinPs2) / 12d;
            i6 = i4 * A * A;
            i5 = i6 * (cosPs2 - sinPs2) / 6d;
            i6 *= A * A * (5d * cosPs2 * cosPs2 + sinPs2 * (sinPs2 - 18d * cosPs2)) / 120d;
            t = lp.lam * lp.lam;
            xy.x = kRg * lp.lam * (i4 + t * (i5 + t * i6));
            xy.y = kRg * (i1 + t * (i2 + t * i3));
            x2 = xy.x * xy.x;
            y2 = xy.y * xy.y;
            // Cubic correction weighted by Ca and Cb; with a zero azimuth both are 0, and x and y
            // pass through unchanged.
            v1 = 3d * xy.x * y2 - xy.x * x2;
            v2 = xy.y * y2 - 3d * x2 * xy.y;
            xy.x += Ca * v1 + Cb * v2;
            xy.y += Ca * v2 - Cb * v1;
            return xy;
        }
    }
}
