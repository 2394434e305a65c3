using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Gauss-Schreiber transverse Mercator (Gauss-Laborde, as on Reunion), sphere and ellipsoid:
    /// the ellipsoid is first mapped conformally onto a sphere (Gauss), which is then projected by
    /// the spherical transverse Mercator. Unlike most projections it works in metres inside, with
    /// a and k0, and divides by a at the end.
    /// </summary>
    internal class Pj_Gstmerc : ProjType
    {
        internal double lamc;
        internal double phic;
        internal double c;
        internal double n1;
        internal double n2;
        internal double XS;
        internal double YS;

        internal Pj_Gstmerc(string id, string desc)
        {
            lamc = double.MinValue;
            phic = double.MinValue;
            c = double.MinValue;
            n1 = double.MinValue;
            n2 = double.MinValue;
            XS = double.MinValue;
            YS = double.MinValue;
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
            pjConsts.e = MyMath.Sqrt(pjConsts.es, ref pj_Error);
            double sinphi0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
            lamc = pjConsts.lam0;
            // n1 is the longitude factor of the Gauss sphere, phic the centre's latitude on it and
            // c the constant that makes the latitudes match at phi0.
            n1 = MyMath.Sqrt(1d + pjConsts.es * MyMath.Pow(MyMath.Cos(pjConsts.phi0, ref pj_Error), 4d, ref pj_Error) / (1d - pjConsts.es), ref pj_Error);
            phic = MyMath.Asin(sinphi0 / n1, ref pj_Error);
            c = MyMath.Log(ComFunc.pj_tsfn(-1d * phic, 0d, 0d, ref pj_Error), ref pj_Error)
                - n1 * MyMath.Log(ComFunc.pj_tsfn(-1d * pjConsts.phi0, -1d * sinphi0, pjConsts.e, ref pj_Error), ref pj_Error);
            // n2 is the radius of the sphere: k0 times the Gaussian mean radius at phi0.
            n2 = pjConsts.k0 * pjConsts.a * MyMath.Sqrt(1d - pjConsts.es, ref pj_Error) / (1d - pjConsts.es * sinphi0 * sinphi0);
            XS = 0d;
            YS = -1d * n2 * phic;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double L, Ls, sinLs1, Ls1;
            // (L, Ls) are the longitude and the isometric latitude on the Gauss sphere.
            L = n1 * lp.lam;
            Ls = c + n1 * MyMath.Log(ComFunc.pj_tsfn(-1d * lp.phi, -1d * MyMath.Sin(lp.phi, ref pj_Error), pjConsts.e, ref pj_Error), ref pj_Error);
            sinLs1 = MyMath.Sin(L, ref pj_Error) / MyMath.Cosh(Ls, ref pj_Error);
            Ls1 = MyMath.Log(ComFunc.pj_tsfn(-1d * MyMath.Asin(sinLs1, ref pj_Error), 0d, 0d, ref pj_Error), ref pj_Error);
            xy.x = (XS + n2 * Ls1) / pjConsts.a;
            xy.y = (YS + n2 * MyMath.Atan(MyMath.Sinh(Ls, ref pj_Error) / MyMath.Cos(L, ref pj_Error), ref pj_Error)) / pjConsts.a;
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double L, LC, sinC;
            L = MyMath.Atan(MyMath.Sinh((xy.x * pjConsts.a - XS) / n2, ref pj_Error) / MyMath.Cos((xy.y * pjConsts.a - YS) / n2, ref pj_Error), ref pj_Error);
            sinC = MyMath.Sin((xy.y * pjConsts.a - YS) / n2, ref pj_Error) / MyMath.Cosh((xy.x * pjConsts.a - XS) / n2, ref pj_Error);
            LC = MyMath.Log(ComFunc.pj_tsfn(-1d * MyMath.Asin(sinC, ref pj_Error), 0d, 0d, ref pj_Error), ref pj_Error);
            lp.lam = L / n1;
            lp.phi = -1d * ComFunc.pj_phi2(MyMath.Exp((LC - c) / n1, ref pj_Error), pjConsts.e, ref pj_Error);
            return lp;
        }
    }
}
