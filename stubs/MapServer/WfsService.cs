// Stand-in map server (stubs/MapServer): a Web Feature Service, versions 1.0.0 (GML 2) and 1.1.0
// (GML 3.1.1), over a small feature set it holds: places (points) and regions (polygons, one with a
// hole), with attributes. GetFeature honours a BBOX given as KVP or inside an OGC filter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace DalreNia.Stubs
{
    /// <summary>
    /// Answers WFS requests against two fixed in-memory feature types, built once into Types when
    /// the class loads. Handle takes the operation, version, type names, filter, limit and box from
    /// KVP parameters. When no REQUEST parameter is present and the body starts with "&lt;", it
    /// takes them from the root element of that XML body instead. It then dispatches to the
    /// capabilities, schema or feature-collection builders. A version starting with "1.0" selects
    /// the 1.0.0 shapes in every builder, and any other version, or none, selects the 1.1.0 ones.
    /// GetFeature selects features by comparing each feature's bounding box with the requested box.
    /// </summary>
    internal static class WfsService
    {
        public const string Prefix = "standin";
        public static readonly XNamespace Data = "urn:standin:mapserver";
        private static readonly XNamespace Wfs = "http://www.opengis.net/wfs";
        private static readonly XNamespace Gml = "http://www.opengis.net/gml";
        private static readonly XNamespace Ogc = "http://www.opengis.net/ogc";
        private static readonly XNamespace Ows = "http://www.opengis.net/ows";
        private static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";
        private static readonly XNamespace Xlink = "http://www.w3.org/1999/xlink";

        private sealed class FeatureType
        {
            public string Name;
            public string Title;
            public string GeometryType;
            public string[] Columns;
            public string[] ColumnTypes;
            public List<Feature> Features = new List<Feature>();
        }

        private sealed class Feature
        {
            public int Id;
            /// <summary>Rings of x,y pairs (longitude, latitude); a point is one ring of one pair, a polygon's first ring is its shell.</summary>
            public double[][] Rings;
            public string[] Values;
        }

        private static readonly FeatureType[] Types = BuildTypes();

        private static FeatureType[] BuildTypes()
        {
            FeatureType places = new FeatureType { Name = "places", Title = "Places", GeometryType = "Point", Columns = new[] { "name", "population", "kind" }, ColumnTypes = new[] { "string", "int", "string" } };
            AddPoint(places, 10, 10, "Alpha", "1200", "village");
            AddPoint(places, -75, 40, "Bravo", "850000", "city");
            AddPoint(places, 120, -30, "Charlie", "45000", "town");
            AddPoint(places, 0.5, 51.5, "Delta", "2100000", "city");

            FeatureType regions = new FeatureType { Name = "regions", Title = "Regions", GeometryType = "Polygon", Columns = new[] { "name", "code", "area" }, ColumnTypes = new[] { "string", "string", "double" } };
            regions.Features.Add(new Feature { Id = 1, Rings = new[] { new double[] { 0, 40, 20, 40, 20, 60, 0, 60, 0, 40 } }, Values = new[] { "North", "N1", "400" } });
            regions.Features.Add(new Feature { Id = 2, Rings = new[] { new double[] { -70, -40, -50, -40, -50, -20, -70, -20, -70, -40 } }, Values = new[] { "South", "S1", "400" } });
            regions.Features.Add(new Feature { Id = 3, Rings = new[] { new double[] { 100, 0, 130, 0, 130, 30, 100, 30, 100, 0 }, new double[] { 110, 10, 120, 10, 120, 20, 110, 20, 110, 10 } }, Values = new[] { "Ring", "R1", "800" } });
            return new[] { places, regions };
        }

        private static void AddPoint(FeatureType type, double x, double y, params string[] values)
        {
            type.Features.Add(new Feature { Id = type.Features.Count + 1, Rings = new[] { new[] { x, y } }, Values = values });
        }

        /// <summary>Answers KVP requests (GET, or POST form) and XML POST bodies (GetCapabilities, DescribeFeatureType, GetFeature).</summary>
        public static MapResponse Handle(MapRequest request)
        {
            string operation = request.Param("REQUEST");
            string version = request.Param("VERSION");
            string typeNames = request.Param("TYPENAME") ?? request.Param("TYPENAMES");
            string filter = request.Param("FILTER");
            string maxText = request.Param("MAXFEATURES") ?? request.Param("COUNT");
            double[] box = null;
            if (request.Param("BBOX") != null)
            {
                box = WmsService.ParseBox(request.Param("BBOX"));
                string[] parts = request.Param("BBOX").Split(',');
                // A lat/lon CRS named as the fifth item puts latitude first.
                if (box != null && parts.Length > 4 && parts[4].StartsWith("urn:", StringComparison.OrdinalIgnoreCase) && parts[4].EndsWith(":4326", StringComparison.Ordinal))
                {
                    box = new[] { box[1], box[0], box[3], box[2] };
                }
            }

            if (operation == null && request.Body.TrimStart().StartsWith("<", StringComparison.Ordinal))
            {
                XElement body = XElement.Parse(request.Body);
                operation = body.Name.LocalName;
                version = (string)body.Attribute("version");
                typeNames = string.Join(",", body.Descendants().Where(e => e.Name.LocalName == "Query" || e.Name.LocalName == "TypeName")
                    .Select(e => (string)e.Attribute("typeName") ?? e.Value));
                filter = request.Body;
                maxText = (string)body.Attribute("maxFeatures") ?? (string)body.Attribute("count");
            }

            bool v100 = version != null && version.StartsWith("1.0", StringComparison.Ordinal);
            // Only a BBOX is read from a filter. Comparison and logical operators inside it are
            // ignored, unlike a full WFS, which applies them, so such requests get unfiltered
            // features. When a KVP BBOX was given, the filter is not read at all.
            if (filter != null && box == null)
            {
                box = FilterBox(filter);
            }

            if ("GetCapabilities".Equals(operation, StringComparison.OrdinalIgnoreCase))
            {
                return Capabilities(request.BaseUrl + "?", v100);
            }

            List<FeatureType> types = new List<FeatureType>();
            foreach (string name in (typeNames ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string local = name.Trim().Substring(name.Trim().IndexOf(':') + 1);
                FeatureType type = Types.FirstOrDefault(t => t.Name.Equals(local, StringComparison.OrdinalIgnoreCase));
                if (type == null)
                {
                    return Exception(v100, "InvalidParameterValue", "typeName", "Unknown feature type: " + name);
                }
                types.Add(type);
            }

            if ("DescribeFeatureType".Equals(operation, StringComparison.OrdinalIgnoreCase))
            {
                return DescribeFeatureType(types.Count > 0 ? types : Types.ToList(), v100);
            }
            if ("GetFeature".Equals(operation, StringComparison.OrdinalIgnoreCase))
            {
                if (types.Count == 0)
                {
                    return Exception(v100, "MissingParameterValue", "typeName", "GetFeature needs TYPENAME.");
                }
                int max;
                if (!int.TryParse(maxText, NumberStyles.Integer, CultureInfo.InvariantCulture, out max) || max < 0)
                {
                    max = int.MaxValue;
                }
                // Parameters such as PROPERTYNAME, SRSNAME, RESULTTYPE and FEATUREID are never
                // read, so every answer carries all columns of the matching features in EPSG:4326.
                // A full WFS honours those parameters.
                return GetFeature(types, box, max, v100);
            }
            return Exception(v100, "OperationNotSupported", "request", "The stand-in WFS answers GetCapabilities, DescribeFeatureType and GetFeature, not '" + operation + "'.");
        }

        private static MapResponse Capabilities(string online, bool v100)
        {
            string[] operations = { "GetCapabilities", "DescribeFeatureType", "GetFeature" };
            XElement document;
            if (v100)
            {
                document = new XElement(Wfs + "WFS_Capabilities", new XAttribute("version", "1.0.0"),
                    new XAttribute(XNamespace.Xmlns + "ogc", Ogc.NamespaceName),
                    new XAttribute(XNamespace.Xmlns + Prefix, Data.NamespaceName),
                    new XElement(Wfs + "Service", new XElement(Wfs + "Name", "WFS"), new XElement(Wfs + "Title", "Stand-in WFS"), new XElement(Wfs + "OnlineResource", online)),
                    new XElement(Wfs + "Capability", new XElement(Wfs + "Request",
                        new XElement(Wfs + "GetCapabilities", Dcp(online)),
                        new XElement(Wfs + "DescribeFeatureType", new XElement(Wfs + "SchemaDescriptionLanguage", new XElement(Wfs + "XMLSCHEMA")), Dcp(online)),
                        new XElement(Wfs + "GetFeature", new XElement(Wfs + "ResultFormat", new XElement(Wfs + "GML2")), Dcp(online)))),
                    new XElement(Wfs + "FeatureTypeList",
                        new XElement(Wfs + "Operations", new XElement(Wfs + "Query")),
                        Types.Select(type => new XElement(Wfs + "FeatureType",
                            new XElement(Wfs + "Name", Prefix + ":" + type.Name),
                            new XElement(Wfs + "Title", type.Title),
                            new XElement(Wfs + "SRS", "EPSG:4326"),
                            LatLonBox(type, box => new XElement(Wfs + "LatLongBoundingBox",
                                new XAttribute("minx", Pictures.Number(box[0])), new XAttribute("miny", Pictures.Number(box[1])),
                                new XAttribute("maxx", Pictures.Number(box[2])), new XAttribute("maxy", Pictures.Number(box[3]))))))),
                    new XElement(Ogc + "Filter_Capabilities", new XElement(Ogc + "Spatial_Capabilities",
                        new XElement(Ogc + "Spatial_Operators", new XElement(Ogc + "BBOX")))));
            }
            else
            {
                document = new XElement(Wfs + "WFS_Capabilities", new XAttribute("version", "1.1.0"),
                    new XAttribute(XNamespace.Xmlns + "wfs", Wfs.NamespaceName),
                    new XAttribute(XNamespace.Xmlns + "ows", Ows.NamespaceName),
                    new XAttribute(XNamespace.Xmlns + "ogc", Ogc.NamespaceName),
                    new XAttribute(XNamespace.Xmlns + "xlink", Xlink.NamespaceName),
                    new XAttribute(XNamespace.Xmlns + Prefix, Data.NamespaceName),
                    new XElement(Ows + "ServiceIdentification", new XElement(Ows + "Title", "Stand-in WFS"),
                        new XElement(Ows + "ServiceType", "WFS"), new XElement(Ows + "ServiceTypeVersion", "1.1.0")),
                    new XElement(Ows + "OperationsMetadata", operations.Select(operation => new XElement(Ows + "Operation", new XAttribute("name", operation),
                        new XElement(Ows + "DCP", new XElement(Ows + "HTTP",
                            new XElement(Ows + "Get", new XAttribute(Xlink + "href", online)), new XElement(Ows + "Post", new XAttribute(Xlink + "href", online))))))),
                    new XElement(Wfs + "FeatureTypeList",
                        Types.Select(type => new XElement(Wfs + "FeatureType",
                            new XElement(Wfs + "Name", Prefix + ":" + type.Name),
                            new XElement(Wfs + "Title", type.Title),
                            new XElement(Wfs + "DefaultSRS", "EPSG:4326"),
                            new XElement(Wfs + "OutputFormats", new XElement(Wfs + "Format", "text/xml; subtype=gml/3.1.1")),
                            LatLonBox(type, box => new XElement(Ows + "WGS84BoundingBox",
                                new XElement(Ows + "LowerCorner", Pictures.Number(box[0]) + " " + Pictures.Number(box[1])),
                                new XElement(Ows + "UpperCorner", Pictures.Number(box[2]) + " " + Pictures.Number(box[3]))))))),
                    new XElement(Ogc + "Filter_Capabilities", new XElement(Ogc + "Spatial_Capabilities",
                        new XElement(Ogc + "GeometryOperands", new XElement(Ogc + "GeometryOperand", "gml:Envelope")),
                        new XElement(Ogc + "SpatialOperators", new XElement(Ogc + "SpatialOperator", new XAttribute("name", "BBOX"))))));
            }
            return MapResponse.Xml(200, "text/xml; charset=utf-8", new XDocument(new XDeclaration("1.0", "utf-8", null), document));
        }

        private static MapResponse DescribeFeatureType(IEnumerable<FeatureType> types, bool v100)
        {
            XElement schema = new XElement(Xsd + "schema",
                new XAttribute(XNamespace.Xmlns + "xsd", Xsd.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "gml", Gml.NamespaceName),
                new XAttribute(XNamespace.Xmlns + Prefix, Data.NamespaceName),
                new XAttribute("targetNamespace", Data.NamespaceName),
                new XAttribute("elementFormDefault", "qualified"),
                new XElement(Xsd + "import", new XAttribute("namespace", Gml.NamespaceName),
                    new XAttribute("schemaLocation", v100 ? "http://schemas.opengis.net/gml/2.1.2/feature.xsd" : "http://schemas.opengis.net/gml/3.1.1/base/gml.xsd")));
            foreach (FeatureType type in types)
            {
                schema.Add(new XElement(Xsd + "complexType", new XAttribute("name", type.Name + "Type"),
                    new XElement(Xsd + "complexContent", new XElement(Xsd + "extension", new XAttribute("base", "gml:AbstractFeatureType"),
                        new XElement(Xsd + "sequence",
                            new XElement(Xsd + "element", new XAttribute("name", "geom"), new XAttribute("type", "gml:" + type.GeometryType + "PropertyType"), new XAttribute("minOccurs", 0)),
                            type.Columns.Select((column, i) => new XElement(Xsd + "element", new XAttribute("name", column), new XAttribute("type", "xsd:" + type.ColumnTypes[i]), new XAttribute("minOccurs", 0))))))));
                schema.Add(new XElement(Xsd + "element", new XAttribute("name", type.Name), new XAttribute("type", Prefix + ":" + type.Name + "Type"), new XAttribute("substitutionGroup", "gml:_Feature")));
            }
            return MapResponse.Xml(200, "text/xml; subtype=gml/" + (v100 ? "2.1.2" : "3.1.1"), new XDocument(new XDeclaration("1.0", "utf-8", null), schema));
        }

        /// <summary>The features whose box meets the BBOX (all without one), at most max, as a GML feature collection.</summary>
        private static MapResponse GetFeature(IEnumerable<FeatureType> types, double[] box, int max, bool v100)
        {
            List<XElement> members = new List<XElement>();
            double[] bounds = null;
            foreach (FeatureType type in types)
            {
                foreach (Feature feature in type.Features)
                {
                    double[] featureBox = Bounds(feature.Rings);
                    // The test compares boxes only, so a feature whose envelope meets the query
                    // box is returned even when its geometry does not. For example, a box of
                    // 112,12,118,18 lies inside the hole of region 3 but meets its envelope
                    // 100,0,130,30, so region 3 is returned. An OGC BBOX operator tests the
                    // geometry itself.
                    if (members.Count >= max || (box != null && (featureBox[0] > box[2] || featureBox[2] < box[0] || featureBox[1] > box[3] || featureBox[3] < box[1])))
                    {
                        continue;
                    }
                    bounds = bounds == null ? featureBox : new[] { Math.Min(bounds[0], featureBox[0]), Math.Min(bounds[1], featureBox[1]), Math.Max(bounds[2], featureBox[2]), Math.Max(bounds[3], featureBox[3]) };
                    string id = type.Name + "." + feature.Id;
                    members.Add(new XElement(Gml + "featureMember",
                        new XElement(Data + type.Name, new XAttribute(v100 ? (XName)"fid" : Gml + "id", id),
                            new XElement(Data + "geom", Geometry(feature.Rings, type.GeometryType == "Point", v100)),
                            type.Columns.Select((column, i) => new XElement(Data + column, feature.Values[i])))));
                }
            }

            XElement collection = new XElement(Wfs + "FeatureCollection",
                new XAttribute(XNamespace.Xmlns + "wfs", Wfs.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "gml", Gml.NamespaceName),
                new XAttribute(XNamespace.Xmlns + Prefix, Data.NamespaceName),
                v100 ? null : new XAttribute("numberOfFeatures", members.Count),
                new XElement(Gml + "boundedBy", bounds == null ? new XElement(Gml + "null", "missing") : Envelope(bounds, v100)),
                members);
            return MapResponse.Xml(200, "text/xml; subtype=gml/" + (v100 ? "2.1.2" : "3.1.1"), new XDocument(new XDeclaration("1.0", "utf-8", null), collection));
        }

        private static XElement Geometry(double[][] rings, bool point, bool v100)
        {
            XAttribute srs = new XAttribute("srsName", "EPSG:4326");
            if (point)
            {
                return new XElement(Gml + "Point", srs, Coordinates(rings[0], v100));
            }
            return new XElement(Gml + "Polygon", srs, rings.Select((ring, i) =>
                new XElement(Gml + (v100 ? (i == 0 ? "outerBoundaryIs" : "innerBoundaryIs") : (i == 0 ? "exterior" : "interior")),
                    new XElement(Gml + "LinearRing", Coordinates(ring, v100)))));
        }

        /// <summary>GML 2: "x,y x,y"; GML 3: a pos for one point, a posList for more.</summary>
        private static XElement Coordinates(double[] pairs, bool v100)
        {
            List<string> points = new List<string>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                points.Add(Pictures.Number(pairs[i]) + (v100 ? "," : " ") + Pictures.Number(pairs[i + 1]));
            }
            if (v100)
            {
                return new XElement(Gml + "coordinates", string.Join(" ", points));
            }
            return pairs.Length == 2 ? new XElement(Gml + "pos", points[0]) : new XElement(Gml + "posList", string.Join(" ", points));
        }

        private static XElement Envelope(double[] box, bool v100)
        {
            if (v100)
            {
                return new XElement(Gml + "Box", new XAttribute("srsName", "EPSG:4326"), Coordinates(box, true));
            }
            return new XElement(Gml + "Envelope", new XAttribute("srsName", "EPSG:4326"),
                new XElement(Gml + "lowerCorner", Pictures.Number(box[0]) + " " + Pictures.Number(box[1])),
                new XElement(Gml + "upperCorner", Pictures.Number(box[2]) + " " + Pictures.Number(box[3])));
        }

        private static double[] Bounds(double[][] rings)
        {
            double[] ring = rings[0];
            double[] box = { ring[0], ring[1], ring[0], ring[1] };
            for (int i = 0; i < ring.Length; i += 2)
            {
                box[0] = Math.Min(box[0], ring[i]);
                box[1] = Math.Min(box[1], ring[i + 1]);
                box[2] = Math.Max(box[2], ring[i]);
                box[3] = Math.Max(box[3], ring[i + 1]);
            }
            return box;
        }

        private static XElement LatLonBox(FeatureType type, Func<double[], XElement> make)
        {
            double[] box = type.Features.Select(f => Bounds(f.Rings)).Aggregate((a, b) => new[] { Math.Min(a[0], b[0]), Math.Min(a[1], b[1]), Math.Max(a[2], b[2]), Math.Max(a[3], b[3]) });
            return make(box);
        }

        /// <summary>The BBOX of an OGC filter: gml:Box/gml:coordinates ("x,y x,y") or gml:Envelope lower/upperCorner ("x y").</summary>
        private static double[] FilterBox(string filter)
        {
            XElement element;
            try
            {
                element = XElement.Parse(filter);
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
            XElement bbox = element.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == "BBOX");
            if (bbox == null)
            {
                return null;
            }
            XElement coordinates = bbox.Descendants().FirstOrDefault(e => e.Name.LocalName == "coordinates");
            string text = coordinates != null ? coordinates.Value
                : string.Join(" ", bbox.Descendants().Where(e => e.Name.LocalName == "lowerCorner" || e.Name.LocalName == "upperCorner").Select(e => e.Value));
            string[] numbers = Regex.Split(text.Trim(), "[\\s,]+");
            return numbers.Length == 4 ? WmsService.ParseBox(string.Join(",", numbers)) : null;
        }

        private static XElement Dcp(string online)
        {
            return new XElement(Wfs + "DCPType", new XElement(Wfs + "HTTP", new XElement(Wfs + "Get", new XAttribute("onlineResource", online)), new XElement(Wfs + "Post", new XAttribute("onlineResource", online))));
        }

        private static MapResponse Exception(bool v100, string code, string locator, string message)
        {
            XElement report = v100
                ? new XElement(Ogc + "ServiceExceptionReport", new XAttribute("version", "1.2.0"),
                    new XElement(Ogc + "ServiceException", new XAttribute("code", code), new XAttribute("locator", locator), message))
                : new XElement(Ows + "ExceptionReport", new XAttribute("version", "1.0.0"),
                    new XElement(Ows + "Exception", new XAttribute("exceptionCode", code), new XAttribute("locator", locator),
                        new XElement(Ows + "ExceptionText", message)));
            return MapResponse.Xml(400, "text/xml; charset=utf-8", new XDocument(new XDeclaration("1.0", "utf-8", null), report));
        }
    }
}
