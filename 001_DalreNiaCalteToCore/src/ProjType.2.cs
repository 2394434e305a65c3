using System;

namespace DalreNia.CalteTo.Core
{
    #region "Larrivee"
    /**************************************************************

    Larrivee
    Projected

    **************************************************************/

    class Pj_Larr : ProjType
    {
        /// <summary>
        /// Larrivée is spherical only. Proj sets es to 0 and reads no parameters.
        /// </summary>
        internal Pj_Larr(string id, string desc)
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
            if (null == pjConsts)
                pjConsts = new PJconsts();
            pjConsts.es = 0;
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
            // At phi = 0, cos(phi) = 1, so x = 0.5 * lam * 2 = lam. The equator keeps its
            // longitude scale.
            xy.x = 0.5 * lp.lam * (1 + MyMath.Sqrt(MyMath.Cos(lp.phi, ref pj_Error), ref pj_Error));
            // At phi = 0, y is 0 for any lam. Away from the equator, y grows as lam moves off the
            // central meridian.
            xy.y = lp.phi / (MyMath.Cos(0.5 * lp.phi, ref pj_Error) * MyMath.Cos(DataConst.SIXTH * lp.lam, ref pj_Error));
            return xy;
        }
    }
    #endregion

    #region "Foucaut"
    /**************************************************************

    Foucaut Sinusoidal
    Pseudocylindrical, Sph&Ell
    
    Foucaut sinusoidal is a pseudocylindrical, authalic map with a range
    of shapes dependent on the shape parameter, n.  For n = 1, the
    projection is the Sinusoidal; for n = 0, the  projection is the
    Cylindrical equal area.

    **************************************************************/

    class Pj_Fouc_s : ProjType
    {
        internal double n;
        internal double n1;

        internal Pj_Fouc_s(string id, string desc)
        {
            n = double.MinValue;
            n1 = double.MinValue;
            this.id = id;
            this.desc = desc;
            pjConsts = new PJconsts();
            _InitPJconsts();
        }
        private void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        /// <summary>
        /// Creates a PJconsts when none is passed. Otherwise it updates and returns the same
        /// object.
        /// </summary>
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts)
                pjConsts = new PJconsts();
            n = ComFunc.GetParam(pjConsts.paras, "dn", ref pj_Error).f;
            // n must lie in [0, 1]. Outside that range, error -99 is set and null is returned, so
            // callers must check for null.
            if (n < 0.0 || n > 1.0)
            {
                pj_Error = -99;
                return null;
            }


            // n and n1 always sum to 1. They weight the linear and sine terms of the projection.
            n1 = (1 - n);
            pjConsts.es = 0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            lp = new LP();
            double V;
            int i;

            if (0.0 != n)
            {
                // Newton iteration on n*phi + n1*sin(phi) = y, starting from phi = y.
                lp.phi = xy.y;
                for (i = DataConst.MAX_ITER; i > 0; --i)
                {
                    lp.phi -= V = (n * lp.phi + n1 * MyMath.Sin(lp.phi, ref pj_Error) - xy.y) /
                                    (n + n1 * MyMath.Cos(lp.phi, ref pj_Error));
                    if (MyMath.Abs(V, ref pj_Error) < DataConst.LOOP_TOL)
                        break;
                }
                // If MAX_ITER steps pass without a step below LOOP_TOL, phi is clamped to
                // +/-HALFPI by the sign of y.
                if (0 == i)
                    if (xy.y < 0.0)
                        lp.phi = -DataConst.HALFPI;
                    else
                        lp.phi = DataConst.HALFPI;
            }
            else
                lp.phi = ComFunc.aasin(xy.y, ref pj_Error);
            // V is reused here to hold cos(phi). lam is the forward x formula solved for lam.
            V = MyMath.Cos(lp.phi, ref pj_Error);
            lp.lam = xy.x * (n + n1 * V) / V;
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();

            double c;

            c = MyMath.Cos(lp.phi, ref pj_Error);
            // With n = 1: x = lam*cos(phi) and y = phi. With n = 0: x = lam and y = sin(phi).
            xy.x = lp.lam * c / (n + n1 * c);
            xy.y = n * lp.phi + n1 * MyMath.Sin(lp.phi, ref pj_Error);
            return xy;
        }
    }
    #endregion

    #region "Fahey"
    /**************************************************************

    Fahey
    Pseudocylindrical, Spherical

    --------------------------------------------------------------

    The Fahey projection is a pseudocylindrical, equal area
    map projection with the following traits:

    * central meridian is a straight line half the
    length of the equator.
    * Parallels are unequally spaced straight lines with
    poles appearing as points.
    * Meridians are equally spaced circular arcs.
    * Aspect is pseudocylindrical

    **************************************************************/

    class Pj_Fahey : ProjType
    {

        internal XY p;
        internal double beta_0;
        internal double beta_1;
        internal double beta_2;

        internal Pj_Fahey(string id, string desc)
        {
            p = null;
            beta_0 = double.MinValue;
            beta_1 = double.MinValue;
            beta_2 = double.MinValue;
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
            if (null == pjConsts)
                pjConsts = new PJconsts();
            pjConsts.es = 0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            lp = new LP();
            double k = 2.0;
            double t;
            // XY is a reference type, so Inv overwrites the caller's xy.y, first with t and then
            // with 1 - t*t. After scaling, t is tan(phi/2), which is why phi = 2*atan(t).
            t = xy.y /= 1.819152;
            lp.phi = k * MyMath.Atan(t, ref pj_Error);
            xy.y = t = 1.0 - t * t;
            // At the poles t = +/-1, so 1 - t*t is near 0. lam is then set to 0 rather than
            // divided by a zero root.
            if (MyMath.Abs(t, ref pj_Error) < DataConst.TOL_Fahey)
                lp.lam = 0.0;
            else
                lp.lam = xy.x / (0.819152 * MyMath.Sqrt(t, ref pj_Error));
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            // xy.x briefly holds tan(phi/2) so the next line can reuse it. At phi = 0: y = 0 and x
            // = 0.819152 * lam.
            xy.y = 1.819152 * (xy.x = MyMath.Tan(0.5 * lp.phi, ref pj_Error));
            xy.x = 0.819152 * lp.lam * ComFunc.asqrt(1.0 - xy.x * xy.x, ref pj_Error);
            return xy;
        }

    }
    #endregion

    #region "Eck1"
    /********************************************************/
    /*                         Eckert I     	            */
    /********************************************************/

    class Pj_Eck1 : ProjType
    {
        internal Pj_Eck1(string id, string desc)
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
            if (null == pjConsts)
                pjConsts = new PJconsts();
            pjConsts.es = 0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            lp = new LP();
            // Inverse of Fwd. phi comes from y alone, then the |phi| factor is divided back out of
            // x.
            lp.phi = xy.y / DataConst.FC;
            lp.lam = xy.x / (DataConst.FC * (1 - DataConst.RP * MyMath.Abs(lp.phi, ref pj_Error)));
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            // The width of each parallel shrinks linearly with |phi|, scaled by RP.
            xy.x = DataConst.FC * lp.lam * (1 - DataConst.RP * MyMath.Abs(lp.phi, ref pj_Error));
            xy.y = DataConst.FC * lp.phi;
            return xy;
        }
    }
    #endregion
}
