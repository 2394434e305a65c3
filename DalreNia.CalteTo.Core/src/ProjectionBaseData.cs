/*
 * Builds lookup tables by name for projections, datums, ellipsoids, prime meridians and units on
 * first use, and maps EPSG and ESRI codes to proj4 strings. Every table getter calls Load, which
 * fills all five tables together under one lock the first time. The two code lists are read
 * separately, each on its first lookup. This class never changes a table once it is built, and
 * callers get the dictionaries themselves, not copies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The tables the managed PROJ.4 port looks names up in: projections, datums, ellipsoids, prime
    /// meridians and units, read once from the XML entries of Resources through BaseInfoExtra, and
    /// the EPSG and ESRI code lists (gzip-compressed "&lt;code&gt; proj4 &lt;&gt;" lines).
    /// </summary>
    internal static class ProjectionBaseData
    {
        /// <summary>
        /// One lock serves the five tables and both code lists, so a first code-list lookup waits
        /// while a table load is running, and the reverse.
        /// </summary>
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Assigned last in Load, so a non-null value means all five tables are in place.
        /// </summary>
        private static Dictionary<string, string> projections;
        private static Dictionary<string, ProjectionDatums> datums;
        private static Dictionary<string, ProjectionEllipse> ellipses;
        private static Dictionary<string, ProjectionMeridians> meridians;
        private static Dictionary<string, ProjectionUnit> units;
        /// <summary>
        /// Null until the first lookup of its kind, then built from the compressed resource inside
        /// the lock.
        /// </summary>
        private static Dictionary<int, string> epsgDefinitions;
        private static Dictionary<int, string> esriDefinitions;

        /// <summary>
        /// Projection code ("Merc", "Utm") to its description, as DataInstance.GetProjType takes it.
        /// </summary>
        internal static Dictionary<string, string> Projections
        {
            get
            {
                // Takes the lock on every read, even after loading, and returns the same
                // dictionary each time.
                Load();
                return projections;
            }
        }

        internal static Dictionary<string, ProjectionDatums> Datums
        {
            get
            {
                Load();
                return datums;
            }
        }

        internal static Dictionary<string, ProjectionEllipse> Ellipses
        {
            get
            {
                Load();
                return ellipses;
            }
        }

        internal static Dictionary<string, ProjectionMeridians> Meridians
        {
            get
            {
                Load();
                return meridians;
            }
        }

        internal static Dictionary<string, ProjectionUnit> Units
        {
            get
            {
                Load();
                return units;
            }
        }

        /// <summary>
        /// The proj4 string of an EPSG code, or an empty string for a code not in the list.
        /// </summary>
        internal static string GetEpsgDefinition(int code)
        {
            lock (syncRoot)
            {
                if (epsgDefinitions == null) epsgDefinitions = ReadCodeList(Resources.EPSG);
            }
            // The dictionary is complete before it is assigned and this class never changes it
            // afterwards, so the lookup runs outside the lock.
            string definition;
            return epsgDefinitions.TryGetValue(code, out definition) ? definition : string.Empty;
        }

        /// <summary>
        /// The proj4 string of an ESRI code, or an empty string for a code not in the list.
        /// </summary>
        internal static string GetEsriDefinition(int code)
        {
            lock (syncRoot)
            {
                if (esriDefinitions == null) esriDefinitions = ReadCodeList(Resources.ESRI);
            }
            string definition;
            return esriDefinitions.TryGetValue(code, out definition) ? definition : string.Empty;
        }

        private static void Load()
        {
            lock (syncRoot)
            {
                // Projections is set last, so an exception partway through leaves it null and the
                // next call loads everything again.
                if (projections != null) return;

                Dictionary<string, string> projectionList = new Dictionary<string, string>();
                foreach (XmlNode node in new BaseInfoExtra("Proj", "//Projection").NodeList)
                {
                    // The indexer, rather than Add, lets a later node with a repeated id replace
                    // the earlier one instead of throwing.
                    projectionList[Attribute(node, "id")] = Attribute(node, "name");
                }

                Dictionary<string, ProjectionDatums> datumList = new Dictionary<string, ProjectionDatums>();
                foreach (XmlNode node in new BaseInfoExtra("Datums", "//Datum").NodeList)
                {
                    string id = Attribute(node, "id");
                    datumList[id] = new ProjectionDatums(id, Attribute(node, "definition"), Attribute(node, "ellipse"));
                }

                Dictionary<string, ProjectionEllipse> ellipseList = new Dictionary<string, ProjectionEllipse>();
                foreach (XmlNode node in new BaseInfoExtra("Ellps", "//Ellipsoid").NodeList)
                {
                    string id = Attribute(node, "id");
                    ellipseList[id] = new ProjectionEllipse(id, Attribute(node, "major"), Attribute(node, "ell"), Attribute(node, "name"));
                }

                Dictionary<string, ProjectionMeridians> meridianList = new Dictionary<string, ProjectionMeridians>();
                foreach (XmlNode node in new BaseInfoExtra("Meridians", "//Meridian").NodeList)
                {
                    string id = Attribute(node, "id");
                    meridianList[id] = new ProjectionMeridians(id, Attribute(node, "definition"));
                }

                Dictionary<string, ProjectionUnit> unitList = new Dictionary<string, ProjectionUnit>();
                foreach (XmlNode node in new BaseInfoExtra("Unit", "//Unit").NodeList)
                {
                    string id = Attribute(node, "id");
                    unitList[id] = new ProjectionUnit(id, Attribute(node, "to_meter"), Attribute(node, "name"));
                }

                // Nothing is published until every table has been read, and projections is
                // assigned last because it marks the load as done.
                datums = datumList;
                ellipses = ellipseList;
                meridians = meridianList;
                units = unitList;
                projections = projectionList;
            }
        }

        private static string Attribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            // A missing attribute gives an empty string, so the constructors below receive an
            // empty string, not null.
            return attribute == null ? string.Empty : attribute.Value;
        }

        /// <summary>
        /// Reads lines "&lt;4326&gt; +proj=longlat +datum=WGS84 +no_defs &lt;&gt;"; lines starting
        /// with '#' are comments.
        /// </summary>
        private static Dictionary<int, string> ReadCodeList(byte[] compressedList)
        {
            Dictionary<int, string> definitions = new Dictionary<int, string>();
            // A missing resource gives an empty list, so every lookup then returns an empty
            // string.
            if (compressedList == null) return definitions;

            using (GZipStream stream = new GZipStream(new MemoryStream(compressedList), CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    // Comment lines, blank lines and any other line not starting with '<' are
                    // skipped.
                    if (line.Length == 0 || line[0] != '<') continue;
                    int codeEnd = line.IndexOf('>');
                    int code;
                    // For "<4326> +proj=longlat +no_defs <>", codeEnd is 5 and the text between
                    // '<' and '>' parses to 4326. A line with no '>' or with a non-numeric code is
                    // skipped.
                    if (codeEnd < 0 || !int.TryParse(line.Substring(1, codeEnd - 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out code)) continue;
                    string definition = line.Substring(codeEnd + 1);
                    // In that example, the text after '>' is " +proj=longlat +no_defs <>". The
                    // trailing "<>" is cut, and Trim leaves "+proj=longlat +no_defs".
                    if (definition.EndsWith("<>", StringComparison.Ordinal)) definition = definition.Substring(0, definition.Length - 2);
                    // A code listed twice keeps its last definition.
                    definitions[code] = definition.Trim();
                }
            }
            return definitions;
        }
    }
}
