// Stand-in map server (stubs/MapServer): a Web Map Tile Service 1.0.0 in KVP and RESTful form. One layer
// with tiles (listed after a second one without), one style, three tile matrix sets (EPSG:4326, EPSG:3857
// and WorldDegrees, twenty matrices each); a tile is a plain picture of its own box.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace DalreNia.Stubs
{
    /// <summary>
    /// Answers WMTS 1.0.0 requests for one tiled layer. KvpRequest sends GetCapabilities to
    /// Capabilities, which builds the XML document with links for both KVP and the RESTful tile
    /// template. It sends GetTile to GetTile, which checks layer, style, set, format, matrix, row
    /// and column in that order. GetTile then draws a 256-pixel box labelled with its set,
    /// zoom/row/column and the extent TileBox gives. Every failed check returns an OWS
    /// ExceptionReport with HTTP status 400.
    /// </summary>
    internal static class WmtsService
    {
        public const string LayerName = "StandInTiles";
        private const int MatrixCount = 20;
        private const double PixelSize = 0.00028;
        /// <summary>Scale denominator of matrix 0 in both sets: 256 pixels span the whole world (360 degrees, or the mercator square).</summary>
        private const double TopScale = 559082264.0287178;
        private const double MetersPerDegree = 2 * Math.PI * 6378137.0 / 360.0;

        private static readonly XNamespace Wmts = "http://www.opengis.net/wmts/1.0";
        private static readonly XNamespace Ows = "http://www.opengis.net/ows/1.1";
        private static readonly XNamespace Xlink = "http://www.w3.org/1999/xlink";
        private static readonly string[] Formats = { "image/png", "image/jpeg" };
        /// <summary>EPSG:4326 again, under a name with no code and with plain numbers as matrix identifiers.</summary>
        private const string NumberedSet = "WorldDegrees";
        private static readonly string[] Sets = { "EPSG:4326", "EPSG:3857", NumberedSet };
        private static readonly Color TileColor = Color.FromArgb(228, 228, 244);

        public static MapResponse Capabilities(string serviceBase)
        {
            string kvp = serviceBase.TrimEnd('/') + "?";
            string rest = serviceBase.EndsWith("/", StringComparison.Ordinal) ? serviceBase : serviceBase + "/";

            XElement layer = new XElement(Wmts + "Layer",
                new XElement(Ows + "Title", LayerName),
                new XElement(Ows + "WGS84BoundingBox", new XElement(Ows + "LowerCorner", "-180 -90"), new XElement(Ows + "UpperCorner", "180 90")),
                new XElement(Ows + "Identifier", LayerName),
                new XElement(Wmts + "Style", new XAttribute("isDefault", "true"), new XElement(Ows + "Identifier", "default")),
                Formats.Select(format => new XElement(Wmts + "Format", format)),
                Sets.Select(set => new XElement(Wmts + "TileMatrixSetLink",
                    new XElement(Wmts + "TileMatrixSet", set),
                    new XElement(Wmts + "TileMatrixSetLimits", Enumerable.Range(0, MatrixCount).Select(zoom => new XElement(Wmts + "TileMatrixLimits",
                        new XElement(Wmts + "TileMatrix", MatrixId(set, zoom)),
                        new XElement(Wmts + "MinTileRow", 0), new XElement(Wmts + "MaxTileRow", MatrixHeight(set, zoom) - 1),
                        new XElement(Wmts + "MinTileCol", 0), new XElement(Wmts + "MaxTileCol", MatrixWidth(zoom) - 1)))))),
                Formats.Select(format => new XElement(Wmts + "ResourceURL", new XAttribute("format", format), new XAttribute("resourceType", "tile"),
                    new XAttribute("template", rest + "1.0.0/" + LayerName + "/{Style}/{TileMatrixSet}/{TileMatrix}/{TileRow}/{TileCol}." + format.Substring(6)))));

            // Listed first: a layer titled apart from its identifier, whose limits keep only the two
            // north-west tiles of matrix EPSG:4326:2; it has no tiles of its own.
            XElement northWest = new XElement(Wmts + "Layer",
                new XElement(Ows + "Title", "Stand-in tiles, north-west"),
                new XElement(Ows + "Identifier", "StandInNorthWest"),
                new XElement(Wmts + "TileMatrixSetLink", new XElement(Wmts + "TileMatrixSet", "EPSG:4326"),
                    new XElement(Wmts + "TileMatrixSetLimits", new XElement(Wmts + "TileMatrixLimits", new XElement(Wmts + "TileMatrix", "EPSG:4326:2"),
                        new XElement(Wmts + "MinTileRow", 0), new XElement(Wmts + "MaxTileRow", 0), new XElement(Wmts + "MinTileCol", 0), new XElement(Wmts + "MaxTileCol", 1)))));

            XElement contents = new XElement(Wmts + "Contents", northWest, layer);
            foreach (string set in Sets)
            {
                bool geographic = set != "EPSG:3857";
                contents.Add(new XElement(Wmts + "TileMatrixSet",
                    new XElement(Ows + "Identifier", set),
                    new XElement(Ows + "SupportedCRS", "urn:ogc:def:crs:EPSG::" + (geographic ? "4326" : "3857")),
                    Enumerable.Range(0, MatrixCount).Select(zoom => new XElement(Wmts + "TileMatrix",
                        new XElement(Ows + "Identifier", MatrixId(set, zoom)),
                        new XElement(Wmts + "ScaleDenominator", (TopScale / Math.Pow(2, zoom)).ToString("R", CultureInfo.InvariantCulture)),
                        // Corners in the axis order of the CRS: latitude first for EPSG:4326, x first for EPSG:3857.
                        new XElement(Wmts + "TopLeftCorner", geographic ? "90 -180" : (-Pictures.MercatorHalf).ToString("R", CultureInfo.InvariantCulture) + " " + Pictures.MercatorHalf.ToString("R", CultureInfo.InvariantCulture)),
                        new XElement(Wmts + "TileWidth", 256),
                        new XElement(Wmts + "TileHeight", 256),
                        new XElement(Wmts + "MatrixWidth", MatrixWidth(zoom)),
                        new XElement(Wmts + "MatrixHeight", MatrixHeight(set, zoom))))));
            }

            XElement document = new XElement(Wmts + "Capabilities", new XAttribute("version", "1.0.0"),
                new XAttribute(XNamespace.Xmlns + "ows", Ows.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "xlink", Xlink.NamespaceName),
                new XElement(Ows + "ServiceIdentification",
                    new XElement(Ows + "Title", "Stand-in WMTS"),
                    new XElement(Ows + "ServiceType", "OGC WMTS"),
                    new XElement(Ows + "ServiceTypeVersion", "1.0.0")),
                new XElement(Ows + "OperationsMetadata",
                    new[] { "GetCapabilities", "GetTile" }.Select(operation => new XElement(Ows + "Operation", new XAttribute("name", operation),
                        new XElement(Ows + "DCP", new XElement(Ows + "HTTP", new XElement(Ows + "Get", new XAttribute(Xlink + "href", kvp),
                            new XElement(Ows + "Constraint", new XAttribute("name", "GetEncoding"),
                                new XElement(Ows + "AllowedValues", new XElement(Ows + "Value", "KVP"), new XElement(Ows + "Value", "RESTful"))))))))),
                contents,
                new XElement(Wmts + "ServiceMetadataURL", new XAttribute(Xlink + "href", rest + "1.0.0/WMTSCapabilities.xml")));
            return MapResponse.Xml(200, "application/xml; charset=utf-8", new XDocument(new XDeclaration("1.0", "utf-8", null), document));
        }

        public static MapResponse KvpRequest(MapRequest request, string serviceBase)
        {
            // Only REQUEST is read. SERVICE and VERSION are ignored, unlike a WMTS server, which
            // requires SERVICE=WMTS in a KVP request.
            string operation = request.Param("REQUEST") ?? string.Empty;
            if (operation.Equals("GetCapabilities", StringComparison.OrdinalIgnoreCase))
            {
                return Capabilities(serviceBase);
            }
            if (operation.Equals("GetTile", StringComparison.OrdinalIgnoreCase))
            {
                return GetTile(request.Param("LAYER"), request.Param("STYLE"), request.Param("TILEMATRIXSET"), request.Param("TILEMATRIX"),
                    request.Param("TILEROW"), request.Param("TILECOL"), request.Param("FORMAT"));
            }
            return Exception("OperationNotSupported", "REQUEST", "The stand-in WMTS answers GetCapabilities and GetTile.");
        }

        /// <summary>TileMatrix may be the matrix identifier ("EPSG:4326:5") or only its number ("5").</summary>
        public static MapResponse GetTile(string layer, string style, string set, string matrix, string rowText, string columnText, string format)
        {
            // A missing parameter is reported as InvalidParameterValue here, or as TileOutOfRange
            // for a missing row or column, where a WMTS server answers MissingParameterValue.
            if (!LayerName.Equals(layer, StringComparison.OrdinalIgnoreCase))
            {
                return Exception("InvalidParameterValue", "LAYER", "Unknown layer: " + layer);
            }
            // STYLE may be left out in this stub, unlike KVP GetTile in WMTS 1.0.0, where it is
            // mandatory. Any letter case of "default" passes.
            if (!string.IsNullOrEmpty(style) && !style.Equals("default", StringComparison.OrdinalIgnoreCase))
            {
                return Exception("InvalidParameterValue", "STYLE", "Unknown style: " + style);
            }
            string setName = Sets.FirstOrDefault(s => s.Equals(set, StringComparison.OrdinalIgnoreCase));
            if (setName == null)
            {
                return Exception("InvalidParameterValue", "TILEMATRIXSET", "Unknown tile matrix set: " + set);
            }
            if (format == null || !Formats.Contains(format, StringComparer.OrdinalIgnoreCase))
            {
                return Exception("InvalidParameterValue", "FORMAT", "Unsupported format: " + format);
            }

            int zoom;
            long row;
            long column;
            // Only the text after the last colon counts, so this stub also accepts "5" for
            // EPSG:4326, or "EPSG:3857:5" for WorldDegrees. A WMTS server takes only the matrix
            // identifiers of the named set. Anything that does not parse as 0 to 19 gives
            // InvalidParameterValue.
            string zoomText = (matrix ?? string.Empty).Substring((matrix ?? string.Empty).LastIndexOf(':') + 1);
            if (!int.TryParse(zoomText, NumberStyles.Integer, CultureInfo.InvariantCulture, out zoom) || zoom < 0 || zoom >= MatrixCount)
            {
                return Exception("InvalidParameterValue", "TILEMATRIX", "Unknown tile matrix: " + matrix);
            }
            if (!long.TryParse(rowText, NumberStyles.Integer, CultureInfo.InvariantCulture, out row) || row < 0 || row >= MatrixHeight(setName, zoom))
            {
                return Exception("TileOutOfRange", "TILEROW", "Tile row out of range: " + rowText);
            }
            if (!long.TryParse(columnText, NumberStyles.Integer, CultureInfo.InvariantCulture, out column) || column < 0 || column >= MatrixWidth(zoom))
            {
                return Exception("TileOutOfRange", "TILECOL", "Tile column out of range: " + columnText);
            }

            double[] box = TileBox(setName, zoom, column, row);
            string[] boxLines = Pictures.BoxLines(box);
            using (Bitmap bitmap = Pictures.Box(256, 256, Pictures.Tone(TileColor, column, row), setName, zoom + "/" + row + "/" + column, boxLines[0], boxLines[1]))
            {
                return Pictures.Encode(bitmap, format);
            }
        }

        /// <summary>
        /// The box of a tile: tile size = 256 × ScaleDenominator × 0.28 mm, in meters, or divided by the meters of
        /// one degree (2π × 6378137 / 360) for EPSG:4326; rows go down from the top-left corner.
        /// </summary>
        public static double[] TileBox(string set, int zoom, long column, long row)
        {
            if (set == "EPSG:3857")
            {
                return Pictures.MercatorTileBox(zoom, column, row);
            }
            double size = 256 * TopScale / Math.Pow(2, zoom) * PixelSize / MetersPerDegree;
            return new[] { -180 + column * size, 90 - (row + 1) * size, -180 + (column + 1) * size, 90 - row * size };
        }

        private static string MatrixId(string set, int zoom)
        {
            return set == NumberedSet ? zoom.ToString(CultureInfo.InvariantCulture) : set + ":" + zoom;
        }

        private static long MatrixWidth(int zoom)
        {
            return 1L << zoom;
        }

        /// <summary>EPSG:4326 tiles are square in degrees, so half as many rows as columns cover 180 degrees (at least one).</summary>
        private static long MatrixHeight(string set, int zoom)
        {
            return set == "EPSG:3857" ? 1L << zoom : Math.Max(1L, 1L << zoom >> 1);
        }

        private static MapResponse Exception(string code, string locator, string message)
        {
            XElement report = new XElement(Ows + "ExceptionReport", new XAttribute("version", "1.1.0"),
                new XAttribute(XNamespace.Xmlns + "ows", Ows.NamespaceName),
                new XElement(Ows + "Exception", new XAttribute("exceptionCode", code), new XAttribute("locator", locator),
                    new XElement(Ows + "ExceptionText", message)));
            return MapResponse.Xml(400, "application/xml; charset=utf-8", new XDocument(new XDeclaration("1.0", "utf-8", null), report));
        }
    }
}
