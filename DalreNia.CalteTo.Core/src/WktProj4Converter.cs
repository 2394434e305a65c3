/*
 * Converts coordinate-system well-known text into a proj4 string in two stages. Parse turns the
 * bracketed text into a tree of Node objects. Convert then picks the PROJCS and its GEOGCS, or a
 * bare GEOGCS, and finds how many degrees its angular unit holds. It appends the projection and
 * its parameters, the datum or ellipsoid with the prime meridian, and for projected systems the
 * linear unit, ending with +no_defs. Angles are scaled to degrees and false easting and northing
 * to metres, and a projection name missing from projectionNames throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Turns the well-known text of a coordinate system (a .prj file, ESRI or OGC names) into a
    /// proj4 string: GEOGCS to longlat, PROJCS to the projection whose name it gives, with the
    /// datum or ellipsoid, prime meridian, parameters and linear unit.
    /// </summary>
    internal static class WktProj4Converter
    {
        /// <summary>
        /// One bracketed item: Name is the text before the bracket, and Children holds strings
        /// (quoted text without quotes, or trimmed bare tokens) and nested Nodes in text order.
        /// </summary>
        private class Node
        {
            internal string Name;
            internal List<object> Children = new List<object>();

            internal Node Child(string name)
            {
                foreach (object child in Children)
                {
                    Node node = child as Node;
                    // Searches only direct children and ignores case, so PROJCS.Child("UNIT")
                    // finds the linear unit, not the angular one inside GEOGCS.
                    if (node != null && string.Equals(node.Name, name, StringComparison.OrdinalIgnoreCase)) return node;
                }
                return null;
            }

            internal double Number(int index)
            {
                // The child at that index must be a string holding a number in invariant format; a
                // nested node there fails the cast.
                return double.Parse((string)Children[index], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Keys match in any case, and several ESRI and OGC spellings map to the same proj4
        /// projection.
        /// </summary>
        private static readonly Dictionary<string, string> projectionNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Transverse_Mercator", "tmerc" }, { "Gauss_Kruger", "tmerc" },
            { "Mercator", "merc" }, { "Mercator_1SP", "merc" }, { "Mercator_2SP", "merc" },
            { "Lambert_Conformal_Conic", "lcc" }, { "Lambert_Conformal_Conic_1SP", "lcc" }, { "Lambert_Conformal_Conic_2SP", "lcc" },
            { "Albers", "aea" }, { "Albers_Conic_Equal_Area", "aea" },
            { "Polar_Stereographic", "stere" }, { "Stereographic", "stere" },
            { "Stereographic_North_Pole", "stere" }, { "Stereographic_South_Pole", "stere" },
            { "Oblique_Stereographic", "sterea" }, { "Double_Stereographic", "sterea" },
            { "Lambert_Azimuthal_Equal_Area", "laea" }, { "Azimuthal_Equidistant", "aeqd" },
            { "Equirectangular", "eqc" }, { "Plate_Carree", "eqc" }, { "Equidistant_Cylindrical", "eqc" },
            { "Cassini", "cass" }, { "Cassini_Soldner", "cass" }, { "Polyconic", "poly" },
            { "Sinusoidal", "sinu" }, { "Mollweide", "moll" }, { "Robinson", "robin" },
            { "Miller_Cylindrical", "mill" }, { "Gnomonic", "gnom" }, { "Orthographic", "ortho" },
            { "Equidistant_Conic", "eqdc" }, { "Cylindrical_Equal_Area", "cea" },
            { "Hotine_Oblique_Mercator", "omerc" }, { "Hotine_Oblique_Mercator_Azimuth_Center", "omerc" }, { "Oblique_Mercator", "omerc" },
            { "New_Zealand_Map_Grid", "nzmg" }, { "Van_der_Grinten_I", "vandg" }, { "Krovak", "krovak" },
            { "Eckert_IV", "eck4" }, { "Eckert_VI", "eck6" }, { "Winkel_Tripel", "wintri" }
        };

        internal static string Convert(string wkt)
        {
            int position = 0;
            // Only the first top-level node is parsed; text after its closing bracket is ignored.
            Node root = Parse(wkt, ref position);
            StringBuilder result = new StringBuilder();

            Node geogcs = root;
            Node projcs = null;
            if (string.Equals(root.Name, "PROJCS", StringComparison.OrdinalIgnoreCase))
            {
                projcs = root;
                geogcs = root.Child("GEOGCS");
            }
            // A PROJCS without a GEOGCS, or a root of any other kind, is rejected.
            if (geogcs == null || !string.Equals(geogcs.Name, "GEOGCS", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The text is not a GEOGCS or PROJCS coordinate system.", "wkt");
            }
            Node angularUnit = geogcs.Child("UNIT");
            // degreesPerUnit is the angular unit's second value times DataConst.RAD_TO_DEG, or 1
            // when GEOGCS has no UNIT.
            double degreesPerUnit = angularUnit == null ? 1.0 : angularUnit.Number(1) * DataConst.RAD_TO_DEG;
            // Snapping values within 1e-10 of 1 to exactly 1 keeps rounding in the unit's digits
            // out of every scaled angle.
            if (Math.Abs(degreesPerUnit - 1.0) < 1e-10) degreesPerUnit = 1.0;

            if (projcs == null)
            {
                // A geographic system has no parameters, only longlat followed by its datum.
                result.Append("+proj=longlat");
            }
            else
            {
                AppendProjection(result, projcs, degreesPerUnit);
            }
            AppendDatum(result, geogcs, degreesPerUnit);
            // The linear unit comes from PROJCS's own UNIT, the same one AppendProjection used to
            // scale false easting and northing.
            if (projcs != null) AppendLinearUnit(result, projcs.Child("UNIT"));
            result.Append(" +no_defs");
            return result.ToString();
        }

        private static void AppendProjection(StringBuilder result, Node projcs, double degreesPerUnit)
        {
            Node projection = projcs.Child("PROJECTION");
            // With no PROJECTION the name is empty, which is not in the table, so the lookup below
            // throws.
            string name = projection == null ? string.Empty : (string)projection.Children[0];
            string proj;
            if (!projectionNames.TryGetValue(name, out proj))
            {
                throw new ArgumentException("The projection " + name + " is not supported.", "wkt");
            }
            Node unit = projcs.Child("UNIT");
            // Metres per linear unit, used to scale false easting and northing; 1 when PROJCS has
            // no UNIT.
            double toMeter = unit == null ? 1.0 : unit.Number(1);

            Dictionary<string, double> parameters = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            foreach (object child in projcs.Children)
            {
                Node node = child as Node;
                // Parameters are gathered first so the switch can check for others, such as
                // standard_parallel_1 for lcc. Names ignore case, and a repeated name keeps its
                // last value.
                if (node != null && string.Equals(node.Name, "PARAMETER", StringComparison.OrdinalIgnoreCase)) parameters[(string)node.Children[0]] = node.Number(1);
            }

            result.Append("+proj=").Append(proj);
            // The single standard parallel of cylindrical projections is their latitude of true scale.
            bool trueScaleParallel = proj == "merc" || proj == "eqc" || proj == "cea";
            // ESRI's Stereographic_North_Pole and Stereographic_South_Pole put the pole in the
            // name: lat_0 is 90 or -90 from it, and standard_parallel_1 becomes lat_ts.
            bool esriPole = name.StartsWith("Stereographic_", StringComparison.OrdinalIgnoreCase) && name.EndsWith("_Pole", StringComparison.OrdinalIgnoreCase);
            if (esriPole)
            {
                result.Append(name.IndexOf("North", StringComparison.OrdinalIgnoreCase) >= 0 ? " +lat_0=90" : " +lat_0=-90");
            }
            foreach (KeyValuePair<string, double> parameter in parameters)
            {
                // Lower-cased so the switch matches any spelling case; a name with no case below
                // leaves proj4Key null and is not written.
                string key = parameter.Key.ToLowerInvariant();
                double value = parameter.Value;
                string proj4Key = null;
                switch (key)
                {
                    case "false_easting":
                        proj4Key = "x_0";
                        // False easting 1000000 in US survey feet (0.3048006096012192) becomes
                        // +x_0=304800.609601219.
                        value *= toMeter;
                        break;
                    case "false_northing":
                        proj4Key = "y_0";
                        value *= toMeter;
                        break;
                    case "central_meridian":
                    case "longitude_of_origin":
                    case "longitude_of_natural_origin":
                    case "longitude_of_center":
                        // For omerc, longitude_of_center becomes lonc, the centre-line longitude;
                        // every other case writes lon_0.
                        proj4Key = proj == "omerc" && key == "longitude_of_center" ? "lonc" : "lon_0";
                        value *= degreesPerUnit;
                        break;
                    case "latitude_of_origin":
                    case "latitude_of_natural_origin":
                    case "latitude_of_center":
                        // A Polar_Stereographic latitude that is not at ±90 is its latitude of
                        // true scale: latitude_of_origin -71 writes +lat_0=-90 +lat_ts=-71. At ±90
                        // it is written as lat_0.
                        if (string.Equals(name, "Polar_Stereographic", StringComparison.OrdinalIgnoreCase) && Math.Abs(Math.Abs(value * degreesPerUnit) - 90) > 1e-9)
                        {
                            // Polar stereographic with its latitude of true scale.
                            result.Append(value < 0 ? " +lat_0=-90" : " +lat_0=90");
                            proj4Key = "lat_ts";
                        }
                        else
                        {
                            proj4Key = "lat_0";
                        }
                        value *= degreesPerUnit;
                        // An lcc with no standard_parallel_1 uses its origin latitude as lat_1
                        // too, so 49 writes +lat_1=49 and then +lat_0=49.
                        if (proj == "lcc" && !parameters.ContainsKey("standard_parallel_1")) result.Append(" +lat_1=").Append(Format(value));
                        break;
                    case "standard_parallel_1":
                        // For merc, eqc and cea, and for ESRI pole stereographic, the first
                        // standard parallel is lat_ts; otherwise it is lat_1.
                        proj4Key = trueScaleParallel || esriPole ? "lat_ts" : "lat_1";
                        value *= degreesPerUnit;
                        break;
                    case "standard_parallel_2":
                        proj4Key = "lat_2";
                        value *= degreesPerUnit;
                        break;
                    case "scale_factor":
                    case "scale_factor_at_natural_origin":
                        // A scale factor has no unit, so it is written unscaled.
                        proj4Key = "k";
                        break;
                    case "azimuth":
                        proj4Key = "alpha";
                        value *= degreesPerUnit;
                        break;
                    case "rectified_grid_angle":
                        proj4Key = "gamma";
                        value *= degreesPerUnit;
                        break;
                }
                // Each recognised parameter is written as +key=value in Format's 15 significant
                // digits.
                if (proj4Key != null) result.Append(" +").Append(proj4Key).Append('=').Append(Format(value));
            }
        }

        private static void AppendDatum(StringBuilder result, Node geogcs, double degreesPerUnit)
        {
            Node datum = geogcs.Child("DATUM");
            // Names are compared in upper case after the ESRI "D_" prefix is dropped, so
            // D_WGS_1984 and WGS_1984 both give +datum=WGS84.
            string datumName = datum == null ? string.Empty : ((string)datum.Children[0]).ToUpperInvariant();
            if (datumName.StartsWith("D_", StringComparison.Ordinal)) datumName = datumName.Substring(2);

            if (datumName == "WGS_1984") result.Append(" +datum=WGS84");
            else if (datumName == "NORTH_AMERICAN_DATUM_1983" || datumName == "NORTH_AMERICAN_1983") result.Append(" +datum=NAD83");
            else if (datumName == "NORTH_AMERICAN_DATUM_1927" || datumName == "NORTH_AMERICAN_1927") result.Append(" +datum=NAD27");
            else if (datum != null)
            {
                // Any other datum is written as its ellipsoid plus any TOWGS84 shift, with no
                // datum name.
                Node spheroid = datum.Child("SPHEROID");
                if (spheroid != null)
                {
                    double a = spheroid.Number(1);
                    double rf = spheroid.Number(2);
                    result.Append(" +a=").Append(Format(a));
                    // An inverse flattening of 0 means a sphere, so b is set equal to a.
                    if (rf == 0.0) result.Append(" +b=").Append(Format(a));
                    else result.Append(" +rf=").Append(Format(rf));
                }
                Node towgs84 = datum.Child("TOWGS84");
                if (towgs84 != null)
                {
                    result.Append(" +towgs84=");
                    // TOWGS84 values are copied in order, however many there are, 3 or 7.
                    for (int i = 0; i < towgs84.Children.Count; i++)
                    {
                        if (i > 0) result.Append(',');
                        result.Append(Format(towgs84.Number(i)));
                    }
                }
            }

            Node primem = geogcs.Child("PRIMEM");
            // The prime meridian is scaled by the angular unit and left out when it is 0;
            // 2.5969213 with degreesPerUnit 0.9 gives +pm=2.33722917.
            if (primem != null && primem.Number(1) != 0.0) result.Append(" +pm=").Append(Format(primem.Number(1) * degreesPerUnit));
        }

        private static void AppendLinearUnit(StringBuilder result, Node unit)
        {
            double toMeter = unit == null ? 1.0 : unit.Number(1);
            // Exactly 1 and 0.3048 get unit names, the US survey foot is matched within 1e-12, and
            // any other factor is written as to_meter.
            if (toMeter == 1.0) result.Append(" +units=m");
            else if (toMeter == 0.3048) result.Append(" +units=ft");
            else if (Math.Abs(toMeter - 0.3048006096012192) < 1e-12) result.Append(" +units=us-ft");
            else result.Append(" +to_meter=").Append(Format(toMeter));
        }

        private static string Format(double value)
        {
            // G15 in the invariant culture writes 0.1 as "0.1" without 17-digit noise and always
            // uses a dot as the decimal sign.
            return value.ToString("G15", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// NAME[child, child, ...] where a child is a quoted string, a number or a node; round
        /// brackets serve as well.
        /// </summary>
        private static Node Parse(string wkt, ref int position)
        {
            // Recursive descent: position is shared through ref, so the caller resumes just after
            // this node's closing bracket.
            Node node = new Node();
            int start = position;
            while (position < wkt.Length && wkt[position] != '[' && wkt[position] != '(') position++;
            if (position >= wkt.Length) throw new ArgumentException("The well-known text is not complete.", "wkt");
            // The name is everything before the first opening bracket, trimmed; position then
            // steps past that bracket.
            node.Name = wkt.Substring(start, position - start).Trim();
            position++;
            while (position < wkt.Length)
            {
                char c = wkt[position];
                // Either closing bracket ends the node, so ] and ) are treated alike.
                if (c == ']' || c == ')')
                {
                    position++;
                    return node;
                }
                if (c == ',' || char.IsWhiteSpace(c))
                {
                    position++;
                }
                else if (c == '"')
                {
                    // Quoted text runs to the next quote; without one the loop ends and the
                    // exception below is thrown.
                    int end = wkt.IndexOf('"', position + 1);
                    if (end < 0) break;
                    node.Children.Add(wkt.Substring(position + 1, end - position - 1));
                    position = end + 1;
                }
                else
                {
                    int end = position;
                    while (end < wkt.Length && wkt[end] != ',' && wkt[end] != '[' && wkt[end] != '(' && wkt[end] != ']' && wkt[end] != ')') end++;
                    // A bare token runs to a comma or bracket; if that bracket opens, the token
                    // was a child's name and Parse restarts at the token's start.
                    if (end < wkt.Length && (wkt[end] == '[' || wkt[end] == '('))
                    {
                        node.Children.Add(Parse(wkt, ref position));
                    }
                    else
                    {
                        // Numbers and bare words such as axis directions are kept as trimmed
                        // strings; position stops on the comma or bracket.
                        node.Children.Add(wkt.Substring(position, end - position).Trim());
                        position = end;
                    }
                }
            }
            throw new ArgumentException("The well-known text is not complete.", "wkt");
        }
    }
}
