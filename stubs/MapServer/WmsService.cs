// Stand-in map server (stubs/MapServer): a Web Map Service, versions 1.1.1 and 1.3.0. GetCapabilities
// lists the layers it holds (with styles, formats, CRS and boxes); GetMap draws a plain picture of the
// box asked, or answers a ServiceExceptionReport for what it can't serve.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace DalreNia.Stubs
{
    /// <summary>
    /// Handle dispatches on REQUEST either to the capabilities builder, which picks the version and
    /// with it the namespace and element names, or to GetMap. GetMap checks layers, styles, CRS,
    /// format, size and BBOX in that order, answers the first failure with an exception report, and
    /// otherwise hands a picture to Pictures for encoding. ParseBox is shared with WfsService.
    /// </summary>
    internal static class WmsService
    {
        private static readonly XNamespace Xlink = "http://www.w3.org/1999/xlink";
        private static readonly string[] Formats = { "image/png", "image/jpeg", "image/gif" };
        private static readonly string[] Crss = { "EPSG:4326", "CRS:84", "EPSG:3857", "EPSG:900913" };

        private sealed class LayerInfo
        {
            public string Name;
            public string[] Styles;
            public Color Fill;
        }

        private static readonly LayerInfo[] Layers =
        {
            new LayerInfo { Name = "Countries", Styles = new[] { "default", "outline" }, Fill = Color.FromArgb(216, 236, 208) },
            new LayerInfo { Name = "Cities", Styles = new[] { "default" }, Fill = Color.FromArgb(244, 228, 204) },
            new LayerInfo { Name = "WorldMapKitLayer", Styles = new[] { "WorldMapKitDefaultStyle", "WorldMapKitDefaultStyles" }, Fill = Color.FromArgb(208, 224, 244) },
        };

        public static MapResponse Handle(MapRequest request)
        {
            string operation = request.Param("REQUEST") ?? string.Empty;
            if (operation.Equals("GetCapabilities", StringComparison.OrdinalIgnoreCase))
            {
                return Capabilities(request);
            }
            if (operation.Equals("GetMap", StringComparison.OrdinalIgnoreCase))
            {
                return GetMap(request);
            }
            return Exception("OperationNotSupported", "The stand-in WMS answers GetCapabilities and GetMap, not '" + operation + "'.");
        }

        /// <summary>
        /// VERSION=1.1.x (or 1.0.x) gets the 1.1.1 document; anything else, and no VERSION, gets 1.3.0, except at
        /// WorldMapKit's path (.../WmsServer.axd), which answers 1.1.1 with no VERSION, as that server does.
        /// </summary>
        private static MapResponse Capabilities(MapRequest request)
        {
            string version = request.Param("VERSION") ?? (request.Path.EndsWith("/WmsServer.axd", StringComparison.OrdinalIgnoreCase) ? "1.1.1" : string.Empty);
            bool v130 = !(version.StartsWith("1.1", StringComparison.Ordinal) || version.StartsWith("1.0", StringComparison.Ordinal));
            XNamespace ns = v130 ? "http://www.opengis.net/wms" : XNamespace.None;
            string online = request.BaseUrl + "?";

            Func<XElement> http = () => new XElement(ns + "DCPType", new XElement(ns + "HTTP", new XElement(ns + "Get", Resource(ns, online))));

            XElement root = new XElement(ns + "Layer",
                new XElement(ns + "Title", "Stand-in map server"),
                new XElement(ns + "Abstract", "Plain pictures of the boxes asked for."),
                Crss.Select(crs => new XElement(ns + (v130 ? "CRS" : "SRS"), crs)),
                Boxes(ns, v130));
            foreach (LayerInfo layer in Layers)
            {
                root.Add(new XElement(ns + "Layer", new XAttribute("queryable", "0"),
                    new XElement(ns + "Name", layer.Name),
                    new XElement(ns + "Title", layer.Name),
                    new XElement(ns + "KeywordList", new XElement(ns + "Keyword", layer.Name)),
                    Boxes(ns, v130),
                    layer.Styles.Select(style => new XElement(ns + "Style", new XElement(ns + "Name", style), new XElement(ns + "Title", style)))));
            }

            XElement document = new XElement(ns + (v130 ? "WMS_Capabilities" : "WMT_MS_Capabilities"),
                new XAttribute("version", v130 ? "1.3.0" : "1.1.1"),
                new XAttribute(XNamespace.Xmlns + "xlink", Xlink.NamespaceName),
                new XElement(ns + "Service",
                    new XElement(ns + "Name", v130 ? "WMS" : "OGC:WMS"),
                    new XElement(ns + "Title", "Stand-in WMS"),
                    new XElement(ns + "Abstract", "Stand-in map server on 127.0.0.1."),
                    new XElement(ns + "KeywordList", new XElement(ns + "Keyword", "stand-in"), new XElement(ns + "Keyword", "WMS")),
                    Resource(ns, online),
                    new XElement(ns + "Fees", "none"),
                    new XElement(ns + "AccessConstraints", "none")),
                new XElement(ns + "Capability",
                    new XElement(ns + "Request",
                        new XElement(ns + "GetCapabilities", new XElement(ns + "Format", v130 ? "text/xml" : "application/vnd.ogc.wms_xml"), http()),
                        new XElement(ns + "GetMap", Formats.Select(format => new XElement(ns + "Format", format)), http())),
                    new XElement(ns + "Exception", new XElement(ns + "Format", v130 ? "XML" : "application/vnd.ogc.se_xml")),
                    root));
            return MapResponse.Xml(200, v130 ? "text/xml; charset=utf-8" : "application/vnd.ogc.wms_xml", new XDocument(new XDeclaration("1.0", "utf-8", null), document));
        }

        /// <summary>
        /// Draws the box asked. With WMS 1.3.0 and a geographic EPSG code (4000..5000) BBOX comes latitude first,
        /// as the standard says; otherwise x first.
        /// </summary>
        private static MapResponse GetMap(MapRequest request)
        {
            string version = request.Param("VERSION") ?? "1.3.0";
            string crs = request.Param("CRS") ?? request.Param("SRS");
            string[] layerNames = (request.Param("LAYERS") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] styleNames = (request.Param("STYLES") ?? string.Empty).Split(',');
            string format = request.Param("FORMAT");

            if (layerNames.Length == 0)
            {
                return Exception("LayerNotDefined", "No layer was asked for (LAYERS is empty).");
            }
            List<LayerInfo> layers = new List<LayerInfo>();
            foreach (string name in layerNames)
            {
                LayerInfo layer = Layers.FirstOrDefault(l => l.Name.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase));
                if (layer == null)
                {
                    return Exception("LayerNotDefined", "Unknown layer: " + name);
                }
                layers.Add(layer);
            }
            // Styles are checked as a set: each named style must belong to some requested layer,
            // not to the layer at the same position, and a style list of a different length still
            // passes. A full WMS pairs styles with layers by position.
            foreach (string style in styleNames.Select(s => s.Trim()).Where(s => s.Length > 0))
            {
                if (!layers.Any(l => l.Styles.Contains(style, StringComparer.OrdinalIgnoreCase)))
                {
                    return Exception("StyleNotDefined", "Unknown style: " + style);
                }
            }
            if (crs == null || !Crss.Contains(crs, StringComparer.OrdinalIgnoreCase))
            {
                return Exception(version.StartsWith("1.3", StringComparison.Ordinal) ? "InvalidCRS" : "InvalidSRS", "Unsupported CRS: " + crs);
            }
            if (format == null || !Formats.Contains(format, StringComparer.OrdinalIgnoreCase))
            {
                return Exception("InvalidFormat", "Unsupported format: " + format);
            }

            int width;
            int height;
            if (!int.TryParse(request.Param("WIDTH"), NumberStyles.Integer, CultureInfo.InvariantCulture, out width)
                || !int.TryParse(request.Param("HEIGHT"), NumberStyles.Integer, CultureInfo.InvariantCulture, out height)
                || width < 1 || height < 1 || width > 4096 || height > 4096)
            {
                return Exception("MissingOrInvalidParameter", "WIDTH and HEIGHT must be whole numbers from 1 to 4096.");
            }

            double[] box = ParseBox(request.Param("BBOX"));
            if (box == null)
            {
                return Exception("MissingOrInvalidParameter", "BBOX must be four numbers, min before max.");
            }
            int code;
            string[] crsParts = crs.Split(':');
            if (version.StartsWith("1.3", StringComparison.Ordinal) && crsParts[0].Equals("EPSG", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(crsParts[crsParts.Length - 1], out code) && code >= 4000 && code <= 5000)
            {
                box = new[] { box[1], box[0], box[3], box[2] };
            }

            string[] boxLines = Pictures.BoxLines(box);
            // Only the first layer's fill colour is used, and parameters such as TRANSPARENT,
            // BGCOLOR and EXCEPTIONS are never read. A full WMS draws each layer and honours those
            // parameters.
            using (Bitmap bitmap = Pictures.Box(width, height, layers[0].Fill, string.Join(",", layers.Select(l => l.Name)), crs, boxLines[0], boxLines[1]))
            {
                return Pictures.Encode(bitmap, format);
            }
        }

        public static double[] ParseBox(string text)
        {
            string[] parts = (text ?? string.Empty).Split(',');
            if (parts.Length < 4)
            {
                return null;
            }
            double[] box = new double[4];
            for (int i = 0; i < 4; i++)
            {
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out box[i]))
                {
                    return null;
                }
            }
            return box[0] < box[2] && box[1] < box[3] ? box : null;
        }

        /// <summary>The report carries no namespace: the WMS layers look for ServiceExceptionReport/ServiceException without one.</summary>
        private static MapResponse Exception(string code, string message)
        {
            XElement report = new XElement("ServiceExceptionReport", new XAttribute("version", "1.1.1"),
                new XElement("ServiceException", new XAttribute("code", code), message));
            return MapResponse.Xml(200, "application/vnd.ogc.se_xml", new XDocument(new XDeclaration("1.0", "utf-8", null), report));
        }

        private static XElement Resource(XNamespace ns, string href)
        {
            return new XElement(ns + "OnlineResource", new XAttribute(Xlink + "type", "simple"), new XAttribute(Xlink + "href", href));
        }

        /// <summary>The whole world; the box in longitude/latitude order comes first, as the layers read the first one.</summary>
        private static IEnumerable<XElement> Boxes(XNamespace ns, bool v130)
        {
            string crsName = v130 ? "CRS" : "SRS";
            if (v130)
            {
                yield return new XElement(ns + "EX_GeographicBoundingBox",
                    new XElement(ns + "westBoundLongitude", -180), new XElement(ns + "eastBoundLongitude", 180),
                    new XElement(ns + "southBoundLatitude", -90), new XElement(ns + "northBoundLatitude", 90));
                yield return Box(ns, crsName, "CRS:84", -180, -90, 180, 90);
                yield return Box(ns, crsName, "EPSG:4326", -90, -180, 90, 180);
            }
            else
            {
                yield return new XElement(ns + "LatLonBoundingBox", new XAttribute("minx", -180), new XAttribute("miny", -90), new XAttribute("maxx", 180), new XAttribute("maxy", 90));
                yield return Box(ns, crsName, "EPSG:4326", -180, -90, 180, 90);
            }
            yield return Box(ns, crsName, "EPSG:3857", -Pictures.MercatorHalf, -Pictures.MercatorHalf, Pictures.MercatorHalf, Pictures.MercatorHalf);
        }

        private static XElement Box(XNamespace ns, string crsName, string crs, double minX, double minY, double maxX, double maxY)
        {
            return new XElement(ns + "BoundingBox", new XAttribute(crsName, crs),
                new XAttribute("minx", Pictures.Number(minX)), new XAttribute("miny", Pictures.Number(minY)),
                new XAttribute("maxx", Pictures.Number(maxX)), new XAttribute("maxy", Pictures.Number(maxY)));
        }
    }
}
