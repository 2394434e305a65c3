using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// General oblique transformation: rotates the sphere so that a new pole is at (o_lon_p,
    /// o_lat_p), then applies the projection named by o_proj in the rotated system. The new pole
    /// may instead be given by a point and azimuth (o_lon_c, o_lat_c, o_alpha) or by two points on
    /// the new equator (o_lon_1, o_lat_1, o_lon_2, o_lat_2). The earth is forced to a sphere.
    /// </summary>
    internal class Pj_Ob_tran : ProjType
    {
        private static readonly double TOL = 1e-10;

        /// <summary>
        /// The projection used in the rotated system and the constants it was set up with.
        /// </summary>
        internal ProjType link;
        internal PJconsts linkConsts;
        internal double lamp;
        internal double cphip;
        internal double sphip;
        /// <summary>
        /// True when the new pole lies on the old equator (transverse aspect).
        /// </summary>
        internal bool transverse;

        internal Pj_Ob_tran(string id, string desc)
        {
            link = null;
            linkConsts = null;
            lamp = double.MinValue;
            cphip = double.MinValue;
            sphip = double.MinValue;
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
            double phip;
            string name = ComFunc.GetParam(pjConsts.paras, "so_proj", ref pj_Error).s;
            // A missing string parameter reads as "0": o_proj must be given (-26).
            if (string.IsNullOrEmpty(name) || "0" == name)
            {
                pj_Error = -26;
                return null;
            }
            // Projection codes are the proj4 names with a capital first letter ("merc" is
            // "Merc"); an unknown code fails with -37.
            string code = char.ToUpperInvariant(name[0]) + name.Substring(1);
            Dictionary<string, string> pj_List = new Dictionary<string, string>();
            pj_List.Add(code, name);
            if (null == (link = new DataInstance().GetProjType(code, name, pj_List)))
            {
                pj_Error = -37;
                return null;
            }
            pjConsts.es = 0.0;
            // The linked projection gets a copy of this header, forced to a sphere.
            linkConsts = new PJconsts();
            linkConsts.paras = pjConsts.paras;
            linkConsts.over = pjConsts.over;
            linkConsts.geoc = pjConsts.geoc;
            linkConsts.a = pjConsts.a;
            linkConsts.ra = pjConsts.ra;
            linkConsts.lam0 = pjConsts.lam0;
            linkConsts.phi0 = pjConsts.phi0;
            linkConsts.x0 = pjConsts.x0;
            linkConsts.y0 = pjConsts.y0;
            linkConsts.k0 = pjConsts.k0;
            linkConsts.one_es = linkConsts.rone_es = 1.0;
            linkConsts.es = linkConsts.e = 0.0;
            if (null == (linkConsts = link.Proj(linkConsts, ref pj_Error)))
                return null;
            if (ComFunc.GetParam(pjConsts.paras, "to_alpha", ref pj_Error).t)
            {
                double lamc, phic, alpha;
                lamc = ComFunc.GetParam(pjConsts.paras, "ro_lon_c", ref pj_Error).f;
                phic = ComFunc.GetParam(pjConsts.paras, "ro_lat_c", ref pj_Error).f;
                alpha = ComFunc.GetParam(pjConsts.paras, "ro_alpha", ref pj_Error).f;
                if (MyMath.Abs(MyMath.Abs(phic, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= TOL)
                {
                    pj_Error = -32;
                    return null;
                }
                lamp = lamc + ComFunc.aatan2(-MyMath.Cos(alpha, ref pj_Error), -MyMath.Sin(alpha, ref pj_Error) * MyMath.Sin(phic, ref pj_Error), ref pj_Error);
                phip = ComFunc.aasin(MyMath.Cos(phic, ref pj_Error) * MyMath.Sin(alpha, ref pj_Error), ref pj_Error);
            }
            else if (ComFunc.GetParam(pjConsts.paras, "to_lat_p", ref pj_Error).t)
            {
                lamp = ComFunc.GetParam(pjConsts.paras, "ro_lon_p", ref pj_Error).f;
                phip = ComFunc.GetParam(pjConsts.paras, "ro_lat_p", ref pj_Error).f;
            }
            else
            {
                double lam1, lam2, phi1, phi2, con;
                lam1 = ComFunc.GetParam(pjConsts.paras, "ro_lon_1", ref pj_Error).f;
                phi1 = ComFunc.GetParam(pjConsts.paras, "ro_lat_1", ref pj_Error).f;
                lam2 = ComFunc.GetParam(pjConsts.paras, "ro_lon_2", ref pj_Error).f;
                phi2 = ComFunc.GetParam(pjConsts.paras, "ro_lat_2", ref pj_Error).f;
                if (MyMath.Abs(phi1 - phi2, ref pj_Error) <= TOL ||
                    (con = MyMath.Abs(phi1, ref pj_Error)) <= TOL ||
                    MyMath.Abs(con - DataConst.HALFPI, ref pj_Error) <= TOL ||
                    MyMath.Abs(MyMath.Abs(phi2, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= TOL)
                {
                    pj_Error = -33;
                    return null;
                }
                lamp = MyMath.Atan2(MyMath.Cos(phi1, ref pj_Error) * MyMath.Sin(phi2, ref pj_Error) * MyMath.Cos(lam1, ref pj_Error) -
                    MyMath.Sin(phi1, ref pj_Error) * MyMath.Cos(phi2, ref pj_Error) * MyMath.Cos(lam2, ref pj_Error),
                    MyMath.Sin(phi1, ref pj_Error) * MyMath.Cos(phi2, ref pj_Error) * MyMath.Sin(lam2, ref pj_Error) -
                    MyMath.Cos(phi1, ref pj_Error) * MyMath.Sin(phi2, ref pj_Error) * MyMath.Sin(lam1, ref pj_Error), ref pj_Error);
                phip = MyMath.Atan(-MyMath.Cos(lamp - lam1, ref pj_Error) / MyMath.Tan(phi1, ref pj_Error), ref pj_Error);
            }
            if (MyMath.Abs(phip, ref pj_Error) > TOL)
            {
                transverse = false;
                cphip = MyMath.Cos(phip, ref pj_Error);
                sphip = MyMath.Sin(phip, ref pj_Error);
            }
            else
                transverse = true;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// The linked projection's inverse, then the rotation back. Throws where the linked
        /// projection has no inverse.
        /// </summary>
        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            double coslam, sinphi, cosphi, t;
            LP lp = link.Inv(xy, linkConsts, ref pj_Error);
            if (lp.lam != double.PositiveInfinity)
            {
                if (transverse)
                {
                    cosphi = MyMath.Cos(lp.phi, ref pj_Error);
                    t = lp.lam - lamp;
                    lp.lam = ComFunc.aatan2(cosphi * MyMath.Sin(t, ref pj_Error), -MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error);
                    lp.phi = ComFunc.aasin(cosphi * MyMath.Cos(t, ref pj_Error), ref pj_Error);
                }
                else
                {
                    coslam = MyMath.Cos(lp.lam -= lamp, ref pj_Error);
                    sinphi = MyMath.Sin(lp.phi, ref pj_Error);
                    cosphi = MyMath.Cos(lp.phi, ref pj_Error);
                    lp.phi = ComFunc.aasin(sphip * sinphi + cphip * cosphi * coslam, ref pj_Error);
                    lp.lam = ComFunc.aatan2(cosphi * MyMath.Sin(lp.lam, ref pj_Error), sphip * cosphi * coslam -
                        cphip * sinphi, ref pj_Error);
                }
            }
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            double coslam, sinphi, cosphi;
            // Rotate (lam, phi) into the system whose pole is (lamp, phip), then project there.
            if (transverse)
            {
                cosphi = MyMath.Cos(lp.phi, ref pj_Error);
                coslam = MyMath.Cos(lp.lam, ref pj_Error);
                lp.lam = ComFunc.Adjlon(ComFunc.aatan2(cosphi * MyMath.Sin(lp.lam, ref pj_Error), MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error) + lamp, ref pj_Error);
                lp.phi = ComFunc.aasin(-cosphi * coslam, ref pj_Error);
            }
            else
            {
                coslam = MyMath.Cos(lp.lam, ref pj_Error);
                sinphi = MyMath.Sin(lp.phi, ref pj_Error);
                cosphi = MyMath.Cos(lp.phi, ref pj_Error);
                lp.lam = ComFunc.Adjlon(ComFunc.aatan2(cosphi * MyMath.Sin(lp.lam, ref pj_Error), sphip * cosphi * coslam +
                    cphip * sinphi, ref pj_Error) + lamp, ref pj_Error);
                lp.phi = ComFunc.aasin(sphip * sinphi - cphip * cosphi * coslam, ref pj_Error);
            }
            return link.Fwd(lp, linkConsts, ref pj_Error);
        }
    }
}
