namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Mollweide, pseudocylindrical equal-area on a sphere, built from the shared elliptical setup
    /// with p = PI/2; the coefficients stay at double.MinValue until Proj runs.
    /// </summary>
    internal class Pj_Moll : ProjType
    {
        internal double C_x;
        internal double C_y;
        internal double C_p;

        internal Pj_Moll(string id, string desc)
        {
            C_x = double.MinValue;
            C_y = double.MinValue;
            C_p = double.MinValue;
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
            return setup(pjConsts, DataConst.HALFPI, ref pj_Error);
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            // lp.phi first holds the auxiliary angle theta, then 2*theta, then the latitude.
            lp.phi = ComFunc.aasin(xy.y / C_y, ref pj_Error);
            lp.lam = xy.x / (C_x * MyMath.Cos(lp.phi, ref pj_Error));
            lp.phi += lp.phi;
            lp.phi = ComFunc.aasin((lp.phi + MyMath.Sin(lp.phi, ref pj_Error)) / C_p, ref pj_Error);
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double k, V;
            int i;
            // Newton iteration on 2t + sin 2t = C_p * sin(phi), with lp.phi holding 2t.
            k = C_p * MyMath.Sin(lp.phi, ref pj_Error);
            for (i = DataConst.MAX_ITER; i > 0; --i)
            {
                lp.phi -= V = (lp.phi + MyMath.Sin(lp.phi, ref pj_Error) - k) / (1.0 + MyMath.Cos(lp.phi, ref pj_Error));
                if (MyMath.Abs(V, ref pj_Error) < DataConst.LOOP_TOL)
                    break;
            }
            // No convergence happens only next to a pole, where the point is clamped to it.
            if (0 == i)
                lp.phi = (lp.phi < 0.0) ? -DataConst.HALFPI : DataConst.HALFPI;
            else
                lp.phi *= 0.5;
            xy.x = C_x * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
            xy.y = C_y * MyMath.Sin(lp.phi, ref pj_Error);
            return xy;
        }

        private PJconsts setup(PJconsts pjConsts, double p, ref int pj_Error)
        {
            double r, sp, p2 = p + p;
            pjConsts.es = 0.0;
            sp = MyMath.Sin(p, ref pj_Error);
            // With p = PI/2: r = sqrt(2), so C_x = 2*sqrt(2)/pi, C_y = sqrt(2) and C_p = pi.
            r = MyMath.Sqrt(DataConst.TWOPI * sp / (p2 + MyMath.Sin(p2, ref pj_Error)), ref pj_Error);
            C_x = 2.0 * r / DataConst.PI;
            C_y = r / sp;
            C_p = p2 + MyMath.Sin(p2, ref pj_Error);
            return pjConsts;
        }
    }
}
