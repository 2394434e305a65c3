/*
 * Spherical van der Grinten (I) projection with no stored state: Proj only clears es, and Fwd and
 * Inv work from the coordinates and DataConst values alone. Fwd splits into the equator, the
 * central meridian or poles, and a general closed-form case. Inv splits into the equator and a
 * general case solved as a cubic in latitude. Out-of-range input sets pj_Error to -20 and returns
 * whatever was built so far.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// van der Grinten (I)
    /// </summary>
    internal class Pj_Vandg : ProjType
    {

        internal Pj_Vandg(String id, String desc)
        {
            this.id = id;
            this.desc = desc;

            this.pjConsts = new PJconsts();
            _InitPJconsts();
        }


        private void _InitPJconsts()
        {
            this.pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        #region 实现抽象类 ProjType

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) 
                pjConsts = new PJconsts();

            pjConsts.es = 0.0;

            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double t, c0, c1, c2, c3, al, v1, v2, v3, a2;
            double xx = xy.x * xy.x;
            // On the equator (|y| < EPS10), latitude is zero and longitude comes from a
            // square-root formula in x alone. An x near zero gives lam 0, which avoids dividing by
            // zero.
            if ((al = MyMath.Abs(xy.y, ref pj_Error)) < DataConst.EPS10)
            {
                lp.phi = 0.0;
                t = xx * xx + DataConst.TPISQ * (xx + DataConst.HPISQ);
                if (MyMath.Abs(xy.x, ref pj_Error) <= DataConst.EPS10) lp.lam = 0.0;
                else lp.lam = 0.5 * (xx - DataConst.PISQ + MyMath.Sqrt(t, ref pj_Error)) / xy.x;
                return (lp);
            }
            else
            {
                double y2 = xy.y * xy.y;
                a2 = xx + y2;
                double a22 = a2 * a2;
                c0 = -DataConst.PI * al * (a2 + DataConst.PISQ);
                c1 = a22 + DataConst.TWOPI * (al * a2 + DataConst.PI * (y2 + DataConst.PI * (al + DataConst.HALFPI)));
                c2 = c0 + DataConst.PISQ * (a2 - 3 * y2);
                c3 = DataConst.PI * al;
                // c2 is normalized by c1 here. v2, v3 and v1 then build the reduced-cubic terms,
                // whose ratio q has to act as a cosine.
                c2 /= c1;
                v2 = c0 / c1 - DataConst.THIRD * c2 * c2;
                v3 = 2.0 * MyMath.Sqrt(-DataConst.THIRD * v2, ref pj_Error);
                v1 = DataConst.C2_27 * c2 * c2 * c2 + (c3 * c3 - DataConst.THIRD * c2 * c0) / c1;
                double q = 3.0 * v1 / (v2 * v3);
                v1 = q;
                // A q no more than EPS10 beyond ±1 is treated as exactly ±1, so acos gives 0 for
                // the positive side and π for the negative side. Anything farther out is error
                // -20.
                if ((t = MyMath.Abs(q, ref pj_Error)) - DataConst.EPS10 <= 1.0)
                {
                    v1 = t > 1.0 ? (v1 > 0.0 ? 0.0 : DataConst.PI) : MyMath.Acos(v1, ref pj_Error);
                    lp.phi = DataConst.PI * (v3 * MyMath.Cos(v1 * DataConst.THIRD + DataConst.PI4_3, ref pj_Error)
                        - DataConst.THIRD * c2);
                    // The cubic is solved for |y|, so the sign of y is restored here.
                    if (xy.y < 0.0) lp.phi = -lp.phi;
                    t = a22 + DataConst.TPISQ * (xx - y2 + DataConst.HPISQ);
                    if (MyMath.Abs(xy.x, ref pj_Error) <= DataConst.EPS10)
                        lp.lam = 0.0;
                    else
                    {
                        // A negative t is treated as zero instead of taking its square root.
                        if (t < 0.0) lp.lam = 0.5 * (a2 - DataConst.PISQ + 0.0) / xy.x;
                        else lp.lam = 0.5 * (a2 - DataConst.PISQ + MyMath.Sqrt(t, ref pj_Error)) / xy.x;
                    }
                }
                else
                {
                    pj_Error = -20;
                    return lp;
                }
                return (lp);
            }
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double t, al;


            // Latitude is normalized by π/2, so |phi| = π/2 gives 1. Values up to EPS10 past 1 are
            // clamped to 1, and larger ones are error -20.
            double __absphi = MyMath.Abs(lp.phi / DataConst.HALFPI, ref pj_Error);

            if ((__absphi) - DataConst.EPS10 > 1)
            {
                pj_Error = -20;
                return xy;
            }
            if (__absphi > 1) __absphi = 1;

            if (MyMath.Abs(lp.phi, ref pj_Error) <= DataConst.EPS10)
            {
                xy.x = lp.lam;
                xy.y = 0.0;
            }
            else if (MyMath.Abs(lp.lam, ref pj_Error) <= DataConst.EPS10 || MyMath.Abs(__absphi - 1.0, ref pj_Error) < DataConst.EPS10)
            {
                xy.x = 0.0;
                xy.y = DataConst.PI * MyMath.Tan(0.5 * MyMath.Asin(__absphi, ref pj_Error), ref pj_Error);
                if (lp.phi < 0.0)
                    xy.y = -xy.y;
            }
            else
            {
                // General case: t depends only on longitude. The variable named cosphi is reused
                // below for intermediate terms.
                t = 0.5 * MyMath.Abs(DataConst.PI / lp.lam - lp.lam / DataConst.PI, ref pj_Error);
                al = t * t;
                double cosphi = MyMath.Sqrt(1.0 - __absphi * __absphi, ref pj_Error);
                cosphi /= __absphi + cosphi - 1.0;
                double __cosphi2 = cosphi * cosphi;
                double xcosphi = cosphi * (2.0 / __absphi - 1.0);
                double xcosphi2 = xcosphi * xcosphi;
                xy.x = cosphi - xcosphi2;
                cosphi = xcosphi2 + al;
                xy.x = DataConst.PI * (t * xy.x + MyMath.Sqrt(al * xy.x * xy.x - cosphi * (__cosphi2 - xcosphi2), ref pj_Error)) / cosphi;
                if (lp.lam < 0.0) xy.x = -xy.x;
                xy.y = MyMath.Abs(xy.x / DataConst.PI, ref pj_Error);
                xy.y = 1.0 - xy.y * (xy.y + 2.0 * t);
                // A y only slightly negative from rounding is clamped to 0, and anything lower is
                // error -20. Otherwise the square root is scaled by π and takes the sign of phi.
                if (xy.y < -DataConst.EPS10)
                {
                    pj_Error = -20;
                    return xy;
                }
                if (xy.y < 0.0) xy.y = 0.0;
                else xy.y = MyMath.Sqrt(xy.y, ref pj_Error) * (lp.phi < 0 ? -DataConst.PI : DataConst.PI);
            }
            return xy;

        }

        #endregion 实现抽象类

    }
}
