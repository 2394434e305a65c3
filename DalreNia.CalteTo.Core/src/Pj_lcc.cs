/*
 * Lambert conformal conic projection on a sphere or an ellipsoid. Proj reads the standard
 * parallels lat_1 and an optional lat_2, then derives the cone constant n, the scale constant c
 * and the origin radius rho0, and stores them with an ellips flag on the instance. Fwd, Inv and
 * Fact all read those fields, so Proj must run first. Every Fwd, Inv or Fact call also overwrites
 * the shared rho field.
 */
namespace DalreNia.CalteTo.Core
{
    class Pj_Lcc:ProjType
    {
        internal double phi1;
        internal double phi2;
        internal double n;
        internal double rho;
        internal double rho0;
        internal double c;
        internal int ellips;
        internal Pj_Lcc(string id, string desc)
        {
            phi1 = double.MinValue;
            phi2 = double.MinValue;
            n = double.MinValue;
            rho = double.MinValue;
            rho0 = double.MinValue;
            c = double.MinValue;
            this.id = id;
            this.desc = desc;
            pjConsts = new PJconsts();
            _InitPJconsts();
        }
        void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            double cosphi;
            double sinphi;
            int secant;
            this.phi1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
            // With only lat_1 the cone is tangent: phi2 equals phi1, secant below becomes 0, and n
            // stays sin phi1.
            if (ComFunc.GetParam(pjConsts.paras, "tlat_2", ref pj_Error).i != 0)
                this.phi2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
            else
            {
                this.phi2 = this.phi1;
                /* If the 2SP latitude is not given but both the 1SP and origin */
                /* latitude are then having the same latitude which is quite */
                /* legitimate for the 1SP case we, set the 2SP lat to 1SP`s. */
                if (ComFunc.GetParam(pjConsts.paras, "tlat_0", ref pj_Error).i==0) pjConsts.phi0 = this.phi1;
            }
            // Parallels symmetric about the equator would make n zero (in the spherical case
            // log(cos φ1/cos φ2) = log 1), and c divides by n, so this case is rejected with -21.
            if (MyMath.Abs(this.phi1 + this.phi2,ref pj_Error) < DataConst.EPS10) {
                pj_Error = -21;
                return null;
            }
            // n starts as sin phi1, the tangent-cone value; for example phi1 = 30° gives n = 0.5.
            // The secant branches below replace it.
            this.n = sinphi = MyMath.Sin(this.phi1,ref pj_Error);
            cosphi =MyMath.Cos(phi1,ref pj_Error);
            secant = MyMath.Abs(this.phi1 - this.phi2,ref pj_Error) >= DataConst.EPS10 ? 1 : 0;
            // Any nonzero es selects the ellipsoidal formulas, which need e = √es.
            this.ellips = pjConsts.es == 0 ? 0 : 1;

            if (this.ellips == 1) {
                double m1;
                double ml1;
                pjConsts.e = MyMath.Sqrt(pjConsts.es,ref pj_Error);
                m1 = ComFunc.pj_msfn(sinphi, cosphi, pjConsts.es,ref pj_Error);
                ml1 = ComFunc.pj_tsfn(this.phi1, sinphi, pjConsts.e,ref pj_Error);
                // Secant ellipsoid: n = ln(m1/m2) / ln(t1/t2), where m comes from pj_msfn and t
                // from pj_tsfn at each parallel.
                if (secant == 1) { /* secant cone */
                    this.n = MyMath.Log(m1 / ComFunc.pj_msfn(sinphi = MyMath.Sin(this.phi2,ref pj_Error),
                        MyMath.Cos(this.phi2,ref pj_Error), pjConsts.es, ref pj_Error),ref pj_Error);
                    this.n /= MyMath.Log(ml1 / ComFunc.pj_tsfn(this.phi2, sinphi, pjConsts.e,ref pj_Error),ref pj_Error);
                }
                // c is stored first; rho0 then becomes c times the phi0 factor, or zero when phi0
                // is at a pole, so the apex is the origin.
                this.c = this.rho0 = m1 * MyMath.Pow(ml1, -this.n,ref pj_Error) / this.n;
                if (MyMath.Abs(MyMath.Abs(pjConsts.phi0,ref pj_Error) - DataConst.HALFPI,ref pj_Error) < DataConst.EPS10) 
                    this.rho0 *= 0.0;
                else
                    this.rho0 *= MyMath.Pow(ComFunc.pj_tsfn(pjConsts.phi0, MyMath.Sin(pjConsts.phi0,ref pj_Error), 
                        pjConsts.e, ref pj_Error), this.n,ref pj_Error);
            } else {
                // Spherical secant: n = ln(cos φ1/cos φ2) / ln(tan(π/4 + φ2/2)/tan(π/4 + φ1/2)).
                if (secant == 1) /* secant cone */
                    this.n = MyMath.Log(cosphi / MyMath.Cos(this.phi2,ref pj_Error),ref pj_Error) / 
                    MyMath.Log(MyMath.Tan(DataConst.FORTPI + .5 * this.phi2,ref pj_Error) /
                    MyMath.Tan(DataConst.FORTPI + .5 * phi1,ref pj_Error),ref pj_Error);
                this.c = cosphi * MyMath.Pow(MyMath.Tan(DataConst.FORTPI + .5 * phi1,ref pj_Error), this.n,ref pj_Error) / this.n;
                if (MyMath.Abs(MyMath.Abs(pjConsts.phi0,ref pj_Error) - DataConst.HALFPI,ref pj_Error) < DataConst.EPS10) 
                    this.rho0 = 0.0;
                else
                    this.rho0 = this.c * MyMath.Pow(MyMath.Tan(DataConst.FORTPI + .5 * pjConsts.phi0,ref pj_Error), -this.n,ref pj_Error);
            }

