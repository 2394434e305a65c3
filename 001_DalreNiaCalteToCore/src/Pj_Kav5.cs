namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Kavraisky V, pseudocylindrical on a sphere. It is the sine member of the family x = C_x *
    /// lam * cos(phi) / cos(C_p * phi), y = C_y * sin(C_p * phi), with p = 1.50488 and q = 1.35439.
    /// </summary>
    internal class Pj_Kav5 : ProjType
    {
        internal double C_x;
        internal double C_y;
        internal double C_p;

        internal Pj_Kav5(string id, string desc)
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
            return setup(pjConsts, 1.50488, 1.35439);
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double c;
            // The caller's xy.y is scaled in place. c is the cosine of the scaled latitude.
            xy.y /= C_y;
            c = MyMath.Cos(lp.phi = ComFunc.aasin(xy.y, ref pj_Error), ref pj_Error);
            lp.phi /= C_p;
            lp.lam = xy.x / (C_x * MyMath.Cos(lp.phi, ref pj_Error));
            lp.lam *= c;
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double c;
            xy.x = C_x * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
            xy.y = C_y;
            lp.phi *= C_p;
            c = MyMath.Cos(lp.phi, ref pj_Error);
            xy.x /= c;
            xy.y *= MyMath.Sin(lp.phi, ref pj_Error);
            return xy;
        }

        private PJconsts setup(PJconsts pjConsts, double p, double q)
        {
            // Spherical only: the formulas have no eccentricity terms.
            pjConsts.es = 0d;
            C_x = q / p;
            C_y = p;
            C_p = 1d / q;
            return pjConsts;
        }
    }
}
