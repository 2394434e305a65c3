namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Modified stereographic of the 50 United States. Proj fixes the centre at lon_0 = -120,
    /// lat_0 = 45 and the figure as Pj_Alsk does (Clarke 1866 for an ellipsoid, else a sphere of
    /// radius 6370997); the work is Pj_Alsk's with a ninth-order polynomial.
    /// </summary>
    internal class Pj_Gs50 : Pj_Alsk
    {
        private static readonly double[] ABe = { /* GS50 ellipsoid */
            .9827497, 0d,
            .0210669, .0053804,
            -.1031415, -.0571664,
            -.0323337, -.0322847,
            .0502303, .1211983,
            .0251805, .0895678,
            -.0012315, -.1416121,
            .0072202, -.1317091,
            -.0194029, .0759677,
            -.0210072, .0834037 };
        private static readonly double[] ABs = { /* GS50 sphere */
            .9842990, 0d,
            .0211642, .0037608,
            -.1036018, -.0575102,
            -.0329095, -.0320119,
            .0499471, .1223335,
            .0260460, .0899805,
            .0007388, -.1435792,
            .0075848, -.1334108,
            -.0216473, .0776645,
            -.0225161, .0853673 };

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
            if (0d != pjConsts.es)
            {
                zcoeff = ABe;
                pjConsts.a = 6378206.4;
                pjConsts.e = MyMath.Sqrt(pjConsts.es = 0.00676866, ref pj_Error);
            }
            else
            {
                zcoeff = ABs;
                pjConsts.a = 6370997d;
            }
            return Setup(pjConsts, ref pj_Error);
        }
    }
}