            return pjConsts;
        }
        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            if (MyMath.Abs(MyMath.Abs(lp.phi,ref pj_Error) - DataConst.HALFPI,ref pj_Error) < DataConst.EPS10)
            {
                // When lp.phi·n ≤ 0 (the pole opposite n's sign), fac is returned unchanged; the
                // other pole maps to rho = 0.
                if ((lp.phi * this.n) <= 0.0) return;
                this.rho = 0.0;
            }
            else
            {
                if (this.ellips == 1)
                    this.rho = this.c *
                        MyMath.Pow(ComFunc.pj_tsfn(lp.phi, MyMath.Sin(lp.phi,ref pj_Error), pjConsts.e, ref pj_Error),
                        this.n,ref pj_Error);
                else
                    this.rho = this.c * MyMath.Pow(MyMath.Tan(DataConst.FORTPI + .5 * lp.phi,ref pj_Error), -this.n,ref pj_Error);
            }
            fac.code |= DataConst.IS_ANAL_HK + DataConst.IS_ANAL_CONV;
            // k and h are set equal because the projection is conformal: k0·n·rho / pj_msfn(sin φ,
            // cos φ, es). The convergence is −n·λ.
            fac.k =  /* meridian scale factor */
            fac.h = /* parallel scale factor */
            pjConsts.k0 *  this.n *  this.rho / ComFunc.pj_msfn(MyMath.Sin(lp.phi,ref pj_Error), MyMath.Cos(lp.phi,ref pj_Error), pjConsts.es, ref pj_Error);
            fac.conv = -this.n * lp.lam;
        }
        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
           LP lp;
           lp = new LP();
            double x;

            xy.x /= pjConsts.k0;
            xy.y /= pjConsts.k0;
            // Removes k0, then measures rho from the apex at (0, rho0); xy.y is overwritten with
            // rho0 − y so that Atan2 below works in apex-relative coordinates.
            this.rho = MyMath.Hypot((x = xy.x), (xy.y = this.rho0 - xy.y));
            if (this.rho != 0) {
                // For a negative cone constant, rho and both coordinates are negated so the power
                // and Atan2 below work with a positive radius.
                if (n < 0.0) {
                    this.rho = -this.rho;
                    xy.x = -xy.x;
                    xy.y = -xy.y;
                }
                if (this.ellips != 0) {
                    // An infinite result from pj_phi2 is treated as non-convergence and reported
                    // as -20.
                    if ((lp.phi = ComFunc.pj_phi2(MyMath.Pow(this.rho / this.c, 1.0 / n,ref pj_Error), pjConsts.e,ref pj_Error)) == double.PositiveInfinity) {
                        pj_Error = -20;
                        return lp;
                    }
                } else
                    lp.phi = 2.0 * MyMath.Atan(MyMath.Pow(this.c / this.rho, 1.0 / n,ref pj_Error),ref pj_Error) - DataConst.HALFPI;
                lp.lam = MyMath.Atan2(xy.x, xy.y,ref pj_Error) / n;
            } else {
                // rho = 0 is the apex, which maps to the pole on n's side with longitude 0.
                lp.lam = 0.0;
                lp.phi = this.n > 0.0 ? DataConst.HALFPI : - DataConst.HALFPI;
            }

            return lp;
        }
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy=new XY();
            if (MyMath.Abs(MyMath.Abs(lp.phi,ref pj_Error) - DataConst.HALFPI,ref pj_Error) < DataConst.EPS10) {
                // The pole opposite the apex lies at infinite distance, so it is rejected with
                // -20; the other pole is the apex, where rho = 0.
                if ((lp.phi * this.n) <= 0.0) {
                    pj_Error= -20;
                    return xy;
                }
                this.rho = 0.0;
            } else {
                if (this.ellips == 1)
                    this.rho = this.c *
                        MyMath.Pow(ComFunc.pj_tsfn(lp.phi, MyMath.Sin(lp.phi,ref pj_Error), pjConsts.e, ref pj_Error), this.n,ref pj_Error);
                else
                    this.rho = this.c * MyMath.Pow(MyMath.Tan(DataConst.FORTPI + .5 * lp.phi,ref pj_Error), -this.n,ref pj_Error);
            }
            // lp.lam is overwritten with n·λ, the angle around the apex, and reused for the cosine
            // on the next line; for example rho = rho0 and λ = 0 give x = 0 and y = 0.
            xy.x = pjConsts.k0 * (this.rho * MyMath.Sin(lp.lam = lp.lam * this.n,ref pj_Error));
            xy.y = pjConsts.k0 * (this.rho0 - this.rho * MyMath.Cos(lp.lam,ref pj_Error));
            return xy;
        }
    }
}
