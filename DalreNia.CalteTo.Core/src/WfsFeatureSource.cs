/*
 * Reads the features of one WFS feature type over HTTP and turns each GML feature member into a
 * Feature holding well-known text, an id and string column values. OpenCore must run first: it
 * fetches DescribeFeatureType and takes the schema's non-gml elements as columns. Both feature
 * queries go through GetFeatures, which builds a GetFeature URL and sends it through Request and
 * SendWebRequest, where the two events may swap the request or the response. The raw answer is
 * kept in lastXmlResponse, and each geometry is converted by GmlToWellKnownText and ReadPositions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A read-only feature source over one feature type of a Web Feature Service (WFS 1.0.0, GML 2;
    /// GML 3 geometries are read too). Open asks the service for the type's columns
    /// (DescribeFeatureType); features come from GetFeature, with a BBOX for a bounding box query.
    /// </summary>
    [Serializable]
    public class WfsFeatureSource : FeatureSource
    {
        /// <summary>
        /// Geometry and GML-only properties are told apart by an exact string match on this
        /// namespace URI.
        /// </summary>
        private const string gmlNamespace = "http://www.opengis.net/gml";

        private string serviceLocationUrl;
        private string typeName;
        private int timeoutInSeconds;
        private WebProxy webProxy;
        /// <summary>
        /// Overwritten by every Request, so after a query it holds the last answer, even when that
        /// answer is an exception report.
        /// </summary>
        private string lastXmlResponse;
        /// <summary>
        /// Rebuilt by OpenCore; until that has run it is empty, so GetColumnsCore returns no
        /// columns.
        /// </summary>
        private Collection<FeatureSourceColumn> columns;

        /// <summary>
        /// Occurs before a request is sent to the service; handlers may replace the request.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<SendingWebRequestEventArgs> SendingWebRequest;

        /// <summary>
        /// Occurs when the service has answered; handlers may replace the response.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<SentWebRequestEventArgs> SentWebRequest;

        /// <summary>
        /// Both settings stay null, and OpenCore rejects null or empty values, so they must be set
        /// before opening.
        /// </summary>
        public WfsFeatureSource()
            : this(null, null)
        { }

        /// <param name="serviceLocationUrl">The service's address, e.g. http://host/wfs.</param>
        /// <param name="typeName">The feature type, e.g. topp:states.</param>
        public WfsFeatureSource(string serviceLocationUrl, string typeName)
        {
            this.serviceLocationUrl = serviceLocationUrl;
            this.typeName = typeName;
            // Request multiplies this by 1000, so the default 20 becomes a 20000 ms request
            // timeout.
            timeoutInSeconds = 20;
            columns = new Collection<FeatureSourceColumn>();
        }

        /// <summary>
        /// Gets or sets the service's address.
        /// </summary>
        public string ServiceLocationUrl
        {
            get { return serviceLocationUrl; }
            set { serviceLocationUrl = value; }
        }

        /// <summary>
        /// Gets or sets the feature type read.
        /// </summary>
        public string TypeName
        {
            get { return typeName; }
            set { typeName = value; }
        }

        /// <summary>
        /// Gets or sets how long a request may take. Defaults to 20 seconds.
        /// </summary>
        public int TimeoutInSeconds
        {
            get { return timeoutInSeconds; }
            set { timeoutInSeconds = value; }
        }

        /// <summary>
        /// Gets or sets the proxy requests go through; none when null.
        /// </summary>
        public WebProxy WebProxy
        {
            get { return webProxy; }
            set { webProxy = value; }
        }

        /// <summary>
        /// Gets the text of the service's last answer.
        /// </summary>
        public string LastXmlResponse
        {
            get { return lastXmlResponse; }
        }

        /// <summary>
        /// Gets the capabilities document of the service.
        /// </summary>
        public static string GetCapabilities(Uri serverUri)
        {
            return GetCapabilities(serverUri, null);
        }

        /// <summary>
        /// Gets the capabilities document of the service, through the proxy.
        /// </summary>
        public static string GetCapabilities(Uri serverUri, WebProxy webProxy)
        {
            Validators.CheckParameterIsNotNull(serverUri, "serverUri");

            // Goes straight to WebRequest, so neither event is raised, no timeout is set here and
            // lastXmlResponse is not touched.
            WebRequest request = WebRequest.Create(GetRequestUrl(serverUri.AbsoluteUri, "GetCapabilities", null));
            request.Proxy = webProxy;
            using (WebResponse response = request.GetResponse())
            {
                return ReadText(response);
            }
        }

        /// <summary>
        /// Gets the names of the feature types the service offers.
        /// </summary>
        public static Collection<string> GetLayers(Uri serverUri, WebProxy webProxy)
        {
            // FeatureType and Name are matched by local name only, so any namespace prefix works;
            // each name is trimmed.
            XmlDocument document = LoadXml(GetCapabilities(serverUri, webProxy));
            Collection<string> names = new Collection<string>();
            foreach (XmlNode node in document.SelectNodes("//*[local-name()='FeatureType']/*[local-name()='Name']"))
            {
                names.Add(node.InnerText.Trim());
            }
            return names;
        }

        /// <summary>
        /// Reads the feature type's columns from the service.
        /// </summary>
        protected override void OpenCore()
        {
            Validators.CheckParameterIsNotNullOrEmpty(serviceLocationUrl, "ServiceLocationUrl");
            Validators.CheckParameterIsNotNullOrEmpty(typeName, "TypeName");

            XmlDocument schema = LoadXml(Request(GetRequestUrl(serviceLocationUrl, "DescribeFeatureType", "&TYPENAME=" + Uri.EscapeDataString(typeName))));
            columns = new Collection<FeatureSourceColumn>();
            // The type's element names its complex type ("places" is of "standin:placesType"),
            // whose elements are the columns.
            string localName = typeName.Substring(typeName.IndexOf(':') + 1);
            // localName drops any prefix: "topp:states" gives "states", and a name with no colon
            // stays whole because IndexOf returns -1. The top-level element of that name is then
            // looked up for its type attribute.
            XmlNode typeElement = schema.SelectSingleNode("/*/*[local-name()='element' and @name='" + localName + "']/@type");
            // With no such element the type name is guessed as the local name plus "Type";
            // otherwise the attribute's prefix is cut, so "topp:statesType" becomes "statesType".
            string complexTypeName = typeElement == null ? localName + "Type" : typeElement.Value.Substring(typeElement.Value.IndexOf(':') + 1);
            XmlNode complexType = schema.SelectSingleNode("/*/*[local-name()='complexType' and @name='" + complexTypeName + "']");
            // With no matching complexType, the source opens with no columns instead of failing.
            if (complexType == null)
            {
                return;
            }
            // A descendant search, so elements nested inside sequence or complexContent wrappers
            // are found too.
            foreach (XmlNode element in complexType.SelectNodes(".//*[local-name()='element']"))
            {
                // An element with no type attribute gets an empty type string and is still kept as
                // a column.
                string columnType = element.Attributes["type"] == null ? string.Empty : element.Attributes["type"].Value;
                // The geometry is a gml property, not a column.
                if (!columnType.StartsWith("gml:", StringComparison.Ordinal))
                {
                    // The type prefix is dropped ("xsd:string" becomes "string"), and the element
                    // must have a name attribute; the length is given as 0.
                    columns.Add(new FeatureSourceColumn(element.Attributes["name"].Value, columnType.Substring(columnType.IndexOf(':') + 1), 0));
                }
            }
        }

        protected override Collection<FeatureSourceColumn> GetColumnsCore()
        {
            // Returns the field itself, so this is the collection OpenCore filled.
            return columns;
        }

        protected override Collection<Feature> GetAllFeaturesCore(IEnumerable<string> returningColumnNames)
        {
            // A null bbox appends nothing to the URL, so the request carries no spatial filter.
            return GetFeatures(null, returningColumnNames);
        }

        /// <summary>
        /// Asks the service for the features whose boxes meet the bounding box.
        /// </summary>
        protected override Collection<Feature> GetFeaturesInsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            // BBOX order is minx,miny,maxx,maxy. A box with upper left (10, 50) and lower right
            // (20, 40) becomes &BBOX=10,40,20,50.
            string bbox = string.Format(CultureInfo.InvariantCulture, "&BBOX={0},{1},{2},{3}",
                boundingBox.UpperLeftPoint.X, boundingBox.LowerRightPoint.Y, boundingBox.LowerRightPoint.X, boundingBox.UpperLeftPoint.Y);
            return GetFeatures(bbox, returningColumnNames);
        }

        /// <summary>
        /// Sends the request, raising SendingWebRequest and SentWebRequest.
        /// </summary>
        protected WebResponse SendWebRequest(WebRequest webRequest)
        {
            SendingWebRequestEventArgs sendingArgs = new SendingWebRequestEventArgs(webRequest);
            OnSendingWebRequest(sendingArgs);
            // The request sent is whatever SendingWebRequest handlers left in the args, which may
            // differ from the one passed in.
            WebResponse response = SendWebRequestCore(sendingArgs.WebRequest);
            SentWebRequestEventArgs sentArgs = new SentWebRequestEventArgs(response);
            OnSentWebRequest(sentArgs);
            // The caller gets the response as SentWebRequest handlers left it, not necessarily the
            // one the service returned.
            return sentArgs.Response;
        }

        /// <summary>
        /// The actual send happens here, so a subclass can override it; the default blocks on
        /// GetResponse.
        /// </summary>
        protected virtual WebResponse SendWebRequestCore(WebRequest webRequest)
        {
            return webRequest.GetResponse();
        }

        protected virtual void OnSendingWebRequest(SendingWebRequestEventArgs e)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list.
            EventHandler<SendingWebRequestEventArgs> handler = SendingWebRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnSentWebRequest(SentWebRequestEventArgs e)
        {
            EventHandler<SentWebRequestEventArgs> handler = SentWebRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private Collection<Feature> GetFeatures(string bbox, IEnumerable<string> returningColumnNames)
        {
            // The answer is parsed and checked first: an exception report root throws
            // InvalidOperationException before any feature is read.
            XmlDocument document = LoadXml(Request(GetRequestUrl(serviceLocationUrl, "GetFeature", "&TYPENAME=" + Uri.EscapeDataString(typeName) + bbox)));
            CheckServiceException(document);

            Collection<Feature> features = new Collection<Feature>();
            // featureMember holds one feature and GML 3 featureMembers holds many; every child
            // element of either is taken as a feature.
            foreach (XmlNode member in document.SelectNodes("//*[local-name()='featureMember' or local-name()='featureMembers']/*"))
            {
                // Uses the fid or id attribute, or else a new GUID, so a feature without an id
                // gets a different id on each query.
                string id = GetFeatureId(member);
                string wellKnownText = null;
                Dictionary<string, string> values = new Dictionary<string, string>();
                foreach (XmlNode property in member.ChildNodes)
                {
                    if (property.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    // A property whose first child element is in the gml namespace holds the
                    // geometry, and only the first such geometry in a feature is kept.
                    XmlElement geometry = FirstElement(property);
                    if (geometry != null && geometry.NamespaceURI == gmlNamespace)
                    {
                        wellKnownText = wellKnownText ?? GmlToWellKnownText(geometry);
                    }
                    else if (property.NamespaceURI != gmlNamespace)
                    {
                        // Values are keyed by local name, so prefixes are ignored, and a repeated
                        // property keeps its last text. Properties that are themselves in the gml
                        // namespace are left out.
                        values[property.LocalName] = property.InnerText;
                    }
                }
                // A member with no geometry is dropped and not returned.
                if (wellKnownText == null)
                {
                    continue;
                }

                Dictionary<string, string> columnValues = new Dictionary<string, string>();
                // Only requested columns are returned, and one the feature lacks gets an empty
                // string, so every feature has the same keys.
                foreach (string columnName in returningColumnNames)
                {
                    string value;
                    columnValues[columnName] = values.TryGetValue(columnName, out value) ? value : string.Empty;
                }
                features.Add(new Feature(wellKnownText, id, columnValues));
            }
            return features;
        }

        private string Request(string url)
        {
            WebRequest request = WebRequest.Create(url);
            // Converts seconds to the milliseconds that WebRequest.Timeout takes.
            request.Timeout = timeoutInSeconds * 1000;
            request.Proxy = webProxy;
            // The response is disposed after its text is read; the text is kept in lastXmlResponse
            // and returned.
            using (WebResponse response = SendWebRequest(request))
            {
                lastXmlResponse = ReadText(response);
            }
            return lastXmlResponse;
        }

        private static string GetRequestUrl(string serviceLocationUrl, string operation, string parameters)
        {
            StringBuilder url = new StringBuilder(serviceLocationUrl);
            if (!serviceLocationUrl.Contains("?"))
            {
                url.Append("?");
            }
            else if (!serviceLocationUrl.EndsWith("?", StringComparison.Ordinal) && !serviceLocationUrl.EndsWith("&", StringComparison.Ordinal))
            {
                url.Append("&");
            }
            // StringBuilder.Append ignores a null string, so GetCapabilities can pass null for
            // parameters.
            url.Append("SERVICE=WFS&VERSION=1.0.0&REQUEST=").Append(operation).Append(parameters);
            return url.ToString();
        }

        private static string ReadText(WebResponse response)
        {
            // Disposing the reader also closes the response stream; the encoding comes from
            // StreamReader's default detection.
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        private static XmlDocument LoadXml(string text)
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, DTDs and external entities named in an answer are not fetched.
            document.XmlResolver = null;
            document.LoadXml(text);
            return document;
        }

        /// <summary>
        /// A service exception (ServiceExceptionReport or ows:ExceptionReport) becomes an
        /// InvalidOperationException with the service's message.
        /// </summary>
        private static void CheckServiceException(XmlDocument document)
        {
            // Only the root's local name is compared, so the WFS 1.0 ServiceExceptionReport and
            // ows:ExceptionReport match with any prefix. The message is all the report's text,
            // trimmed.
            string root = document.DocumentElement.LocalName;
            if (root == "ServiceExceptionReport" || root == "ExceptionReport")
            {
                throw new InvalidOperationException(document.DocumentElement.InnerText.Trim());
            }
        }

        private static string GetFeatureId(XmlNode member)
        {
            foreach (XmlAttribute attribute in member.Attributes)
            {
                // The first attribute whose local name is fid or id wins, whatever its prefix, so
                // a GML 3 gml:id counts too.
                if (attribute.LocalName == "fid" || attribute.LocalName == "id")
                {
                    return attribute.Value;
                }
            }
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Skips text, whitespace and comment nodes, and returns null for a property that holds
        /// only text.
        /// </summary>
        private static XmlElement FirstElement(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    return (XmlElement)child;
                }
            }
            return null;
        }

        /// <summary>
        /// Point, LineString, Polygon and their Multi forms (MultiCurve and MultiSurface too) as
        /// well-known text, from GML 2 coordinates or GML 3 pos/posList.
        /// </summary>
        private static string GmlToWellKnownText(XmlElement geometry)
        {
            switch (geometry.LocalName)
            {
                case "Point":
                    // Uses the first position found under the Point, giving for example POINT(1
                    // 2).
                    return "POINT(" + ReadPositions(geometry)[0] + ")";
                case "LineString":
                    return "LINESTRING" + LineText(geometry);
                case "Polygon":
                    return "POLYGON" + PolygonText(geometry);
                case "MultiPoint":
                    // Members are found by a descendant search on local name, so pointMember or
                    // pointMembers wrappers make no difference.
                    return "MULTIPOINT(" + JoinMembers(geometry, "Point", member => ReadPositions(member)[0]) + ")";
                // MultiCurve and MultiSurface are read only through LineString and Polygon members
                // respectively.
                case "MultiLineString":
                case "MultiCurve":
                    return "MULTILINESTRING(" + JoinMembers(geometry, "LineString", LineText) + ")";
                case "MultiPolygon":
                case "MultiSurface":
                    return "MULTIPOLYGON(" + JoinMembers(geometry, "Polygon", PolygonText) + ")";
                default:
                    throw new NotSupportedException("GML geometry " + geometry.LocalName);
            }
        }

        private static string LineText(XmlElement line)
        {
            // Positions are joined by commas, so "0 0" and "1 1" give "(0 0,1 1)".
            return "(" + string.Join(",", ReadPositions(line)) + ")";
        }

        private static string PolygonText(XmlElement polygon)
        {
            Collection<string> rings = new Collection<string>();
            // Every LinearRing under the polygon is read in document order, whether it sits in an
            // outer or an inner boundary element.
            foreach (XmlNode ring in polygon.SelectNodes(".//*[local-name()='LinearRing']"))
            {
                rings.Add("(" + string.Join(",", ReadPositions((XmlElement)ring)) + ")");
            }
            return "(" + string.Join(",", rings) + ")";
        }

        private static string JoinMembers(XmlElement geometry, string memberName, Func<XmlElement, string> text)
        {
            Collection<string> parts = new Collection<string>();
            // Members are matched by local name at any depth, in document order.
            foreach (XmlNode member in geometry.SelectNodes(".//*[local-name()='" + memberName + "']"))
            {
                parts.Add(text((XmlElement)member));
            }
            return string.Join(",", parts);
        }

        /// <summary>
        /// The positions under the element as "x y" strings: gml:coordinates ("x,y x,y"),
        /// gml:coord (X, Y), gml:pos or gml:posList ("x y x y").
        /// </summary>
        private static string[] ReadPositions(XmlElement element)
        {
            List<string> positions = new List<string>();
            // Every coordinate element under the given element is read in document order into one
            // flat list.
            foreach (XmlNode node in element.SelectNodes(".//*[local-name()='coordinates' or local-name()='pos' or local-name()='posList' or local-name()='coord']"))
            {
                string text = node.InnerText.Trim();
                if (node.LocalName == "coordinates")
                {
                    // Tuples are split on whitespace and values on commas; a tuple "1,2,3" gives
                    // "1 2", so a third value is dropped.
                    foreach (string tuple in text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] xy = tuple.Split(',');
                        positions.Add(xy[0] + " " + xy[1]);
                    }
                }
                else if (node.LocalName == "coord")
                {
                    // A coord holds separate X and Y child elements.
                    positions.Add(node.SelectSingleNode("*[local-name()='X']").InnerText.Trim() + " " + node.SelectSingleNode("*[local-name()='Y']").InnerText.Trim());
                }
                else
                {
                    string[] numbers = text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    // Numbers are taken in pairs: "1 2 3 4 5" gives "1 2" and "3 4", and an odd
                    // last number is skipped.
                    for (int i = 0; i + 1 < numbers.Length; i += 2)
                    {
                        positions.Add(numbers[i] + " " + numbers[i + 1]);
                    }
                }
            }
            return positions.ToArray();
        }
    }
}
