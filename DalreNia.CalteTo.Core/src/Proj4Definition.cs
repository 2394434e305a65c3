using System;
using System.Collections.Generic;
using System.Globalization;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// One coordinate system of the managed PROJ.4 port, set up from a proj4 string the way
    /// PROJ.4's pj_init does: the parameters, the datum (PjDatum), the ellipsoid (PjEllp), the
    /// prime meridian (Meridian), the units (ProjectionUnit), then the projection that
    /// DataInstance.GetProjType picks by its capitalised code. Forward and Inverse add what pj_fwd
    /// and pj_inv do around the projection: the central meridian, the range checks, the axis and
    /// the false easting and northing, and the units.
    /// </summary>
    internal class Proj4Definition
    {
        private const double EPS = 1e-12;

        internal ProjType projection;
        internal PJconsts consts;
        internal bool isLongWrapSet;
        /// <summary>
        /// The nadgrids list of a grid-shift datum, as given.
        /// </summary>
        internal string nadgrids;

        private Proj4Definition()
        {
        }

        /// <summary>
        /// Splits "+proj=utm +zone=18 +south" into proj=utm, zone=18, south=true. The first
        /// occurrence of a key wins, as in PROJ.4; a flag gets the value "true" because
        /// ComFunc.GetParam reads the first character of every stored value.
        /// </summary>
        internal static Dictionary<string, string> ParseParameters(string parameters)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(parameters)) return result;

            string[] tokens = parameters.Split(new char[] { '+', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string token in tokens)
            {
                int equal = token.IndexOf('=');
                string key = equal < 0 ? token : token.Substring(0, equal);
                string value = equal < 0 ? "true" : token.Substring(equal + 1);
                if (key.Length == 0 || value.Length == 0 || result.ContainsKey(key)) continue;
                result.Add(key, value);
            }
            return result;
        }

        /// <summary>
        /// Decimal degrees for a geographic system, feet for feet units, metres otherwise; Unknown
        /// for an empty string.
        /// </summary>
        internal static GeographyUnit GetGeographyUnit(string parameters)
        {
            Dictionary<string, string> paras = ParseParameters(parameters);
            AddInitParameters(paras);
            string proj;
            if (!paras.TryGetValue("proj", out proj)) return GeographyUnit.Unknown;
            if (proj == "longlat" || proj == "latlong" || proj == "lonlat" || proj == "latlon") return GeographyUnit.DecimalDegree;

            string units;
            double toMeter = 1.0;
            if (paras.TryGetValue("units", out units))
            {
                ProjectionUnit unit;
                if (ProjectionBaseData.Units.TryGetValue(units, out unit)) toMeter = ParseToMeter(unit.toMeterValue);
            }
            else if (paras.ContainsKey("to_meter"))
            {
                toMeter = ParseToMeter(paras["to_meter"]);
            }
            // Foot, US survey foot and Indian foot all lie within a thousandth of 0.3048 m.
            if (Math.Abs(toMeter - 0.3048) < 0.0005) return GeographyUnit.Feet;
            return GeographyUnit.Meter;
        }

        /// <summary>
        /// Sets up the system, or throws ArgumentException with the PROJ.4 error code.
        /// </summary>
        internal static Proj4Definition Create(string parameters)
        {
            int pj_Error = 0;
            Proj4Definition definition = null;
            try
            {
                definition = Initialize(parameters, ref pj_Error);
            }
            catch (Exception ex)
            {
                if (ex is OutOfMemoryException) throw;
                throw new ArgumentException(ExceptionDescription.ProjectionInitializationError + " " + ex.Message, "parameters", ex);
            }
            if (definition == null || pj_Error != 0)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} ({1}: PROJ.4 error {2})", ExceptionDescription.ProjectionInitializationError, parameters, pj_Error), "parameters");
            }
            return definition;
        }

        private static Proj4Definition Initialize(string parameters, ref int pj_Error)
        {
            Dictionary<string, string> paras = ParseParameters(parameters);
            AddInitParameters(paras);

            string name;
            if (!paras.TryGetValue("proj", out name))
            {
                pj_Error = -4;
                return null;
            }
            // The general default of PROJ.4's proj_def.dat: WGS84 when nothing gives the earth.
            if (!paras.ContainsKey("no_defs") && !paras.ContainsKey("datum") && !paras.ContainsKey("ellps") && !paras.ContainsKey("a")
                && !paras.ContainsKey("b") && !paras.ContainsKey("rf") && !paras.ContainsKey("f") && !paras.ContainsKey("R"))
            {
                paras.Add("ellps", "WGS84");
            }

            Proj4Definition definition = new Proj4Definition();
            PJconsts pjConsts = new PJconsts();
            pjConsts.paras = paras;
            pjConsts.descr = name;
            definition.consts = pjConsts;

            // Datum: its ellipsoid and shift join the parameters unless they are given (pj_datum_set).
            ProjectionDatums datum = null;
            if (paras.ContainsKey("datum"))
            {
                if (!ProjectionBaseData.Datums.ContainsKey(paras["datum"]))
                {
                    pj_Error = -9;
                    return null;
                }
                datum = new PjDatum(paras, ProjectionBaseData.Datums).Datum;
                if (!string.IsNullOrEmpty(datum.ellipseId) && !paras.ContainsKey("ellps")) paras.Add("ellps", datum.ellipseId);
                if (!string.IsNullOrEmpty(datum.definition))
                {
                    int equal = datum.definition.IndexOf('=');
                    string key = datum.definition.Substring(0, equal);
                    if (!paras.ContainsKey(key)) paras.Add(key, datum.definition.Substring(equal + 1));
                }
            }
            SetDatumParameters(definition, paras);

            // Ellipsoid (pj_ell_set).
            if (paras.ContainsKey("ellps") && !ProjectionBaseData.Ellipses.ContainsKey(paras["ellps"]))
            {
                pj_Error = -9;
                return null;
            }
            new PjEllp(paras, datum, pjConsts, ProjectionBaseData.Ellipses, ref pj_Error);
            if (pj_Error != 0) return null;

            pjConsts.a_orig = pjConsts.a;
            pjConsts.es_orig = pjConsts.es;
            pjConsts.e = Math.Sqrt(pjConsts.es);
            pjConsts.ra = 1.0 / pjConsts.a;
            pjConsts.one_es = 1.0 - pjConsts.es;
            if (pjConsts.one_es == 0.0)
            {
                pj_Error = -6;
                return null;
            }
            pjConsts.rone_es = 1.0 / pjConsts.one_es;

            // A zero three-parameter shift on the WGS84/GRS80 ellipsoid is WGS84 itself.
            if (pjConsts.datum_type == DatumType.PJD_3PARAM && pjConsts.datum_params[0] == 0.0 && pjConsts.datum_params[1] == 0.0
                && pjConsts.datum_params[2] == 0.0 && pjConsts.a == 6378137.0 && Math.Abs(pjConsts.es - 0.006694379990) < 0.000000000050)
            {
                pjConsts.datum_type = DatumType.PJD_WGS84;
            }

            pjConsts.geoc = (pjConsts.es != 0.0 && ComFunc.GetParam(paras, "bgeoc", ref pj_Error).i != 0) ? 1 : 0;
            pjConsts.over = ComFunc.GetParam(paras, "bover", ref pj_Error).i != 0;
            definition.isLongWrapSet = ComFunc.GetParam(paras, "tlon_wrap", ref pj_Error).t;
            if (definition.isLongWrapSet) pjConsts.long_wrap_center = ComFunc.GetParam(paras, "rlon_wrap", ref pj_Error).f;

            pjConsts.lam0 = ComFunc.GetParam(paras, "rlon_0", ref pj_Error).f;
            pjConsts.phi0 = ComFunc.GetParam(paras, "rlat_0", ref pj_Error).f;
            pjConsts.x0 = ComFunc.GetParam(paras, "dx_0", ref pj_Error).f;
            pjConsts.y0 = ComFunc.GetParam(paras, "dy_0", ref pj_Error).f;
            if (ComFunc.GetParam(paras, "tk_0", ref pj_Error).t) pjConsts.k0 = ComFunc.GetParam(paras, "dk_0", ref pj_Error).f;
            else if (ComFunc.GetParam(paras, "tk", ref pj_Error).t) pjConsts.k0 = ComFunc.GetParam(paras, "dk", ref pj_Error).f;
            else pjConsts.k0 = 1.0;
            if (pjConsts.k0 <= 0.0)
            {
                pj_Error = -31;
                return null;
            }

            // Units: a name from the unit table, or to_meter as a number or a ratio "1/10".
            string toMeter = null;
            if (paras.ContainsKey("units"))
            {
                ProjectionUnit unit;
                if (!ProjectionBaseData.Units.TryGetValue(paras["units"], out unit))
                {
                    pj_Error = -7;
                    return null;
                }
                toMeter = unit.toMeterValue;
            }
            else if (paras.ContainsKey("to_meter"))
            {
                toMeter = paras["to_meter"];
            }
            pjConsts.to_meter = toMeter == null ? 1.0 : ParseToMeter(toMeter);
            pjConsts.fr_meter = 1.0 / pjConsts.to_meter;

            // Prime meridian: a name from the meridian table or an angle.
            Meridian meridian = new Meridian(paras, ProjectionBaseData.Meridians, ref pj_Error);
            if (paras.ContainsKey("pm"))
            {
                if (meridian.Meri == null)
                {
                    pj_Error = -46;
                    return null;
                }
                pjConsts.from_greenwich = ComFunc.Dmstor(meridian.Meri.defn, ref pj_Error);
            }
            if (pj_Error != 0) return null;

            // The projection itself, by its code: "utm" is "Utm".
            string code = char.ToUpperInvariant(name[0]) + name.Substring(1);
            string description;
            ProjectionBaseData.Projections.TryGetValue(code, out description);
            definition.projection = new DataInstance().GetProjType(code, description, ProjectionBaseData.Projections);
            if (definition.projection == null)
            {
                pj_Error = -5;
                return null;
            }
            definition.consts = definition.projection.Proj(pjConsts, ref pj_Error);
            if (definition.consts == null && pj_Error == 0) pj_Error = -5;
            return pj_Error == 0 ? definition : null;
        }

        /// <summary>
        /// "+init=epsg:4326" (or esri:) brings in that code's parameters behind the given ones.
        /// </summary>
        private static void AddInitParameters(Dictionary<string, string> paras)
        {
            string init;
            if (!paras.TryGetValue("init", out init)) return;
            int colon = init.IndexOf(':');
            int code;
            if (colon < 0 || !int.TryParse(init.Substring(colon + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out code)) return;
            string file = init.Substring(0, colon).ToLowerInvariant();
            string definition = file == "epsg" ? ProjectionBaseData.GetEpsgDefinition(code) : file == "esri" ? ProjectionBaseData.GetEsriDefinition(code) : string.Empty;
            foreach (KeyValuePair<string, string> parameter in ParseParameters(definition))
            {
                if (!paras.ContainsKey(parameter.Key)) paras.Add(parameter.Key, parameter.Value);
            }
        }

        /// <summary>
        /// nadgrids makes a grid-shift datum; towgs84 a three- or seven-parameter one, whose
        /// rotations are seconds of arc and whose scale is parts per million.
        /// </summary>
        private static void SetDatumParameters(Proj4Definition definition, Dictionary<string, string> paras)
        {
            PJconsts pjConsts = definition.consts;
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
            pjConsts.datum_params = new double[7];
            if (paras.ContainsKey("nadgrids"))
            {
                pjConsts.datum_type = DatumType.PJD_GRIDSHIFT;
                definition.nadgrids = paras["nadgrids"];
            }
            else if (paras.ContainsKey("towgs84"))
            {
                string[] values = paras["towgs84"].Split(',');
                for (int i = 0; i < values.Length && i < 7; i++)
                {
                    pjConsts.datum_params[i] = double.Parse(values[i], CultureInfo.InvariantCulture);
                }
                double[] p = pjConsts.datum_params;
                if (p[3] != 0.0 || p[4] != 0.0 || p[5] != 0.0 || p[6] != 0.0)
                {
                    pjConsts.datum_type = DatumType.PJD_7PARAM;
                    p[3] *= DataConst.SEC_TO_RAD;
                    p[4] *= DataConst.SEC_TO_RAD;
                    p[5] *= DataConst.SEC_TO_RAD;
                    p[6] = p[6] / 1000000.0 + 1;
                }
                else
                {
                    pjConsts.datum_type = DatumType.PJD_3PARAM;
                }
            }
        }

        private static double ParseToMeter(string value)
        {
            int slash = value.IndexOf('/');
            if (slash < 0) return double.Parse(value, CultureInfo.InvariantCulture);
            return double.Parse(value.Substring(0, slash), CultureInfo.InvariantCulture) / double.Parse(value.Substring(slash + 1), CultureInfo.InvariantCulture);
        }

        internal bool IsLatLong
        {
            get { return consts.isLatlong; }
        }

        internal bool IsGeocent
        {
            get { return consts.isGeocent; }
        }

        /// <summary>
        /// Geodetic radians to projected units (pj_fwd). On failure the result is HUGE_VAL
        /// (positive infinity) and pj_Error is set.
        /// </summary>
        internal XY Forward(LP lp, ref int pj_Error)
        {
            XY xy = new XY();
            double t = Math.Abs(lp.phi) - DataConst.HALFPI;
            if (t > EPS || Math.Abs(lp.lam) > 10.0)
            {
                xy.x = xy.y = double.PositiveInfinity;
                pj_Error = -14;
                return xy;
            }
            pj_Error = 0;
            if (Math.Abs(t) <= EPS) lp.phi = lp.phi < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
            else if (consts.geoc != 0) lp.phi = Math.Atan(consts.rone_es * Math.Tan(lp.phi));
            lp.lam -= consts.lam0;
            if (!consts.over) lp.lam = ComFunc.Adjlon(lp.lam, ref pj_Error);
            xy = projection.Fwd(lp, consts, ref pj_Error);
            if (pj_Error != 0)
            {
                xy.x = xy.y = double.PositiveInfinity;
            }
            else
            {
                xy.x = consts.fr_meter * (consts.a * xy.x + consts.x0);
                xy.y = consts.fr_meter * (consts.a * xy.y + consts.y0);
            }
            return xy;
        }

        /// <summary>
        /// Projected units to geodetic radians (pj_inv).
        /// </summary>
        internal LP Inverse(XY xy, ref int pj_Error)
        {
            LP lp = new LP();
            if (double.IsInfinity(xy.x) || double.IsInfinity(xy.y))
            {
                lp.lam = lp.phi = double.PositiveInfinity;
                pj_Error = -15;
                return lp;
            }
            pj_Error = 0;
            XY scaled = new XY();
            scaled.x = (xy.x * consts.to_meter - consts.x0) * consts.ra;
            scaled.y = (xy.y * consts.to_meter - consts.y0) * consts.ra;
            lp = projection.Inv(scaled, consts, ref pj_Error);
            if (pj_Error != 0)
            {
                lp.lam = lp.phi = double.PositiveInfinity;
            }
            else
            {
                lp.lam += consts.lam0;
                if (!consts.over) lp.lam = ComFunc.Adjlon(lp.lam, ref pj_Error);
                if (consts.geoc != 0 && Math.Abs(Math.Abs(lp.phi) - DataConst.HALFPI) > EPS) lp.phi = Math.Atan(consts.one_es * Math.Tan(lp.phi));
            }
            return lp;
        }
    }
}
