namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Miller Oblated Stereographic (Europe and Africa): an oblique stereographic centred on 18N
    /// 20E followed by a complex polynomial. Spherical; Proj writes lam0 and phi0 into the
    /// PJconsts.
    /// </summary>
    internal class Pj_Mil_os : ProjType
    {
        private static readonly COMPLEX[] AB = new COMPLEX[] {
            new COMPLEX(0.924500, 0.0),
            new COMPLEX(0.0, 0.0),
            new COMPLEX(0.019430, 0.0) };

        internal COMPLEX[] zcoeff;
        internal double cchio;
        internal double schio;
        internal int n;

        internal Pj_Mil_os(string id, string desc)
        {
            zcoeff = null;
            cchio = double.MinValue;
            schio = double.MinValue;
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
            n = 2;
            pjConsts.lam0 = DataConst.DEG_TO_RAD * 20.0;
            pjConsts.phi0 = DataConst.DEG_TO_RAD * 18.0;
            zcoeff = AB;
            pjConsts.es = 0.0;
            pjConsts.e = 0.0;
            return setup(pjConsts, ref pj_Error);
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            return ModSter.Inverse(xy, pjConsts, zcoeff, n, schio, cchio, ref pj_Error);
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            return ModSter.Forward(lp, pjConsts, zcoeff, n, schio, cchio, ref pj_Error);
        }

        private PJconsts setup(PJconsts pjConsts, ref int pj_Error)
        {
            // chio is the conformal latitude of the centre; on the sphere it is phi0 itself.
            double chio = (pjConsts.es != 0.0) ? ModSter.Conformal(pjConsts.phi0, pjConsts.e, ref pj_Error) : pjConsts.phi0;
            schio = MyMath.Sin(chio, ref pj_Error);
            cchio = MyMath.Cos(chio, ref pj_Error);
            return pjConsts;
        }
    }
}
