namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Denoyer semi-elliptical, sphere only, no inverse. Parallels are straight and evenly spaced;
    /// meridians bend inward by an empirical cosine factor.
    /// </summary>
    internal class Pj_Denoy : Pj_ForwardOnly
    {
        internal Pj_Denoy(string id, string desc)
            : base(id, desc)
        {
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            xy.y = lp.phi;
            xy.x = lp.lam;
            lp.lam = MyMath.Abs(lp.lam, ref pj_Error);
            xy.x *= MyMath.Cos((DataConst.C0 + lp.lam * (DataConst.C1_Denoy + lp.lam * lp.lam * DataConst.C3_Denoy)) *
                (lp.phi * (DataConst.D1 + DataConst.D5 * lp.phi * lp.phi * lp.phi * lp.phi)), ref pj_Error);
            return xy;
        }
    }
}
