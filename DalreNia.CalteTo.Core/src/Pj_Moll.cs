namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Mollweide, pseudocylindrical equal-area on a sphere, built from the shared elliptical setup
    /// with p = PI/2; the coefficients stay at double.MinValue until Proj runs. Fwd and Inv are
    /// those of Pj_Wag4, as in PROJ.4's moll.c.
    /// </summary>
    internal class Pj_Moll : Pj_Wag4
    {
        internal Pj_Moll(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            return setup(pjConsts, DataConst.HALFPI, ref pj_Error);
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
