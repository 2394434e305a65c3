namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Lambert Equal Area Conic: the Albers conic with one standard parallel lat_1 and the other at
    /// the north pole, or at the south pole with +south. Ellipsoid and sphere.
    /// </summary>
    internal class Pj_Leac : ProjType
    {
        internal double ec;
        internal double n;
        internal double c;
        internal double dd;
        internal double n2;
        internal double rho0;
        internal double phi1;
        internal double phi2;
        internal double[] en;
        internal bool ellips;

        internal Pj_Leac(string id, string desc)
        {
            ec = double.MinValue;
            n = double.MinValue;
            c = double.MinValue;
            dd = double.MinValue;
            n2 = double.MinValue;
            rho0 = double.MinValue;
            phi1 = double.MinValue;
            phi2 = double.MinValue;
            en = null;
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
            phi2 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
            phi1 = ComFunc.GetParam(pjConsts.paras, "bsouth", ref pj_Error).i != 0 ? -DataConst.HALFPI : DataConst.HALFPI;
            return setup(pjConsts, ref pj_Error);
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double rho;
            if ((rho = MyMath.Hypot(xy.x, xy.y = rho0 - xy.y)) != 0.0)
            {
                // A cone opening south (n < 0) is turned round so atan2 sees it upright.
                if (n < 0.0)
                {
                    rho = -rho;
                    xy.x = -xy.x;
                    xy.y = -xy.y;
                }
                lp.phi = rho / dd;
                if (ellips)
                {
                    // lp.phi now holds q, the authalic function of the latitude; ec is q at the
                    // pole.
                    lp.phi = (c - lp.phi * lp.phi) / n;
                    if (MyMath.Abs(ec - MyMath.Abs(lp.phi, ref pj_Error), ref pj_Error) > DataConst.TOL7)
                    {
                        if ((lp.phi = phi1_(lp.phi, pjConsts.e, pjConsts.one_es, ref pj_Error)) == double.PositiveInfinity)
                        {
                            pj_Error = -20;
                            return lp;
                        }
                    }
                    else
                        lp.phi = lp.phi < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
                }
                else if (MyMath.Abs(lp.phi = (c - lp.phi * lp.phi) / n2, ref pj_Error) <= 1.0)
                    lp.phi = MyMath.Asin(lp.phi, ref pj_Error);
                else
                    lp.phi = lp.phi < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
                lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error) / n;
            }
            else
            {
                lp.lam = 0.0;
                lp.phi = n > 0.0 ? DataConst.HALFPI : -DataConst.HALFPI;
            }
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double rho;
            // The pole opposite the apex lies outside the cone: -20.
            if ((rho = c - (ellips ? n * ComFunc.pj_qsfn(MyMath.Sin(lp.phi, ref pj_Error), pjConsts.e, pjConsts.one_es, ref pj_Error)
                : n2 * MyMath.Sin(lp.phi, ref pj_Error))) < 0.0)
            {
                pj_Error = -20;
                return xy;
            }
            rho = dd * MyMath.Sqrt(rho, ref pj_Error);
            xy.x = rho * MyMath.Sin(lp.lam *= n, ref pj_Error);
            xy.y = rho0 - rho * MyMath.Cos(lp.lam, ref pj_Error);
            return xy;
        }

        /// <summary>
        /// Latitude from the authalic function q by Newton iteration; returns PositiveInfinity
        /// when it does not converge.
        /// </summary>
        private double phi1_(double qs, double Te, double Tone_es, ref int pj_Error)
        {
            int i;
            double Phi, sinpi, cospi, con, com, dphi;
            Phi = MyMath.Asin(0.5 * qs, ref pj_Error);
            if (Te < DataConst.EPSILON)
                return Phi;
            i = DataConst.N_ITER;
            do
            {
                sinpi = MyMath.Sin(Phi, ref pj_Error);
                cospi = MyMath.Cos(Phi, ref pj_Error);
                con = Te * sinpi;
                com = 1.0 - con * con;
                dphi = 0.5 * com * com / cospi * (qs / Tone_es -
                    sinpi / com + 0.5 / Te * MyMath.Log((1.0 - con) / (1.0 + con), ref pj_Error));
                Phi += dphi;
            } while (MyMath.Abs(dphi, ref pj_Error) > DataConst.TOL && --i > 0);
            return i > 0 ? Phi : double.PositiveInfinity;
        }

        private PJconsts setup(PJconsts pjConsts, ref int pj_Error)
        {
            double cosphi, sinphi;
            bool secant;
            // Parallels symmetric about the equator give no cone: -21.
            if (MyMath.Abs(phi1 + phi2, ref pj_Error) < DataConst.EPS10)
            {
                pj_Error = -21;
                return null;
            }
            n = sinphi = MyMath.Sin(phi1, ref pj_Error);
            cosphi = MyMath.Cos(phi1, ref pj_Error);
            secant = MyMath.Abs(phi1 - phi2, ref pj_Error) >= DataConst.EPS10;
            if (ellips = (pjConsts.es > 0.0))
            {
                double ml1, m1;
                pjConsts.e = MyMath.Sqrt(pjConsts.es, ref pj_Error);
                en = ComFunc.pj_enfn(pjConsts.es);
                m1 = ComFunc.pj_msfn(sinphi, cosphi, pjConsts.es, ref pj_Error);
                ml1 = ComFunc.pj_qsfn(sinphi, pjConsts.e, pjConsts.one_es, ref pj_Error);
                if (secant)
                {
                    double ml2, m2;
                    sinphi = MyMath.Sin(phi2, ref pj_Error);
                    cosphi = MyMath.Cos(phi2, ref pj_Error);
                    m2 = ComFunc.pj_msfn(sinphi, cosphi, pjConsts.es, ref pj_Error);
                    ml2 = ComFunc.pj_qsfn(sinphi, pjConsts.e, pjConsts.one_es, ref pj_Error);
                    n = (m1 * m1 - m2 * m2) / (ml2 - ml1);
                }
                ec = 1.0 - 0.5 * pjConsts.one_es * MyMath.Log((1.0 - pjConsts.e) / (1.0 + pjConsts.e), ref pj_Error) / pjConsts.e;
                c = m1 * m1 + n * ml1;
                dd = 1.0 / n;
                rho0 = dd * MyMath.Sqrt(c - n * ComFunc.pj_qsfn(MyMath.Sin(pjConsts.phi0, ref pj_Error), pjConsts.e, pjConsts.one_es, ref pj_Error), ref pj_Error);
            }
            else
            {
                if (secant) n = 0.5 * (n + MyMath.Sin(phi2, ref pj_Error));
                n2 = n + n;
                c = cosphi * cosphi + n2 * sinphi;
                dd = 1.0 / n;
                rho0 = dd * MyMath.Sqrt(c - n2 * MyMath.Sin(pjConsts.phi0, ref pj_Error), ref pj_Error);
            }
            return pjConsts;
        }
    }
}
