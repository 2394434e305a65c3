namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Modified stereographic of the 50 United States. Proj fixes the centre at lon_0 = -120,
    /// lat_0 = 45 and the figure as Pj_Alsk does (Clarke 1866 for an ellipsoid, else a sphere of
    /// radius 6370997); the work is Pj_Alsk's with a ninth-order polynomial.
    /// </summary>
    internal class Pj_Gs50 : Pj_Alsk
    {
        private static readonly COMPLEX[] ABe = new COMPLEX[] { /* GS50 ellipsoid */
            new COMPLEX(.9827497, 0d),
            new COMPLEX(.0210669, .0053804),
            new COMPLEX(-.1031415, -.0571664),
            new COMPLEX(-.0323337, -.0322847),
            new COMPLEX(.0502303, .1211983),
            new COMPLEX(.0251805, .0895678),
            new COMPLEX(-.0012315, -.1416121),
            new COMPLEX(.0072202, -.1317091),
            new COMPLEX(-.0194029, .0759677),
            new COMPLEX(-.0210072, .0834037) };
        private static readonly COMPLEX[] ABs = new COMPLEX[] { /* GS50 sphere */
            new COMPLEX(.9842990, 0d),
            new COMPLEX(.0211642, .0037608),
            new COMPLEX(-.1036018, -.0575102),
            new COMPLEX(-.0329095, -.0320119),
            new COMPLEX(.0499471, .1223335),
            new COMPLEX(.0260460, .0899805),
            new COMPLEX(.0007388, -.1435792),
            new COMPLEX(.0075848, -.1334108),
            new COMPLEX(-.0216473, .0776645),
            new COMPLEX(-.0225161, .0853673) };

        internal Pj_Gs50(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            n = 9;
            pjConsts.lam0 = DataConst.DEG_TO_RAD * -120d;
            pjConsts.phi0 = DataConst.DEG_TO_RAD * 45d;
            SetFigure(pjConsts, ABe, ABs, ref pj_Error);
            return Setup(pjConsts, ref pj_Error);
        }
    }
}
