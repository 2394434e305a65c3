/*
 * Works out the semi-major axis a and the squared eccentricity es, and writes them into the
 * PJconsts it was given, which PJConst then returns. A named ellipse comes from "ellps" or else
 * from the datum's ellipseId, and its key=value parameters are first merged into paras. After
 * that, a and es are read back from paras in a fixed order of precedence. Optional sphere options
 * then replace the ellipsoid with a sphere of a chosen radius and set es to 0. Range problems are
 * reported through pj_Error rather than thrown.
 */
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    class PjEllp
    {
        ProjectionEllipse Ellps = default(ProjectionEllipse);
        ProjectionDatums Datums;
        Dictionary<string, ProjectionEllipse> pj_Ellps_List;
        PJconsts pjconsts;
        Dictionary<string, string> argList;
        internal PjEllp(Dictionary<string, string> argList, ProjectionDatums datums, PJconsts pj_consts, Dictionary<string, ProjectionEllipse> pj_Ellps_List, ref int pj_Error)
        {
            pjconsts = pj_consts;
            pjconsts.a = 0.0;                /* used in scaling checks */
            pjconsts.es = 0.0;
            Datums = datums;
            this.pj_Ellps_List = pj_Ellps_List;
            this.argList = argList;
            double f, es, ts;
            double b = 0.0;
            bool isSphere = false;
            // When R is given, the radius becomes a directly and no ellipse is looked up; es stays
            // 0 unless an es, e, rf, f or b parameter is also present further down.
            if (ComFunc.GetParam(pj_consts.paras, "tR", ref pj_Error).t)
            {
                pjconsts.a = ComFunc.GetParam(pj_consts.paras, "dR", ref pj_Error).f;
            }
            else
            {
                string SourceDatumEllipseId;
                // An explicit ellps parameter wins over the datum's ellipse; with neither, Ellps
                // is null and a and es come only from whatever paras already holds.
                if (ComFunc.GetParam(pj_consts.paras, "tellps", ref pj_Error).t)
                {
                    SourceDatumEllipseId = ComFunc.GetParam(pj_consts.paras, "sellps", ref pj_Error).s;
                    _InitEllps(pj_consts.paras, SourceDatumEllipseId, ref pj_Error);
                }
                else if (Datums != null)
                {
                    SourceDatumEllipseId = Datums.ellipseId;
                    _InitEllps(pj_consts.paras, SourceDatumEllipseId, ref pj_Error);
                }
                else
                    Ellps = null;
            }
            // Unless R gave a sphere, a is read from "da"; any ellipse looked up earlier
            // contributes through the parameters it added to paras.
            if (!ComFunc.GetParam(pj_consts.paras, "tR", ref pj_Error).t)
                pjconsts.a = ComFunc.GetParam(pj_consts.paras, "da", ref pj_Error).f;
            // es is taken from the first of these that is present: es, e (squared), rf, f, b; if
            // none is present it stays 0. Example: rf = 298.257 gives f ≈ 0.0033528 and es = f(2 −
            // f) ≈ 0.0066943.
            if (ComFunc.GetParam(pj_consts.paras, "tes", ref pj_Error).t)
                pjconsts.es = ComFunc.GetParam(pj_consts.paras, "des", ref pj_Error).f;
            else if (ComFunc.GetParam(pj_consts.paras, "te", ref pj_Error).t)
            {
                es = ComFunc.GetParam(pj_consts.paras, "de", ref pj_Error).f;
                pjconsts.es = es * es;
            }
            else if (ComFunc.GetParam(pj_consts.paras, "trf", ref pj_Error).t)
            {
                f = ComFunc.GetParam(pj_consts.paras, "drf", ref pj_Error).f;
                f = 1.0 / f;
                pjconsts.es = f * (2.0 - f);
            }
            else if ( pj_consts.paras.ContainsKey("rf"))
            {
                // The raw "rf" and "b" branches parse paras with double.Parse, which follows the
                // current culture and throws on text it cannot parse.
                f=double.Parse( pj_consts.paras["rf"]);
                f = 1.0 / f;
                pjconsts.es = f * (2.0 - f);
            }
            else if (ComFunc.GetParam(pj_consts.paras, "tf", ref pj_Error).t)
            {
                f = ComFunc.GetParam(pj_consts.paras, "df", ref pj_Error).f;
                pjconsts.es = f * (2.0 - f);
            }
            else if (ComFunc.GetParam(pj_consts.paras, "tb", ref pj_Error).t)
            {
                b = ComFunc.GetParam(pj_consts.paras, "db", ref pj_Error).f;
                // The b branches need a to be set already, since es = 1 − b²/a²; a b larger than a
                // makes es negative and triggers the -12 code below.
                pjconsts.es = 1.0 - b * b / (pjconsts.a * pjconsts.a);
            }
            else if ( pj_consts.paras.ContainsKey("b"))
            {
                b=double.Parse( pj_consts.paras["b"]);
                pjconsts.es = 1.0 - b * b / (pjconsts.a * pjconsts.a);
            }
            // When b was not given, it is derived from a and es; for example a = 2 and es = 0.75
            // give b = 2·√0.25 = 1.
            if (b == 0.0)
            {
                b = pjconsts.a * MyMath.Sqrt(1 - pjconsts.es,ref pj_Error);
            }

            // old_r keeps the original a, because each sphere option below overwrites a and zeroes
            // es. At most one option applies, checked in the order R_A, R_V, R_a, R_g, R_h,
            // R_lat_a, R_lat_g.
            double old_r = pjconsts.a;
            double old_es = pjconsts.es;

            if (ComFunc.GetParam(pj_consts.paras, "tR_A", ref pj_Error).t)
            {
                pjconsts.a *= 1.0 - pjconsts.es * (DataConst.SIXTH + pjconsts.es *
                    (DataConst.RA4 + pjconsts.es * DataConst.RA6));
                pjconsts.es = 0.0;
            }
            else if (ComFunc.GetParam(pj_consts.paras, "tR_V", ref pj_Error).t)
            {
                pjconsts.a *= 1.0 - pjconsts.es * (DataConst.SIXTH + pjconsts.es *
                    (DataConst.RA4 + pjconsts.es * DataConst.RV6));
                pjconsts.es = 0.0;
            }
            else if (ComFunc.GetParam(pj_consts.paras, "tR_a", ref pj_Error).t)
            {
                // Sphere radii from a and b: with a = 2 and b = 1, R_a gives 1.5, R_g gives √2 ≈
                // 1.414 and R_h gives 2·2·1/3 ≈ 1.333.
                pjconsts.a = .5 * (old_r + b);
                pjconsts.es = 0.0;
            }
            else
            {
                if (ComFunc.GetParam(pj_consts.paras, "tR_g", ref pj_Error).t)
                {
                    pjconsts.a = MyMath.Sqrt(old_r * b,ref pj_Error);
                    pjconsts.es = 0.0;
                }
                else if (ComFunc.GetParam(pj_consts.paras, "tR_h", ref pj_Error).t)
                {
                    pjconsts.a = 2.0 * old_r * b / (old_r + b);
                    pjconsts.es = 0.0;
                }
                else if ((isSphere = ComFunc.GetParam(pj_consts.paras, "tR_lat_a", ref pj_Error).t)
                    || ComFunc.GetParam(pj_consts.paras, "tR_lat_g", ref pj_Error).t)
                {

                    if (isSphere)
                        ts = MyMath.Sin(ComFunc.GetParam(pj_consts.paras, "rR_lat_a", ref pj_Error).f,ref pj_Error);
                    else
                        ts = MyMath.Sin(ComFunc.GetParam(pj_consts.paras, "rR_lat_g", ref pj_Error).f,ref pj_Error);
                    if (MyMath.Abs(ts,ref pj_Error) > DataConst.HALFPI)
                    {
                        // This failure returns at once, leaving a and es as computed so far.
                        pj_Error = -11;
                        return;
                    }
                    es = pjconsts.es;
                    f = pjconsts.a;
                    // ts becomes 1 − es·sin²φ. At the equator with es = 0.75 and a = 2 this is 1,
                    // so R_lat_g gives a = 2·√0.25 = 1 and R_lat_a gives a = 2·0.5·1.25 = 1.25.
                    ts = 1.0 - es * ts * ts;
                    if (isSphere)
                        pjconsts.a *= .5 * (1.0 - es + ts) / (ts * MyMath.Sqrt(ts,ref pj_Error));
                    else
                        pjconsts.a *= MyMath.Sqrt(1.0 - es,ref pj_Error) / ts;
                    pjconsts.es = 0.0;
                }
            }
            // These final checks only set pj_Error; the constructor still completes, so callers
            // must inspect the code.
            if (pjconsts.es < 0)
            {
                pj_Error = -12;
            }
            if (pjconsts.a <= 0)
            {
                pj_Error = -13;
            }
        }
        /// <summary>
        /// An ellipse entry stores its parameters as "key=value" strings, which are split at '='
        /// and merged into paras. A key already in paras is kept as given.
        /// </summary>
        void _InitEllps(Dictionary<string, string> paras, string ellpsID, ref int pj_Error)
        {
            // An unknown ellipse id makes the dictionary indexer throw KeyNotFoundException.
            Ellps = pj_Ellps_List[ellpsID];
            if (ComFunc.GetParam(paras, "tR", ref pj_Error).i != 0)/* respect commanded */
            {

                double a = ComFunc.GetParam(paras, "dR", ref pj_Error).f;
            }
            else
            {
                // Parameters are merged only when paras holds an "ellps" key, so an ellipse
                // reached through the datum alone is stored in Ellps but adds nothing to paras.
                if (pjconsts.paras.ContainsKey("ellps"))
                {
                    string major;
                    string[] strs_major;
                    if (!string.IsNullOrEmpty(Ellps.major))
                    {
                        major = Ellps.major;
                        strs_major = major.Split('=');                     
                        // Each entry is expected to be a single "key=value" pair; only the first
                        // two parts of the split are used.
                        if (!pjconsts.paras.ContainsKey(strs_major[0]))
                            pjconsts.paras.Add(strs_major[0], strs_major[1]);
                    }
                    string ellipseParameter;
                    string[] Params;

                    if (!string.IsNullOrEmpty(Ellps.ellipseParameter))
                    {
                        ellipseParameter = Ellps.ellipseParameter;
                        Params = ellipseParameter.Split('=');
                        if (!pjconsts.paras.ContainsKey(Params[0]))
                            pjconsts.paras.Add(Params[0], Params[1]);
                    }
                }
            }
        }
        internal PJconsts PJConst
        {
            get { return pjconsts; }
        }
    }
}
