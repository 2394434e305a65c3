/*
 * Forward-only projection on a sphere that maps lam and phi in radians to x and y. Proj resets
 * vdg3 to 0, and that value picks which formula Fwd uses; Fact and Inv throw.
 */
#region USING...
using System;
#endregion
namespace DalreNia.CalteTo.Core
{
    #region 投影类 Pj_Vandg2
    /// <summary>
    /// 投影类
    /// </summary>
    internal class Pj_Vandg2 : ProjType
    {
        #region vars
        /// <summary>
        /// When 0, Fwd uses the s formula that involves al and t. Any other value uses s = r/(1+t).
        /// </summary>
        internal int vdg3;
        #endregion vars
        /// <summary>
        /// 构造函数
        /// </summary>
        internal Pj_Vandg2(String id, String desc)
        {
            this.id = id;
            this.desc = desc;
            pjConsts = new PJconsts();
            _InitPJconsts();
        }

        #region 方法 _InitPJconsts
        private void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }
        #endregion 方法 _InitPJconsts

        /// <summary>
        /// 装备投影参数
        /// </summary>
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (null == pjConsts)
                pjConsts = new PJconsts();
            // Proj reads no field of pjConsts. It returns the object it was given, or a new one if
            // given null.
            vdg3 = 0;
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

            double r;
            double s;
            double al;
            double t;
            r = MyMath.Abs(DataConst.TWORPI * lp.phi, ref pj_Error);
            // 1 - r*r is clamped to 0, so Sqrt never receives a negative value when r goes above
            // 1.
            if ((t = 1 - r * r) < 0.0)
                t = 0.0;
            else
                t = MyMath.Sqrt(t, ref pj_Error);
            // On the central meridian x is 0 and y takes its sign from phi. This branch also
            // avoids the division by lam below.
            if (MyMath.Abs(lp.lam, ref pj_Error) < DataConst.EPS10)
            {
                xy.x = 0.0;
                if (lp.phi < 0.0)
                    xy.y = -DataConst.PI * r / (1 + t);
                else
                    xy.y = DataConst.PI * r / (1 + t);
                return xy;
            }
            // al is half the magnitude of PI/lam - lam/PI. For example, lam = PI gives al = 0.
            al = 0.5 * MyMath.Abs(DataConst.PI / lp.lam - lp.lam / DataConst.PI, ref pj_Error);
            if (0 == vdg3)
            {
                s = (t * MyMath.Sqrt(1 + al * al, ref pj_Error) - al * t * t) / (1 + al * al * r * r);
                xy.x = DataConst.PI * s;
                // EPS10 is added inside the square root.
                xy.y = DataConst.PI * MyMath.Sqrt(1 - s * (s + 2 * al) + DataConst.EPS10, ref pj_Error);
            }
            else
            {
                s = r / (1 + t);
                xy.x = DataConst.PI * (MyMath.Sqrt(al * al + 1 - s * s, ref pj_Error) - al);
                xy.y = DataConst.PI * s;
            }
            // The formulas above work on magnitudes, so the signs of x and y are restored here
            // from lam and phi.
            if (lp.lam < 0.0)
                xy.x = -xy.x;
            if (lp.phi < 0.0)
                xy.y = -xy.y;
            return xy;
        }
    }
    #endregion  投影类 Pj_Vandg2
}
