using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Swiss Oblique Mercator (Rosenmund): the ellipsoid is mapped conformally onto a sphere
    /// (Gauss), the sphere rotated so that phi0 lies on its equator, and the result projected with
    /// the spherical Mercator. Reads e, es, one_es, rone_es, phi0 and k0 from pjConsts.
    /// </summary>
    internal class Pj_Somerc : ProjType
    {
        internal double K;
        internal double c;
        internal double hlf_e;
        internal double kR;
        internal double cosp0;
        internal double sinp0;

        private const double EPS = 1.0e-10;
        private const int NITER = 6;

        internal Pj_Somerc(string id, string desc)
        {
            K = double.MinValue;
            c = double.MinValue;
            hlf_e = double.MinValue;
            kR = double.MinValue;
            cosp0 = double.MinValue;
            sinp0 = double.MinValue;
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
            double cp, phip0, sp;

            hlf_e = 0.5 * pjConsts.e;
            cp = MyMath.Cos(pjConsts.phi0, ref pj_Error);
            cp *= cp;
            // c is the exponent of the conformal mapping onto the sphere.
            c = MyMath.Sqrt(1 + pjConsts.es * cp * cp * pjConsts.rone_es, ref pj_Error);
            sp = MyMath.Sin(pjConsts.phi0, ref pj_Error);
            // phip0 is phi0's latitude on the sphere.
            cosp0 = MyMath.Cos(phip0 = ComFunc.aasin(sinp0 = sp / c, ref pj_Error), ref pj_Error);
            sp *= pjConsts.e;
            K = MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * phip0, ref pj_Error), ref pj_Error) - c * (
                MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * pjConsts.phi0, ref pj_Error), ref pj_Error) - hlf_e *
                MyMath.Log((1.0 + sp) / (1.0 - sp), ref pj_Error));
            // kR is k0 times the sphere's radius, the Gaussian mean radius at phi0.
            kR = pjConsts.k0 * MyMath.Sqrt(pjConsts.one_es, ref pj_Error) / (1.0 - sp * sp);
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double phip, lamp, phipp, lampp, sp, cp;

            sp = pjConsts.e * MyMath.Sin(lp.phi, ref pj_Error);
            // Latitude and longitude on the sphere.
            phip = 2.0 * MyMath.Atan(MyMath.Exp(c * (
                MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * lp.phi, ref pj_Error), ref pj_Error) - hlf_e * MyMath.Log((1.0 + sp) / (1.0 - sp), ref pj_Error))
                + K, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
            lamp = c * lp.lam;
            cp = MyMath.Cos(phip, ref pj_Error);
            // Rotated so that the origin lies on the equator.
            phipp = ComFunc.aasin(cosp0 * MyMath.Sin(phip, ref pj_Error) - sinp0 * cp * MyMath.Cos(lamp, ref pj_Error), ref pj_Error);
            lampp = ComFunc.aasin(cp * MyMath.Sin(lamp, ref pj_Error) / MyMath.Cos(phipp, ref pj_Error), ref pj_Error);
            xy.x = kR * lampp;
            xy.y = kR * MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * phipp, ref pj_Error), ref pj_Error);
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double phip, lamp, phipp, lampp, cp, esp, con, delp;
            int i;

            phipp = 2.0 * (MyMath.Atan(MyMath.Exp(xy.y / kR, ref pj_Error), ref pj_Error) - DataConst.FORTPI);
            lampp = xy.x / kR;
            cp = MyMath.Cos(phipp, ref pj_Error);
            phip = ComFunc.aasin(cosp0 * MyMath.Sin(phipp, ref pj_Error) + sinp0 * cp * MyMath.Cos(lampp, ref pj_Error), ref pj_Error);
            lamp = ComFunc.aasin(cp * MyMath.Sin(lampp, ref pj_Error) / MyMath.Cos(phip, ref pj_Error), ref pj_Error);
            con = (K - MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * phip, ref pj_Error), ref pj_Error)) / c;
            // Newton steps from the sphere's latitude back to the ellipsoid's.
            for (i = NITER; i > 0; --i)
            {
                esp = pjConsts.e * MyMath.Sin(phip, ref pj_Error);
                delp = (con + MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * phip, ref pj_Error), ref pj_Error) - hlf_e *
                    MyMath.Log((1.0 + esp) / (1.0 - esp), ref pj_Error)) *
                    (1.0 - esp * esp) * MyMath.Cos(phip, ref pj_Error) * pjConsts.rone_es;
                phip -= delp;
                if (MyMath.Abs(delp, ref pj_Error) < EPS)
                    break;
            }
            if (0 != i)
            {
                lp.phi = phip;
                lp.lam = lamp / c;
            }
            else
                pj_Error = -20;
            return lp;
        }
    }
}
