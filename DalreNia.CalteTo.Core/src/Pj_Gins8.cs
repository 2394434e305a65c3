/*
 * Forward-only spherical formula. y is phi times a quadratic in phi, and x is lam times a latitude
 * factor, then times a quartic in lam.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Ginsburg VIII (TsNIIGAiK), sphere only, no inverse: a polynomial pseudocylindrical.
    /// </summary>
    internal class Pj_Gins8 : Pj_ForwardOnly
    {
        internal Pj_Gins8(string id, string desc)
            : base(id, desc)
        {
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double t = lp.phi * lp.phi;
            xy.y = lp.phi * (1d + t * DataConst.C12);
            xy.x = lp.lam * (1d - DataConst.Cp * t);
            // t is reused here and now holds lam squared, so the factor on the next line depends
            // on lam to the fourth power.
            t = lp.lam * lp.lam;
            xy.x *= (0.87 - DataConst.Cl_Gins8 * t * t);
            return xy;
        }
    }
}
