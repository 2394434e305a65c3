using System;
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Goode homolosine (uninterrupted), sphere only: the sinusoidal between the parallels of
    /// about 40 44' N and S, where the two have equal scale, and the Mollweide beyond them, shifted
    /// by Y_COR so the pieces meet.
    /// </summary>
    internal class Pj_Goode : ProjType
    {
        internal Pj_Sinu sinu;
        internal Pj_Moll moll;
        internal PJconsts sinuConsts;
        internal PJconsts mollConsts;

        internal Pj_Goode(string id, string desc)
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
            // Each part gets its own constants, on a sphere.
            Dictionary<string, string> paras = pjConsts.paras ?? new Dictionary<string, string>();
            sinu = new Pj_Sinu("sinu", "Sinusoidal (Sanson-Flamsteed)");
            moll = new Pj_Moll("moll", "Mollweide");
            if (null == (sinuConsts = sinu.Proj(new PJconsts { paras = paras, es = 0d, one_es = 1d, rone_es = 1d, k0 = 1d }, ref pj_Error)) ||
                null == (mollConsts = moll.Proj(new PJconsts { paras = paras, es = 0d, one_es = 1d, rone_es = 1d, k0 = 1d }, ref pj_Error)))
                return null;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy;
            if (MyMath.Abs(lp.phi, ref pj_Error) <= DataConst.PHI_LIM)
                xy = sinu.Fwd(lp, sinuConsts, ref pj_Error);
            else
            {
                xy = moll.Fwd(lp, mollConsts, ref pj_Error);
                xy.y -= lp.phi >= 0d ? DataConst.Y_COR : -DataConst.Y_COR;
            }
            return xy;
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            // On the sinusoidal part y equals phi, so the same limit splits the plane.
            if (MyMath.Abs(xy.y, ref pj_Error) <= DataConst.PHI_LIM)
                lp = sinu.Inv(xy, sinuConsts, ref pj_Error);
            else
            {
                // The caller's xy.y is shifted back in place.
                xy.y += xy.y >= 0d ? DataConst.Y_COR : -DataConst.Y_COR;
                lp = moll.Inv(xy, mollConsts, ref pj_Error);
            }
            return lp;
        }
    }
}
