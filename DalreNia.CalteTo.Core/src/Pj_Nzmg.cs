namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// New Zealand Map Grid: a complex polynomial of (series in the latitude difference, longitude
    /// difference), fixed to the International ellipsoid, origin 41S 173E, false origin 2510000 E,
    /// 6023150 N. Proj writes a, ra, lam0, phi0, x0 and y0 into the PJconsts.
    /// </summary>
    internal class Pj_Nzmg : ProjType
    {
        private static readonly double EPSLN = 1e-10;

        /// <summary>
        /// Coefficients of the complex polynomial (bf) and of the latitude series in units of
        /// 1e5 arc seconds (tphi for the inverse, tpsi for the forward).
        /// </summary>
        private static readonly COMPLEX[] bf = new COMPLEX[] {
            new COMPLEX(.7557853228, 0.0),
            new COMPLEX(.249204646, .003371507),
            new COMPLEX(-.001541739, .041058560),
            new COMPLEX(-.10162907, .01727609),
            new COMPLEX(-.26623489, -.36249218),
            new COMPLEX(-.6870983, -1.1651967) };
        private static readonly double[] tphi = new double[] { 1.5627014243, .5185406398, -.03333098, -.1052906, -.0368594, .007317, .01220, .00394, -.0013 };
        private static readonly double[] tpsi = new double[] { .6399175073, -.1358797613, .063294409, -.02526853, .0117879, -.0055161, .0026906, -.001333, .00067, -.00034 };

        internal Pj_Nzmg(string id, string desc)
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
            // The grid is defined on the International ellipsoid's major axis whatever was given.
            pjConsts.ra = 1.0 / (pjConsts.a = 6378388.0);
            pjConsts.lam0 = DataConst.DEG_TO_RAD * 173.0;
            pjConsts.phi0 = DataConst.DEG_TO_RAD * -41.0;
            pjConsts.x0 = 2510000.0;
            pjConsts.y0 = 6023150.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            int nn, i;
            COMPLEX p, f, fp, dp;
            double den;
            // Newton iteration on the complex polynomial, starting from z = y + i x.
            p.r = xy.y;
            p.i = xy.x;
            for (nn = 20; nn > 0; --nn)
            {
                f = COMPLEX.pj_zpolyd1(p, bf, DataConst.Nbf, out fp);
                f.r -= xy.y;
                f.i -= xy.x;
                den = fp.r * fp.r + fp.i * fp.i;
                p.r += dp.r = -(f.r * fp.r + f.i * fp.i) / den;
                p.i += dp.i = -(f.i * fp.r - f.r * fp.i) / den;
                if ((MyMath.Abs(dp.r, ref pj_Error) + MyMath.Abs(dp.i, ref pj_Error)) <= EPSLN)
                    break;
            }
            if (nn > 0)
            {
                lp.lam = p.i;
                for (lp.phi = tphi[i = DataConst.Ntphi]; i > 0; --i)
                    lp.phi = tphi[i - 1] + p.r * lp.phi;
                lp.phi = pjConsts.phi0 + p.r * lp.phi * DataConst.SEC5_TO_RAD;
            }
            else
            {
                // No convergence: the point is far off the grid.
                lp.lam = lp.phi = double.PositiveInfinity;
                pj_Error = -20;
            }
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            COMPLEX p;
            int i;
            // Latitude difference from the origin in 1e5 arc seconds, then its series.
            lp.phi = (lp.phi - pjConsts.phi0) * DataConst.RAD_TO_SEC5;
            for (p.r = tpsi[i = DataConst.Ntpsi]; i > 0; --i)
                p.r = tpsi[i - 1] + lp.phi * p.r;
            p.r *= lp.phi;
            p.i = lp.lam;
            p = COMPLEX.pj_zpoly1(p, bf, DataConst.Nbf);
            xy.x = p.i;
            xy.y = p.r;
            return xy;
        }
    }
}
