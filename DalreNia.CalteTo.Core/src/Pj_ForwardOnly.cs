using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The spherical projections that take no parameters and have no inverse, as in PROJ.4
    /// (August, Boggs, Denoyer, Ginsburg VIII, Nicolosi, Transverse Central Cylindrical, van der
    /// Grinten IV): Proj makes the figure a sphere, Inv is not implemented, and each gives only
    /// its Fwd.
    /// </summary>
    internal abstract class Pj_ForwardOnly : ProjType
    {
        internal Pj_ForwardOnly(string id, string desc)
        {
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
            pjConsts.es = 0d;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
