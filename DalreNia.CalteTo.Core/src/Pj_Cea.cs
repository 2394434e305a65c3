/*
 * Cylindrical equal-area projection with an optional latitude of true scale, for both ellipsoid
 * and sphere. Proj derives the scale factor k0 and, for the ellipsoid, e, the apa table and qp.
 * Fwd and Inv then choose the ellipsoid or sphere routine by whether es is zero. x is k0 times
 * longitude on both branches, while y uses sin(phi) on the sphere and the pj_qsfn value on the
 * ellipsoid, each divided by k0.
 */
namespace DalreNia.CalteTo.Core
{
    internal class Pj_Cea : ProjType
    {
        internal double qp;
        internal double[] apa;

        internal Pj_Cea(string id, string desc)
        {
            qp = double.MinValue;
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
            double latitudeOfTrueScale = 0d;
            // Because of the short-circuit &&, k0 is replaced only when the "tlat_ts" flag is set;
            // k0 then becomes cos(rlat_ts), and a negative value fails with -24. Otherwise k0
            // keeps its prior value and latitudeOfTrueScale stays 0. Example: rlat_ts = π/3 gives
            // k0 = 0.5.
            if (ComFunc.GetParam(pjConsts.paras, "tlat_ts", ref pj_Error).i != 0 && (pjConsts.k0 = MyMath.Cos(latitudeOfTrueScale = ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f, ref pj_Error)) < 0d)
            {
                pj_Error = -24;
                return null;
            }
            else
            {
                if (!(0d == pjConsts.es))
                {
                    latitudeOfTrueScale = MyMath.Sin(latitudeOfTrueScale, ref pj_Error);
                    // On the ellipsoid the cosine is divided by sqrt(1 - es*sin²), so k0 ends up
                    // larger than the plain cosine.
                    pjConsts.k0 /= MyMath.Sqrt(1d - pjConsts.es * latitudeOfTrueScale * latitudeOfTrueScale, ref pj_Error);
                    pjConsts.e = MyMath.Sqrt(pjConsts.es, ref pj_Error);
                    apa = ComFunc.pj_authset(pjConsts.es);
                    // A null apa table aborts setup with a null result, leaving pj_Error
                    // unchanged.
                    if (null == apa) return null;
                    // qp is pj_qsfn at sin(phi) = 1; e_inverse divides by it to bring y into the
                    // range of asin.
                    qp = ComFunc.pj_qsfn(1d, pjConsts.e, pjConsts.one_es, ref pj_Error);
                }
                return pjConsts;
            }
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        private LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = default(LP);
            // Reverses e_forward: 2*y*k0/qp gives a sine, and pj_authlat turns its angle back into
            // latitude using the apa table.
            lp.phi = ComFunc.pj_authlat(MyMath.Asin(2d * xy.y * pjConsts.k0 / qp, ref pj_Error), apa, ref pj_Error);
            lp.lam = xy.x / pjConsts.k0;
            return lp;
        }

        private LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = default(LP);
            double absY;
            // y is scaled by k0 in place, undoing the division in s_forward: with k0 = 0.5, y =
            // 2*sin(phi) becomes sin(phi) again. Values past 1 by no more than EPS10 are clamped
            // to ±HALFPI so Asin stays in its domain; larger values fail with -20.
            if ((absY = MyMath.Abs(xy.y = xy.y * pjConsts.k0, ref pj_Error)) - DataConst.EPS10 <= 1d)
            {
                if (absY >= 1d)
                {
                    if (xy.y < 0d) lp.phi = -DataConst.HALFPI; else lp.phi = DataConst.HALFPI;
                }
                else lp.phi = MyMath.Asin(xy.y, ref pj_Error);
                lp.lam = xy.x / pjConsts.k0;
            }
            else
            {
                pj_Error = -20;
                return lp;
            }
            return lp;
        }

        private XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            xy.x = pjConsts.k0 * lp.lam;
            xy.y = 0.5 * ComFunc.pj_qsfn(MyMath.Sin(lp.phi, ref pj_Error), pjConsts.e, pjConsts.one_es, ref pj_Error) / pjConsts.k0;
            return xy;
        }

        private XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            xy.x = pjConsts.k0 * lp.lam;
            xy.y = MyMath.Sin(lp.phi, ref pj_Error) / pjConsts.k0;
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            if (!(0d == pjConsts.es))
            {
                return e_inverse(xy, pjConsts, ref pj_Error);
            }
            else return s_inverse(xy, pjConsts, ref pj_Error);
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            if (!(0d == pjConsts.es))
            {
                return e_forward(lp, pjConsts, ref pj_Error);
            }
            else return s_forward(lp, pjConsts, ref pj_Error);
        }
    }
}
