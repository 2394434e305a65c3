namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Tilted perspective, on a sphere: the near-sided perspective seen from height h (metres,
    /// above the sphere of radius a) over the centre, with the view tilted by tilt degrees towards
    /// azimuth azi. A height of zero or less fails with -30. Points beyond the horizon fail with
    /// -20. Fwd and Inv are those of Pj_Nsper, which applies the tilt.
    /// </summary>
    internal class Pj_Tpers : Pj_Nsper
    {
        internal Pj_Tpers(string id, string desc)
            : base(id, desc)
        {
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts) pjConsts = new PJconsts();
            double omega, gamma;

            omega = ComFunc.GetParam(pjConsts.paras, "dtilt", ref pj_Error).f * DataConst.DEG_TO_RAD;
            gamma = ComFunc.GetParam(pjConsts.paras, "dazi", ref pj_Error).f * DataConst.DEG_TO_RAD;
            tilt = 1;
            cg = MyMath.Cos(gamma, ref pj_Error);
            sg = MyMath.Sin(gamma, ref pj_Error);
            cw = MyMath.Cos(omega, ref pj_Error);
            sw = MyMath.Sin(omega, ref pj_Error);
            return base.Proj(pjConsts, ref pj_Error);
        }
    }
}
