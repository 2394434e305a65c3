namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Oblique Cylindrical Equal Area on a sphere. The central line is a great circle given either
    /// by azimuth alpha through the point (lonc, lat_0) or by two points (lon_1, lat_1) and (lon_2,
    /// lat_2). Proj sets lam0 from that line.
    /// </summary>
    internal class Pj_Ocea : ProjType
    {
        internal double rok;
        internal double rtk;
        internal double sinphi;
        internal double cosphi;
        internal double singam;
        internal double cosgam;

        internal Pj_Ocea(string id, string desc)
        {
            rok = double.MinValue;
            rtk = double.MinValue;
            sinphi = double.MinValue;
            cosphi = double.MinValue;
            singam = double.MinValue;
            cosgam = double.MinValue;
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
            double phi_0 = pjConsts.phi0, phi_1, phi_2, lam_1, lam_2, lonz, alpha;
            // Scale k0 stretches x and shrinks y alike, which keeps the projection equal-area.
            rok = 1.0 / pjConsts.k0;
            rtk = pjConsts.k0;
            // singam and sinphi first hold the longitude and latitude of the pole of the central
            // line; they become sines below.
            if (ComFunc.GetParam(pjConsts.paras, "talpha", ref pj_Error).t)
            {
                // alpha is the azimuth of the central line from the north, clockwise, at (lonc,
                // lat_0), as in omerc; adding PI makes Snyder's pole formula give that direction.
                alpha = DataConst.PI + ComFunc.GetParam(pjConsts.paras, "ralpha", ref pj_Error).f;
                lonz = ComFunc.GetParam(pjConsts.paras, "rlonc", ref pj_Error).f;
                singam = MyMath.Atan2(-MyMath.Cos(alpha, ref pj_Error), -MyMath.Sin(phi_0, ref pj_Error) * MyMath.Sin(alpha, ref pj_Error), ref pj_Error) + lonz;
                sinphi = MyMath.Asin(MyMath.Cos(phi_0, ref pj_Error) * MyMath.Sin(alpha, ref pj_Error), ref pj_Error);
            }
            else
            {
                phi_1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
                phi_2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
                lam_1 = ComFunc.GetParam(pjConsts.paras, "rlon_1", ref pj_Error).f;
                lam_2 = ComFunc.GetParam(pjConsts.paras, "rlon_2", ref pj_Error).f;
                singam = MyMath.Atan2(MyMath.Cos(phi_1, ref pj_Error) * MyMath.Sin(phi_2, ref pj_Error) * MyMath.Cos(lam_1, ref pj_Error) -
                    MyMath.Sin(phi_1, ref pj_Error) * MyMath.Cos(phi_2, ref pj_Error) * MyMath.Cos(lam_2, ref pj_Error),
                    MyMath.Sin(phi_1, ref pj_Error) * MyMath.Cos(phi_2, ref pj_Error) * MyMath.Sin(lam_2, ref pj_Error) -
                    MyMath.Cos(phi_1, ref pj_Error) * MyMath.Sin(phi_2, ref pj_Error) * MyMath.Sin(lam_1, ref pj_Error), ref pj_Error);
                sinphi = MyMath.Atan(-MyMath.Cos(singam - lam_1, ref pj_Error) / MyMath.Tan(phi_1, ref pj_Error), ref pj_Error);
            }
            pjConsts.lam0 = singam + DataConst.HALFPI;
            cosphi = MyMath.Cos(sinphi, ref pj_Error);
            sinphi = MyMath.Sin(sinphi, ref pj_Error);
            cosgam = MyMath.Cos(singam, ref pj_Error);
            singam = MyMath.Sin(singam, ref pj_Error);
            pjConsts.es = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            double t, s;
            xy.y /= rok;
            xy.x /= rtk;
            t = MyMath.Sqrt(1.0 - xy.y * xy.y, ref pj_Error);
            lp.phi = MyMath.Asin(xy.y * sinphi + t * cosphi * (s = MyMath.Sin(xy.x, ref pj_Error)), ref pj_Error);
            lp.lam = MyMath.Atan2(t * sinphi * s - xy.y * cosphi, t * MyMath.Cos(xy.x, ref pj_Error), ref pj_Error);
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double t;
            xy.y = MyMath.Sin(lp.lam, ref pj_Error);
            t = MyMath.Cos(lp.lam, ref pj_Error);
            // x is the longitude in the rotated system, y the sine of the rotated latitude.
            xy.x = MyMath.Atan((MyMath.Tan(lp.phi, ref pj_Error) * cosphi + sinphi * xy.y) / t, ref pj_Error);
            if (t < 0.0)
                xy.x += DataConst.PI;
            xy.x *= rtk;
            xy.y = rok * (sinphi * MyMath.Sin(lp.phi, ref pj_Error) - cosphi * MyMath.Cos(lp.phi, ref pj_Error) * xy.y);
            return xy;
        }
    }
}
