/*
 * Implements a pseudoconic map projection built around one standard parallel phi1, with separate
 * ellipsoid and sphere formulas chosen by whether pjConsts.es is zero. Proj must run first: it
 * reads phi1 from the "rlat_1" parameter and fills the fields that the private routines read (en,
 * m1 and am1 for the ellipsoid, cphi1 for the sphere). Fwd and Inv only dispatch to those
 * routines. Errors come back through pj_Error rather than exceptions: -23 for a zero standard
 * parallel and -20 for inverse points beyond a pole.
 */
namespace DalreNia.CalteTo.Core
{
    internal class Pj_Bonne : ProjType
    {
        internal double phi1;
        internal double cphi1;
        internal double am1;
        internal double m1;
        internal double[] en;

        internal Pj_Bonne(string id, string desc)
        {
            // double.MinValue marks the derived constants as not yet computed; the branch Proj
            // takes overwrites the ones that branch needs.
            phi1 = double.MinValue;
            cphi1 = double.MinValue;
            am1 = double.MinValue;
            m1 = double.MinValue;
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
            phi1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
            // A standard parallel within EPS10 of the equator is rejected with -23 and a null
            // result, since the sphere case divides by tan(phi1) and the ellipsoid case by
            // sin(phi1).
            if (MyMath.Abs(phi1, ref pj_Error) < DataConst.EPS10)
            {
                pj_Error = -23;
                return null;
            }
            else
            {
                if (!(0d == pjConsts.es))
                {
                    en = ComFunc.pj_enfn(pjConsts.es);
                    double cosPhi1;
                    // am1 briefly holds sin(phi1) so the next line can reuse it; that line then
                    // replaces am1 with cos(phi1) / (sqrt(1 - es*sin²phi1) * sin(phi1)), so the
                    // two lines must stay in this order.
                    m1 = ComFunc.pj_mlfn(phi1, am1 = MyMath.Sin(phi1, ref pj_Error), cosPhi1 = MyMath.Cos(phi1, ref pj_Error), en);
                    am1 = cosPhi1 / (MyMath.Sqrt(1d - pjConsts.es * am1 * am1, ref pj_Error) * am1);
                }
                else
                {
                    // cphi1 is cot(phi1); near a pole it is set to 0 instead of calling Tan at
                    // about HALFPI. Example: phi1 = π/4 gives cphi1 = 1.
                    if (MyMath.Abs(phi1, ref pj_Error) + DataConst.EPS10 >= DataConst.HALFPI) cphi1 = 0d; else cphi1 = 1d / MyMath.Tan(phi1, ref pj_Error);
                }
                return pjConsts;
            }
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        private XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double rh, term, cosPhi;
            // rh is the radius of the arc through lp.phi, am1 + m1 minus the pj_mlfn value at that
            // latitude; term first holds sin(phi) and is then reused for the angle along the arc.
            rh = am1 + m1 - ComFunc.pj_mlfn(lp.phi, term = MyMath.Sin(lp.phi, ref pj_Error), cosPhi = MyMath.Cos(lp.phi, ref pj_Error), en);
            term = cosPhi * lp.lam / (rh * MyMath.Sqrt(1d - pjConsts.es * term * term, ref pj_Error));
            xy.x = rh * MyMath.Sin(term, ref pj_Error);
            xy.y = am1 - rh * MyMath.Cos(term, ref pj_Error);
            return xy;
        }

        private XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double angle;
            // Example with phi1 = π/4 (cphi1 = 1): lp.phi = π/4 and lp.lam = 0 give rh = 1, angle
            // 0, x = 0 and y = 1 - 1 = 0, so the standard parallel on the central meridian lands
            // at the origin.
            double rh = cphi1 + phi1 - lp.phi;
            // When rh is within EPS10 of zero the angle would divide by zero, so the point is
            // placed at x = y = 0 instead.
            if (MyMath.Abs(rh, ref pj_Error) > DataConst.EPS10)
            {
                xy.x = rh * MyMath.Sin(angle = lp.lam * MyMath.Cos(lp.phi, ref pj_Error) / rh, ref pj_Error);
                xy.y = cphi1 - rh * MyMath.Cos(angle, ref pj_Error);
            }
            else xy.x = xy.y = 0d;
            return xy;
        }

        private LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = default(LP);
            double sinPhi, rh;
            // Shifts y so the distance is measured from the arc centre at (0, am1), mirroring how
            // e_forward subtracted from am1.
            xy.y = am1 - xy.y;
            double squaredDistance = xy.x * xy.x + xy.y * xy.y;
            rh = MyMath.Sqrt(squaredDistance, ref pj_Error);
            // Inverts the radius relation of e_forward: am1 + m1 - rh is handed to pj_inv_mlfn to
            // recover the latitude.
            lp.phi = ComFunc.pj_inv_mlfn(am1 + m1 - rh, pjConsts.es, en, ref pj_Error);
            // sinPhi first holds |phi| and only becomes sin(phi) inside the branch. At a pole
            // (within EPS10) longitude is set to 0 because cos(phi) would be zero; further out
            // pj_Error becomes -20 and lp is returned with lam left at its default.
            if ((sinPhi = MyMath.Abs(lp.phi, ref pj_Error)) < DataConst.HALFPI)
            {
                sinPhi = MyMath.Sin(lp.phi, ref pj_Error);
                lp.lam = rh * MyMath.Atan2(xy.x, xy.y, ref pj_Error) * MyMath.Sqrt(1d - pjConsts.es * sinPhi * sinPhi, ref pj_Error) / MyMath.Cos(lp.phi, ref pj_Error);
            }
            else if (MyMath.Abs(sinPhi - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10) lp.lam = 0d;
            else
            {
                pj_Error = -20;
                return lp;
            }
            return lp;
        }

        private LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = default(LP);
            double rh;
            xy.y = cphi1 - xy.y;
            double squaredDistance = xy.x * xy.x + xy.y * xy.y;
            rh = MyMath.Sqrt(squaredDistance, ref pj_Error);
            // Latitude follows directly from the radius, inverting rh = cphi1 + phi1 - phi from
            // s_forward; |phi| beyond HALFPI fails with -20.
            lp.phi = cphi1 + phi1 - rh;
            if (MyMath.Abs(lp.phi, ref pj_Error) > DataConst.HALFPI)
            {
                pj_Error = -20;
                return lp;
            }
            else
            {
                // Within EPS10 of a pole, longitude is set to 0 to avoid dividing by a cos(phi)
                // near zero.
                if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10) lp.lam = 0d; else lp.lam = rh * MyMath.Atan2(xy.x, xy.y, ref pj_Error) / MyMath.Cos(lp.phi, ref pj_Error);
                return lp;
            }
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            // es must be the value Proj saw, since each branch reads only the fields filled by the
            // matching Proj branch.
            if (!(0d == pjConsts.es)) return e_inverse(xy, pjConsts, ref pj_Error); else return s_inverse(xy, pjConsts, ref pj_Error);
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            if (!(0d == pjConsts.es)) return e_forward(lp, pjConsts, ref pj_Error); else return s_forward(lp, pjConsts, ref pj_Error);
        }
    }
}
