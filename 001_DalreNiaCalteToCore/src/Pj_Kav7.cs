namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Kavraisky VII, pseudocylindrical on a sphere: y = phi and x = C_x * lam * sqrt(1 - B *
    /// phi^2), where B = 3/pi^2 so the poles close to points.
    /// </summary>
    internal class Pj_Kav7 : ProjType
    {
        /// <summary>
        /// Proj fills these coefficients; until it runs they hold double.MinValue.
        /// </summary>
        internal double C_x;
        internal double C_y;
        internal double A;
        internal double B;

        internal Pj_Kav7(string id, string desc)
        {
            C_x = double.MinValue; C_y = double.MinValue;
            A = double.MinValue; B = double.MinValue;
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
            // C_x = sqrt(3)/2, so the equator keeps 0.866 of its length and the central meridian
            // keeps its full length.
            C_x = 0.8660254037844;
            C_y = 1.0;
            A = 0.0;
            B = 0.30396355092701331433;
            pjConsts.es = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            lp.phi = xy.y / C_y;
            lp.lam = xy.x / (C_x * (A + ComFunc.asqrt(1.0 - B * lp.phi * lp.phi, ref pj_Error)));
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            xy.y = C_y * lp.phi;
            xy.x = C_x * lp.lam * (A + ComFunc.asqrt(1.0 - B * lp.phi * lp.phi, ref pj_Error));
            return xy;
        }
    }
}
