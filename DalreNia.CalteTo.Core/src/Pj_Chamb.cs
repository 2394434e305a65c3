/*
 * Declares a projection type whose constructor sets the point field p to null, sets the three beta
 * fields to double.MinValue and gives its own PJconsts an unknown datum type. Each of its Proj,
 * Fact, Inv and Fwd overrides throws System.Exception, so an instance can be built but cannot set
 * up or convert coordinates.
 */
namespace DalreNia.CalteTo.Core
{
    internal class Pj_Chamb : ProjType
    {
        internal XY p;
        internal double beta_0;
        internal double beta_1;
        internal double beta_2;

        internal Pj_Chamb(string id, string desc)
        {
            p = null;
            beta_0 = double.MinValue;
            beta_1 = double.MinValue;
            beta_2 = double.MinValue;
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
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
    }
}
