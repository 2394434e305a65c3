/*
 * Foucaut sinusoidal on a sphere, with shape n in [0, 1]. y blends phi and sin(phi) with weights n
 * and n1 = 1 - n, and x is lam cos(phi) divided by n + n1 cos(phi). Proj reads n, rejects values
 * outside the range and fixes n1, which both Fwd and Inv read. Fwd is closed form. Inv solves the
 * y equation for phi by Newton iteration, or by an arcsine when n is 0.
 */
using System;

namespace DalreNia.CalteTo.Core
{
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

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts)
                pjConsts = new PJconsts();
            n = ComFunc.GetParam(pjConsts.paras, "dn", ref pj_Error).f;
            // Both ends are accepted: n = 0 and n = 1 are valid shapes.
            if (n < 0.0 || n > 1.0)
            {
                pj_Error = -99;
                return null;
            }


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
                // phi = y is the starting guess. Each step uses f = n phi + n1 sin(phi) - y and
                // its derivative n + n1 cos(phi).
                lp.phi = xy.y;
                for (i = DataConst.MAX_ITER; i > 0; --i)
                {
                    lp.phi -= V = (n * lp.phi + n1 * MyMath.Sin(lp.phi, ref pj_Error) - xy.y) /
                                    (n + n1 * MyMath.Cos(lp.phi, ref pj_Error));
                    if (MyMath.Abs(V, ref pj_Error) < DataConst.LOOP_TOL)
                        break;
                }
                // If MAX_ITER steps never fall below LOOP_TOL, phi is set to the pole with the
                // sign of y.
                if (0 == i)
                    if (xy.y < 0.0)
                        lp.phi = -DataConst.HALFPI;
                    else
                        lp.phi = DataConst.HALFPI;
            }
            else
                lp.phi = ComFunc.aasin(xy.y, ref pj_Error);
            V = MyMath.Cos(lp.phi, ref pj_Error);
            // Reverses Fwd's x by multiplying back n + n1 cos(phi) and dividing by cos(phi). For
            // example, n = 0.5 at phi = 60 degrees gives the factor (0.5 + 0.25) / 0.5 = 1.5.
            lp.lam = xy.x * (n + n1 * V) / V;
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();

            double c;

            c = MyMath.Cos(lp.phi, ref pj_Error);
            // With n = 1 this reduces to lam cos(phi), and with n = 0 the cosines cancel and x =
            // lam.
            xy.x = lp.lam * c / (n + n1 * c);
            xy.y = n * lp.phi + n1 * MyMath.Sin(lp.phi, ref pj_Error);
            return xy;
        }
    }
    #endregion
}
