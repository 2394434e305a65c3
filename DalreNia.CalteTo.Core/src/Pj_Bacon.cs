using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Bacon globular, sphere only, no inverse. Meridians are circular arcs through the poles;
    /// parallels are straight, spaced by sin(phi) (bacn) or evenly. Pj_Apian and Pj_Ortel reuse
    /// the forward with even spacing; ortl (Pj_Ortel) gives the Ortelius oval's outer meridians.
    /// </summary>
    internal class Pj_Bacon : ProjType
    {
        internal bool bacn;
        internal bool ortl;

        internal Pj_Bacon(string id, string desc)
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
            bacn = true;
            ortl = false;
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

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double ax, f;

            xy.y = bacn ? DataConst.HALFPI * MyMath.Sin(lp.phi, ref pj_Error) : lp.phi;
            if ((ax = MyMath.Abs(lp.lam, ref pj_Error)) >= DataConst.EPS10)
            {
                if (ortl && ax >= DataConst.HALFPI)
                    xy.x = MyMath.Sqrt(DataConst.HLFPI2 - lp.phi * lp.phi + DataConst.EPS10, ref pj_Error) + ax - DataConst.HALFPI;
                else
                {
                    // The meridian through lam is the circle through both poles and (lam, 0).
                    f = 0.5 * (DataConst.HLFPI2 / ax + ax);
                    xy.x = ax - f + MyMath.Sqrt(f * f - xy.y * xy.y, ref pj_Error);
                }
                if (lp.lam < 0d) xy.x = -xy.x;
            }
            else
                xy.x = 0d;
            return xy;
        }
    }
}
