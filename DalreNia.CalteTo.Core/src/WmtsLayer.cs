/*
 * Draws a map layer from WMTS tile servers. Opening the layer loads the server's capabilities
 * document, either from a file under the temp folder that is younger than CapabilitesCacheTimeout
 * or over HTTP from the first server URI. It parses the tile matrix sets and server layers into
 * fields that the query methods and drawing read, and closing clears those fields. To draw, a zoom
 * index is chosen from the canvas width and extent. The cells of that matrix that meet the extent
 * become KVP or RESTful tile URIs, spread round-robin over the server URIs, fetched in parallel
 * and drawn at their centres. With a TileCache set, cached cells are drawn from the cache, and
 * only the span of missing cells is fetched, drawn and saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a layer requested from an WMTS web server.
    /// </summary>
    [Serializable]
    public class WmtsLayer : Layer
    {
        /// <summary>
        /// Base URIs of the tile servers. Cell i of a request goes to serverUris[i % Count], and
        /// the capabilities request uses the first entry alone; opening with an empty collection
        /// throws.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Collection<Uri> serverUris;

        /// <summary>
        /// Tile matrix sets from the capabilities, keyed by their ows:Identifier. TileMatrixSetName
        /// must be one of these keys before tiles are drawn or URIs are built. The position of a
        /// matrix in a set's TileMatrices is used as the zoom index.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Dictionary<string, TileMatrixSet> tileMatrixSets;

        /// <summary>
        /// Server layers parsed from sm:Layer elements in document order. They feed the name, style
        /// and format queries and the TileMatrixLimits filtering.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Collection<WmtsServerLayer> wmtsServerLayers;
        
		/// <summary>
		/// Written verbatim into both URI forms. It also selects, ignoring case, the server layer
		/// whose TileMatrixLimits filter the cells to draw.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private string activeLayerName;

        [Obfuscation(Exclude = true)]
        private string activeStyleName;

        /// <summary>
        /// Selects the KVP query string or the RESTful path, both for the capabilities request in
        /// GetCapabilities and for every tile URI.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private WmtsSeverEncodingType wmtsSeverEncodingType;

        /// <summary>
        /// Key into tileMatrixSets. It is not checked when set, only when URIs are built or tiles
        /// are drawn.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private string tileMatrixSetName;

        /// <summary>
        /// When null, DrawCore fetches every visible tile on each draw. Otherwise cached tiles are
        /// reused and only missing cells are fetched.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private BitmapTileCache tileCache;

        /// <summary>
        /// Extra name/value pairs that ProcessParameters merges into every tile URI after the
        /// standard parts are built.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Dictionary<string, string> parameters;

        [Obfuscation(Exclude = true)]
        private string outputFormat;
		
        [Obfuscation(Exclude = true)]
        private ICredentials credentials;
		
		/// <summary>
		/// Together with upperScale this forms the inclusive range that IsExtentWithinThreshold
		/// checks; outside it DrawImage draws nothing.
		/// </summary>
		[Obfuscation(Exclude = true)]
        private double lowerScale;

        [Obfuscation(Exclude = true)]
        private double upperScale;

        /// <summary>
        /// Converted to milliseconds for each tile request. The capabilities request in
        /// GetCapabilities does not set a timeout from it.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private int timeoutInSeconds;

        [Obfuscation(Exclude = true)]
        private WebProxy webProxy;

        /// <summary>
        /// The loaded capabilities document. It is not serialized and is reset on close, so the
        /// next open reads it again from the file cache or the server.
        /// </summary>
        [NonSerialized]
        [Obfuscation(Exclude = true)]
        private XmlDocument xmlDoc;
		
		/// <summary>
		/// Holds the first exception raised by any tile request during one DrawImage call.
		/// DrawImage rethrows it after all requests end, and resets it beforehand so the next draw
		/// starts empty.
		/// </summary>
		[Obfuscation(Exclude = true)]
        private Exception innerException;

        /// <summary>
        /// Maximum age of a cached capabilities file, compared with the file's last write time when
        /// the layer opens.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private TimeSpan capabilitesCacheTimeout;

        /// <summary>
        /// Factor used to turn the canvas scale into the tile cache's matrix scale in DrawCore and
        /// SetNotExistingAndExistingCells.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private readonly double wmtsStandardDpi;

        /// <summary>
        /// Initializes a new instance of the WmtsLayer class.
        /// </summary>
        public WmtsLayer()
            : this(new Collection<Uri>(), null)
        { }

        /// <summary>
        /// Initializes a new instance of the WmtsLayer class.
        /// </summary>
        /// <param name="serverUris">The tile server uri with tile matrix as parameter just like "http://MachineName/arcgis/rest/services/SampleWorldCities/MapServer/tile/{z}/{y}/{x}".</param>
        public WmtsLayer(IEnumerable<Uri> serverUris)
            : this(serverUris, null)
        { }

        /// <summary>
        /// Initializes a new instance of the WmtsLayer class.
        /// </summary>
        /// <param name="serverUris">The tile server uri with wmts as parameter just like "http://MachineName/arcgis/rest/services/SampleWorldCities/MapServer/tile/tilematrix/tilematrixset/tilerow/tilecol".</param>
        /// <param name="webProxy">If your service is behind a firewall, you need a webproxy to get through.</param>
        public WmtsLayer(IEnumerable<Uri> serverUris, WebProxy webProxy)
            : this(serverUris, webProxy, WmtsSeverEncodingType.Kvp)
        { }

        /// <summary>
        /// Initializes a new instance of the WmtsLayer class.
        /// </summary>
        /// <param name="serverUris">The tile server uri with wmts as parameter just like "http://MachineName/arcgis/rest/services/SampleWorldCities/MapServer/tile/tilematrix/tilematrixset/tilerow/tilecol".</param>
        /// <param name="webProxy">If your service is behind a firewall, you need a webproxy to get through.</param>
        /// <param name="wmtsSeverEncodingType">The type of encoding of the wmts </param>
        public WmtsLayer(IEnumerable<Uri> serverUris, WebProxy webProxy, WmtsSeverEncodingType wmtsSeverEncodingType)
        {
            // The URIs are copied into a new list, so later changes to the caller's sequence do
            // not reach the layer. A null sequence makes the List constructor throw.
            this.serverUris = new Collection<Uri>(new List<Uri>(serverUris));
            wmtsServerLayers = new Collection<WmtsServerLayer>();
            tileMatrixSets = new Dictionary<string, TileMatrixSet>();
            parameters = new Dictionary<string, string>();
            // Default format: the KVP request sends it lowercased, and the RESTful request uses
            // its part after '/' as the file extension.
            outputFormat = "image/png";
            timeoutInSeconds = 30;
            capabilitesCacheTimeout = TimeSpan.FromMinutes(10);
            lowerScale = 0;
            // With lowerScale at zero, this default lets any non-negative scale pass the threshold
            // check.
            upperScale = double.MaxValue;
            this.wmtsSeverEncodingType = wmtsSeverEncodingType;
            wmtsStandardDpi = 90.7142857142;
        }

        /// <summary>
        /// Occurs before sending the web request.
        /// </summary>
        public event EventHandler<SendingWebRequestEventArgs> SendingWebRequest;

        /// <summary>
        /// Occurs after sending the web request.
        /// </summary>
        public event EventHandler<SentWebRequestEventArgs> SentWebRequest;

        /// <summary>
        /// Gets a collection of server tile uris.
        /// </summary>
        /// <returns>A collection of server uris.</returns>
        public Collection<Uri> ServerUris
        {
            // Returns the live collection, so URIs added before Open become part of the
            // round-robin and the capabilities cache key.
            get { return serverUris; }
        }

        /// <summary>
        /// Gets or sets a TimeSpan of capabilities remaining valid in cache after retrieving.
        /// </summary>
        /// <returns>TimeSpan</returns>
        public TimeSpan CapabilitesCacheTimeout
        {
            get { return capabilitesCacheTimeout; }
            set { capabilitesCacheTimeout = value; }
        }

        /// <summary>
        /// Gets or sets the active layer name for tile requesting.
        /// </summary>
        public string ActiveLayerName
        {
            get { return activeLayerName; }
            set
            {
                activeLayerName = value;
            }
        }

        /// <summary>
        /// Changing this after Open does not reload the capabilities; tile URIs use the new value
        /// from the next draw or GetRequestUris call.
        /// </summary>
        public WmtsSeverEncodingType WmtsSeverEncodingType
        {
            get { return wmtsSeverEncodingType; }
            set { wmtsSeverEncodingType = value; }
        }

        /// <summary>
        /// Gets or sets the active styles to use for the layer.
        /// </summary>
        public string ActiveStyleName
        {
            get { return activeStyleName; }
            set
            {
                activeStyleName = value;
            }
        }

        /// <summary>
        /// Gets or sets the tile cache that provided tile caching function.
        /// </summary>
        public BitmapTileCache TileCache
        {
            get { return tileCache; }
            set { tileCache = value; }
        }

        /// <summary>
        /// Gets the parameters to be used for the layer.
        /// </summary>
        public Dictionary<string, string> Parameters
        {
            // Returns the live dictionary; entries added here are merged into every tile URI built
            // afterwards.
            get { return parameters; }
        }

        /// <summary>
        /// Gets or sets the tile request format. The default is "image/png".
        /// </summary>
        public string OutputFormat
        {
            get { return outputFormat; }
            set { outputFormat = value; }
        }

        /// <summary>
        /// Gets or sets the credentials to submit to the server for authentication.
        /// </summary>
        public ICredentials Credentials
        {
            get { return credentials; }
            set { credentials = value; }
        }

        /// <summary>
        /// Gets or sets the lower scale threshold.  The default is zero.
        /// </summary>
        public double LowerScale
        {
            get { return lowerScale; }
            set { lowerScale = value; }
        }

        /// <summary>
        /// Gets or sets the upper scale threshold. The default is <b>Double.MaxValue</b>.
        /// </summary>
        public double UpperScale
        {
            get { return upperScale; }
            set { upperScale = value; }
        }

        /// <summary>
        /// Gets or sets the web request timeout with default 30 seconds.
        /// </summary>
        public int TimeoutInSeconds
        {
            get { return timeoutInSeconds; }
            set { timeoutInSeconds = value; }
        }

        /// <summary>
        /// Gets or sets the WebProxy property that is used for authentication when accessing a WmtsLayer.
        /// </summary>
        public WebProxy WebProxy
        {
            get { return webProxy; }
            set { webProxy = value; }
        }

        /// <summary>
        /// Must name a set from the capabilities, as returned by GetServerTileMatrixSetNames. A
        /// value that is not there makes drawing and GetRequestUris throw ArgumentException.
        /// </summary>
        public string TileMatrixSetName
        {
            get { return tileMatrixSetName; }
            set { tileMatrixSetName = value; }
        }

        /// <summary>
        /// When overridden in a derived class, implements the open behavior of a FeatureSource.
        /// </summary>
        protected override void OpenCore()
        {
            // Capabilities are loaded and parsed here, so network, file and XML errors surface
            // from Open.
            GetCapabilities();
        }

        /// <summary>
        /// When overridden in a derived class, implements the thread safety behavior of a FeatureSource.
        /// </summary>
        /// <returns>ThreadSafetyLevel</returns>
        [Obsolete(
            "This method is obsoleted. This API is only used internally and will be replaced by a new API in the near future.  Please do not call this API.")]
        protected override ThreadSafetyLevel GetThreadSafetyLevelCore()
        {
            return ThreadSafetyLevel.Safe;
        }

        /// <summary>
        /// Gets an uri collection that will send to other servers to request web tiles.
        /// </summary>
        /// <param name="requestExtent">The geographic extent.</param>
        /// <param name="canvasWidth">The canvas width.</param>
        /// <param name="canvasHeight">The canvas height.</param>
        /// <returns></returns>
        public Collection<Uri> GetRequestUris(RectangleShape requestExtent, int canvasWidth, int canvasHeight)
        {
            return GetRequestUrisCore(requestExtent, canvasWidth, canvasHeight);
        }

        /// <summary>
        /// Gets an uri collection that will send to other servers to request web tiles.
        /// </summary>
        /// <param name="requestExtent">The geographic extent.</param>
        /// <param name="canvasWidth">The canvas width.</param>
        /// <param name="canvasHeight">The canvas height.</param>
        /// <returns></returns>
        protected virtual Collection<Uri> GetRequestUrisCore(RectangleShape requestExtent, int canvasWidth,
            int canvasHeight)
        {
            Collection<Uri> requestUris = new Collection<Uri>();
            // A null tileMatrixSetName makes ContainsKey throw ArgumentNullException before this
            // check can report an unknown name.
            if (!tileMatrixSets.ContainsKey(tileMatrixSetName))
            {
                throw new ArgumentException("The TileMatrixSetName you provided is not supported by the layer.");
            }

            // The unit is that of the set's matrices, which ParseTileMaxtrices took from the
            // set's SupportedCRS; the set name itself need not hold an EPSG code.
            GeographyUnit geographyUnit = tileMatrixSets[tileMatrixSetName].TileMatrices[0].BoundingBoxUnit;
            // The index comes from the library's own zoom level set for the unit, not from the
            // matrices' scale denominators. It is then clamped into the set's range; for example,
            // index 20 with 18 matrices becomes 17.
            int zoomLevelNumber = GetCurrentZoomLevelNumber(canvasWidth, requestExtent, geographyUnit);
            if (zoomLevelNumber < 0)
            {
                zoomLevelNumber = 0;
            }

            if (zoomLevelNumber >= tileMatrixSets[tileMatrixSetName].TileMatrices.Count)
            {
                zoomLevelNumber = tileMatrixSets[tileMatrixSetName].TileMatrices.Count - 1;
            }

            TileMatrix tileMatrix = tileMatrixSets[tileMatrixSetName].TileMatrices[zoomLevelNumber];
            // Unlike DrawImage, this path does not filter cells through the server layer's
            // TileMatrixLimits.
            Collection<TileMatrixCell> cells = tileMatrix.GetIntersectingCells(requestExtent);
            for (int i = 0; i < cells.Count; i++)
            {
                TileMatrixCell cell = cells[i];
                // Round-robin over the servers; with three servers, cells 0, 3 and 6 go to the
                // first server, and cell 4 goes to the second.
                Uri serverUri = serverUris[i % serverUris.Count];
                Uri uri = null;
                // Any encoding other than the two handled leaves uri null, and that null is still
                // added to the result.
                switch (WmtsSeverEncodingType)
                {
                    case WmtsSeverEncodingType.Kvp:
                        uri = GetKVPUri(serverUri, cell, zoomLevelNumber);
                        break;

                    case WmtsSeverEncodingType.Restful:
                        uri = GetRESTUri(serverUri, cell, zoomLevelNumber);
                        break;

                    default:
                        break;
                }

                requestUris.Add(uri);
            }

            return requestUris;
        }

        /// <summary>
        /// Gets the raw xml from the GetCapabilities request.
        /// </summary>
        /// <returns></returns>
        public string GetServerCapabilitiesXml()
        {
            // Throws when the layer is not open, so a closed layer never returns stale XML.
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            // xmlDoc is null only if loading did not complete, in which case an empty string is
            // returned.
            if (xmlDoc != null)
            {
                StringWriter writer = null;
                XmlTextWriter xmlWriter = null;
                try
                {
                    // The writer uses the invariant culture, and the whole document, declaration
                    // included, is serialized into it before being read back as text.
                    writer = new StringWriter(CultureInfo.InvariantCulture);
                    xmlWriter = new XmlTextWriter(writer);
                    xmlDoc.WriteTo(xmlWriter);
                    return writer.ToString();
                }
                finally
                {
                    // The XML writer is closed before the underlying StringWriter is disposed, so
                    // its output is flushed first; both steps run even if WriteTo throws.
                    if (xmlWriter != null)
                    {
                        xmlWriter.Close();
                    }

                    if (writer != null)
                    {
                        writer.Dispose();
                    }
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a Collection of layer names supported by the OWS server.
        /// </summary>
        /// <returns>Collection of layer names.</returns>
        public Collection<string> GetServerLayerNames()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            Collection<string> layerNames = new Collection<string>();
            // Names are returned in document order. A layer without ows:Identifier contributes
            // null.
            foreach (WmtsServerLayer serverLayer in wmtsServerLayers)
            {
                layerNames.Add(serverLayer.Name);
            }

            return layerNames;
        }

        /// <summary>
        /// Gets a Collection of styles supported by the OWS server.
        /// </summary>
        /// <returns>Collection of layer styles.</returns>
        public Collection<string> GetServerLayerStyles()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            Collection<string> layerStyles = new Collection<string>();
            foreach (WmtsServerLayer serverLayer in wmtsServerLayers)
            {
                // One entry per server layer: the identifier of its first sm:Style, or null when
                // it has none.
                layerStyles.Add(serverLayer.Style);
            }

            return layerStyles;
        }

        /// <summary>
        /// Gets a Collection of TileMatrixSets supported by the OWS server.
        /// </summary>
        /// <returns>Collection of TileMatrixSets.</returns>
        public Collection<string> GetServerTileMatrixSetNames()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            // The keys are copied, so callers cannot change the dictionary through the returned
            // collection.
            return new Collection<string>(new List<string>(tileMatrixSets.Keys));
        }

        /// <summary>
        /// Gets a Collection of layer output formats supported by the OWS server.
        /// </summary>
        /// <param name="layerName"></param>
        /// <returns>Collection of layer formats.</returns>
        public Collection<string> GetLayerOutputFormats(string layerName)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            foreach (WmtsServerLayer serverLayer in wmtsServerLayers)
            {
                // The comparison uses ToUpper, so "Roads" matches "ROADS". The first match wins,
                // and its own Formats collection is returned rather than a copy. A null layerName
                // throws, and an unknown name gives an empty collection.
                if (serverLayer.Name.ToUpper() == layerName.ToUpper())
                {
                    return serverLayer.Formats;
                }
            }

            return new Collection<string>();
        }

        /// <summary>
        /// When overridden in a derived class, implements the close behavior of a FeatureSource.
        /// </summary>
        protected override void CloseCore()
        {
            // Resetting the document forces a reload on the next Open. Clearing the sets is needed
            // because ParseTileMaxtrices uses Dictionary.Add, which would throw on the identifiers
            // added by the previous open.
            xmlDoc = null;
            tileMatrixSets.Clear();
            wmtsServerLayers.Clear();
        }

        /// <summary>
        /// Occurs before sending the web request.
        /// </summary>
        protected virtual void OnSendingWebRequest(SendingWebRequestEventArgs e)
        {
            // The delegate is copied to a local, so a handler removed between the null check and
            // the call cannot cause a null invocation.
            var handler = SendingWebRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Occurs after sending the web request.
        /// </summary>
        protected virtual void OnSentWebRequest(SentWebRequestEventArgs e)
        {
            var handler = SentWebRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void GetCapabilities()
        {
            // Both the cache key and the capabilities request need at least one server.
            if (serverUris.Count == 0)
            {
                throw new ArgumentException("You must specify at least one server uri");
            }

            string uriBaseString = "";
            string capabilitiesRequestString = "";
            switch (WmtsSeverEncodingType)
            {
                case WmtsSeverEncodingType.Kvp:
                    foreach (var serverUri in serverUris)
                    {
                        Uri uri = serverUri;
                        // The cache key joins the hash code of each server's capabilities address
                        // with '_'. Two servers give, for example, "h1_h2_", and the trailing '_'
                        // is cut off on the next line.
                        uriBaseString += (uri.AbsoluteUri + "?Service=WMTS").GetHashCode() + "_";
                    }
                    uriBaseString = uriBaseString.Substring(0, uriBaseString.Length - 1);
                    // Capabilities come from the first server only; the other servers only add to
                    // the cache key.
                    capabilitiesRequestString = serverUris[0].AbsoluteUri + "?Service=WMTS&Request=GetCapabilities";
                    break;
                case WmtsSeverEncodingType.Restful:
                    foreach (var serverUri in serverUris)
                    {
                        Uri uri = serverUri;
                        // The text is appended directly to AbsoluteUri, so the server URI has to
                        // end with '/' for "1.0.0/WMTSCapabilities.xml" to form a path segment.
                        uriBaseString += (uri.AbsoluteUri + "1.0.0/WMTSCapabilities.xml").GetHashCode() + "_";
                    }
                    uriBaseString = uriBaseString.Substring(0, uriBaseString.Length - 1);
                    capabilitiesRequestString = serverUris[0].AbsoluteUri + "1.0.0/WMTSCapabilities.xml";
                    break;
                default:
                    break;
            }

            // Every layer shares one folder under the temp path, and the file name is the joined
            // hash key.
            string uriBaseForFile = Path.GetTempPath() + @"CalteTo\WmtsLayer\" + uriBaseString + ".xml";

            bool needToRefreshCache = true;
            if (!Directory.Exists(Path.GetDirectoryName(uriBaseForFile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(uriBaseForFile));
            }

            // Only runs when no document is loaded yet. Every file in the shared folder is tested,
            // and the first one whose full name contains any single hash part and is younger than
            // the timeout is loaded. A file saved for the servers "h1_h2" can therefore serve a
            // layer whose only server hashes to h2.
            if (xmlDoc == null)
            {
                DirectoryInfo dirInfo = new DirectoryInfo(Path.GetTempPath() + @"CalteTo\WmtsLayer\");
                FileInfo[] files = dirInfo.GetFiles();
                foreach (FileInfo file in files)
                {
                    string[] uriBaseStringArray = uriBaseString.Split(new[] { '_' });
                    foreach (string uriString in uriBaseStringArray)
                    {
                        if (file.FullName.Contains(uriString))
                        {
                            DateTime lastWriteTime = File.GetLastWriteTime(file.FullName);
                            if (DateTime.Now.Subtract(lastWriteTime) < capabilitesCacheTimeout)
                            {
                                xmlDoc = new XmlDocument();
                                // With no resolver, DTDs and external entities in the cached file
                                // are not fetched while loading.
                                xmlDoc.XmlResolver = null;
                                xmlDoc.Load(file.FullName);
                                needToRefreshCache = false;
                                // Leaves the loop over hash parts; the check below then leaves the
                                // loop over files once a fresh file has been loaded.
                                break;
                            }
                        }
                    }

                    if (!needToRefreshCache)
                    {
                        break;
                    }
                }
            }

            // Still null means no fresh cached file was found, so the capabilities are fetched
            // from the first server.
            if (xmlDoc == null)
            {
                xmlDoc = new XmlDocument(); //load the capabilities
                xmlDoc.XmlResolver = null;
                HttpWebRequest hwr = (HttpWebRequest)WebRequest.Create(capabilitiesRequestString);
                if (credentials != null)
                {
                    // Explicit credentials win; otherwise the process's default credentials are
                    // sent.
                    hwr.Credentials = credentials;
                }
                else
                {
                    hwr.Credentials = CredentialCache.DefaultCredentials;
                }

                // Sending through SendWebRequest lets SendingWebRequest handlers see or swap the
                // request, and SentWebRequest handlers see the response.
                HttpWebResponse resp = (HttpWebResponse)SendWebRequest(hwr);
                xmlDoc.Load(resp.GetResponseStream());
            }

            if (xmlDoc != null)
            {
                // The namespace manager shares the document's name table; ParseCapabilities
                // registers the WMTS prefixes on it before any XPath is evaluated.
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
                ParseCapabilities(xmlDoc.DocumentElement, namespaceManager);
            }

            try
            {
                // Only a document fetched from the network is saved. A cached file keeps its
                // original write time, so its age still counts from the original fetch. Only
                // FileLoadException is swallowed; other IO errors propagate out of Open.
                if (needToRefreshCache)
                {
                    xmlDoc.Save(uriBaseForFile);
                }
            }
            catch (System.IO.FileLoadException) { }
        }

        /// <summary>
        /// Raises SendingWebRequest, sends the request that is read back from the event args after
        /// the handlers run, then raises SentWebRequest and returns the response as read back from
        /// those args. Handlers therefore act on what is actually sent and returned.
        /// </summary>
        protected WebResponse SendWebRequest(WebRequest webRequest)
        {
            var eventArguments = new SendingWebRequestEventArgs(webRequest);
            OnSendingWebRequest(eventArguments);
            var response = SendWebRequestCore(eventArguments.WebRequest);
            var sentWebRequestArgs = new SentWebRequestEventArgs(response);
            OnSentWebRequest(sentWebRequestArgs);
            return sentWebRequestArgs.Response;
        }

        /// <summary>
        /// Override point for the transport. The base call blocks until the response arrives, and
        /// HTTP error statuses surface as WebException from GetResponse.
        /// </summary>
        protected virtual WebResponse SendWebRequestCore(WebRequest webRequest)
        {
            var response = webRequest.GetResponse();
            return response;
        }

        private void ParseCapabilities(XmlElement element, XmlNamespaceManager namespaceManager)
        {
            // The prefixes bind the WMTS 1.0 and OWS 1.1 namespaces, so capabilities from another
            // WMTS version yield no matches for these XPath queries.
            namespaceManager.AddNamespace("sm", "http://www.opengis.net/wmts/1.0");
            namespaceManager.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
            namespaceManager.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            namespaceManager.AddNamespace("ows", "http://www.opengis.net/ows/1.1");

            // Tile matrix sets are parsed before layers. A root element without sm:Contents leaves
            // contentsNode null, and the parsing below then throws.
            XmlNode contentsNode = element.SelectSingleNode("sm:Contents", namespaceManager);
            ParseTileMaxtrices(contentsNode, namespaceManager);
            ParseLayers(contentsNode, namespaceManager);
        }

        private void ParseTileMaxtrices(XmlNode node, XmlNamespaceManager namespaceManager)
        {
            XmlNodeList tileMatrictSetNodes = node.SelectNodes("sm:TileMatrixSet", namespaceManager);
            foreach (XmlElement tileMatrixSetNode in tileMatrictSetNodes)
            {
                // Identifier and SupportedCRS must both be present; a missing element makes
                // InnerText throw on null.
                string identifier = tileMatrixSetNode.SelectSingleNode("ows:Identifier", namespaceManager).InnerText;
                string supportedCrsString = tileMatrixSetNode.SelectSingleNode("ows:SupportedCRS", namespaceManager).InnerText;
                TileMatrixSet tileMatrixSet = new TileMatrixSet(identifier, supportedCrsString);

                XmlNodeList tileMatrixNodes = tileMatrixSetNode.SelectNodes("sm:TileMatrix", namespaceManager);
                // Takes the text after the last colon: "urn:ogc:def:crs:EPSG::3857" gives "3857",
                // and "urn:ogc:def:crs:OGC:1.3:CRS84" gives "CRS84".
                string epsg = supportedCrsString.Substring(supportedCrsString.LastIndexOf(":") + 1);
                int wkid;
                if (epsg.ToUpper() == "CRS84")
                {
                    // CRS84 has no numeric code after the colon, so it is mapped to 4326 for the
                    // unit lookup.
                    wkid = 4326;
                }
                else
                {
                    // Any other non-numeric suffix makes Convert.ToInt32 throw FormatException,
                    // which aborts the whole open.
                    wkid = Convert.ToInt32(supportedCrsString.Substring(supportedCrsString.LastIndexOf(":") + 1));
                }

                // The unit is looked up once per set and shared by all of its matrices.
                // GetRequestUrisCore later reads it back from the first matrix.
                GeographyUnit geographyUnit = GetGeographyUnit(wkid);
                foreach (XmlElement tileMatrixNode in tileMatrixNodes)
                {
                    string matrixIdentifier = tileMatrixNode.SelectSingleNode("ows:Identifier", namespaceManager).InnerText;
                    // The scale denominator is read with the invariant culture, so a '.' decimal
                    // point parses the same in every locale.
                    double scaleDenominator = Convert.ToDouble(tileMatrixNode.SelectSingleNode("sm:ScaleDenominator", namespaceManager).InnerText, CultureInfo.InvariantCulture);
                    int tileWidth = Convert.ToInt32(tileMatrixNode.SelectSingleNode("sm:TileWidth", namespaceManager).InnerText);
                    int tileHeight = Convert.ToInt32(tileMatrixNode.SelectSingleNode("sm:TileHeight", namespaceManager).InnerText);
                    long matrixWidth = Convert.ToInt64(tileMatrixNode.SelectSingleNode("sm:MatrixWidth", namespaceManager).InnerText);
                    long matrixHeight = Convert.ToInt64(tileMatrixNode.SelectSingleNode("sm:MatrixHeight", namespaceManager).InnerText);
                    // TopLeftCorner is in the axis order of the CRS: latitude first for a geographic
                    // EPSG CRS, so the point is built as (second, first); x first otherwise (a
                    // projected CRS, or CRS84's longitude and latitude).
                    string[] latlon = tileMatrixNode.SelectSingleNode("sm:TopLeftCorner", namespaceManager).InnerText.Split(' ');
                    // For example, "90 -180" under EPSG:4326 gives the point (-180, 90), and "-180
                    // 90" under CRS84 also gives (-180, 90).
                    bool latitudeFirst = geographyUnit == GeographyUnit.DecimalDegree && epsg.ToUpper() != "CRS84";
                    WmtsTileMatrix tileMatrix = new WmtsTileMatrix(matrixIdentifier, scaleDenominator, tileWidth, tileHeight, geographyUnit,
                                                                    new PointShape(Convert.ToDouble(latlon[latitudeFirst ? 1 : 0], CultureInfo.InvariantCulture), Convert.ToDouble(latlon[latitudeFirst ? 0 : 1], CultureInfo.InvariantCulture)), MatrixReferenceCorner.UpperLeft, matrixHeight, matrixWidth);

                    // Matrices are kept in document order, and that order is what the zoom index
                    // addresses in DrawImage and in the URI builders.
                    tileMatrixSet.TileMatrices.Add(tileMatrix);
                }

                // Dictionary.Add throws on a repeated identifier, both within one document and
                // when a layer is reopened without being closed.
                tileMatrixSets.Add(identifier, tileMatrixSet);
            }
        }

        private static GeographyUnit GetGeographyUnit(int srid)
        {
            // This code returns Meter directly, without a projection lookup.
            if (srid == 900913)
            {
                return GeographyUnit.Meter;
            }
            ManagedProj4Projection projection = new ManagedProj4Projection();
            // The EPSG parameter table is tried first, and the ESRI table only when the EPSG
            // lookup gives nothing. The unit then comes from the resulting projection.
            projection.InternalProjectionParametersString = ManagedProj4Projection.GetEpsgParametersString(srid);
            if (string.IsNullOrEmpty(projection.InternalProjectionParametersString))
            {
                projection.InternalProjectionParametersString = ManagedProj4Projection.GetEsriParametersString(srid);
            }
            return projection.GetInternalGeographyUnit();
        }

        private void ParseLayers(XmlNode node, XmlNamespaceManager namespaceManager)
        {
            XmlNodeList layerNodes = node.SelectNodes("sm:Layer", namespaceManager);
            foreach (XmlElement layerNode in layerNodes)
            {
                WmtsServerLayer serverLayer = new WmtsServerLayer();
                // Created for every layer, so MakeTileValidInCapabilities can read Count without a
                // null check even when no limits are listed.
                serverLayer.RowColumnRange = new Collection<WmtsRowColumnRange>();

                XmlNode tempNode;

                //sever layer name
                tempNode = layerNode.SelectSingleNode("ows:Identifier", namespaceManager);
                if (tempNode != null)
                {
                    serverLayer.Name = tempNode.InnerText;
                }

                tempNode = layerNode.SelectSingleNode("ows:WGS84BoundingBox", namespaceManager);
                if (tempNode != null)
                {
                    // Corners are split on single spaces into x and y. The raw text goes straight
                    // into a WKT ring: lower "-180 -90" and upper "180 90" give POLYGON((-180
                    // -90,180 -90,180 90,-180 90,-180 -90)).
                    string[] minLatLon = tempNode.SelectSingleNode("ows:LowerCorner", namespaceManager).InnerText.Split(' ');
                    string[] maxLatLon = tempNode.SelectSingleNode("ows:UpperCorner", namespaceManager).InnerText.Split(' ');
                    serverLayer.WGS84BoundingBox = new RectangleShape("POLYGON((" + minLatLon[0] + " " + minLatLon[1] + ","
                                                                        + maxLatLon[0] + " " + minLatLon[1] + ","
                                                                        + maxLatLon[0] + " " + maxLatLon[1] + ","
                                                                        + minLatLon[0] + " " + maxLatLon[1] + ","
                                                                        + minLatLon[0] + " " + minLatLon[1] + "))");
                }

                //sever layer style
                tempNode = layerNode.SelectSingleNode("sm:Style", namespaceManager);
                if (tempNode != null)
                {
                    // Only the first sm:Style is read, and its ows:Identifier must exist.
                    serverLayer.Style = tempNode.SelectSingleNode("ows:Identifier", namespaceManager).InnerText;
                }

                //sever layer format
                XmlNodeList nodes = layerNode.SelectNodes("sm:Format", namespaceManager);
                // Formats keep document order; GetLayerOutputFormats returns this same collection.
                serverLayer.Formats = new Collection<string>();
                foreach (XmlElement element in nodes)
                {
                    serverLayer.Formats.Add(element.InnerText);
                }

                //sever layer InfoFormat
                nodes = layerNode.SelectNodes("sm:InfoFormat", namespaceManager);
                // The array is sized from the node count and filled in order, so its length equals
                // the number of sm:InfoFormat elements.
                serverLayer.InfoFormats = new string[nodes.Count];
                int i = 0;
                foreach (XmlElement element in nodes)
                {
                    serverLayer.InfoFormats[i] = element.InnerText;
                    i++;
                }

                //sever layer tileMatrixSetLink
                nodes = layerNode.SelectNodes("sm:TileMatrixSetLink", namespaceManager);
                serverLayer.TileMatrixLinkNames = new string[nodes.Count];
                i = 0;
                foreach (XmlElement element in nodes)
                {
                    // One set name per link, in document order.
                    serverLayer.TileMatrixLinkNames[i] = (element.SelectSingleNode("sm:TileMatrixSet", namespaceManager).InnerText);
                    i++;

                    tempNode = element.SelectSingleNode("sm:TileMatrixSetLimits", namespaceManager);
                    if (tempNode != null)
                    {
                        // Limits from every link are pooled into one RowColumnRange collection
                        // keyed only by matrix identifier, whichever set the link names. The
                        // bounds are parsed with double.Parse in the current culture.
                        XmlNodeList tileMatrixLimitsList = tempNode.SelectNodes("sm:TileMatrixLimits", namespaceManager);
                        foreach (XmlElement tileMatrixLimitsNode in tileMatrixLimitsList)
                        {
                            var rowcolumn = new WmtsRowColumnRange(
                                 tileMatrixLimitsNode.SelectSingleNode("sm:TileMatrix", namespaceManager).InnerText,
                                 double.Parse(tileMatrixLimitsNode.SelectSingleNode("sm:MinTileRow", namespaceManager).InnerText),
                                 double.Parse(tileMatrixLimitsNode.SelectSingleNode("sm:MaxTileRow", namespaceManager).InnerText),
                                 double.Parse(tileMatrixLimitsNode.SelectSingleNode("sm:MinTileCol", namespaceManager).InnerText),
                                 double.Parse(tileMatrixLimitsNode.SelectSingleNode("sm:MaxTileCol", namespaceManager).InnerText));


                            serverLayer.RowColumnRange.Add(rowcolumn);
                        }

                    }
                }

                wmtsServerLayers.Add(serverLayer);
            }
        }

        /// <summary>
        ///  When overridden in a derived class, implements the draw functionality of this layer.
        /// </summary>
        /// <param name="canvas">The GeoCanvas object that is being used to draw.</param>
        /// <param name="labelsInAllLayers"></param>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            // On a meter canvas the cache's matrix is switched to meters before cells are computed
            // from the canvas extent.
            if (canvas.MapUnit == GeographyUnit.Meter && tileCache != null)
            {
                tileCache.TileMatrix.BoundingBoxUnit = GeographyUnit.Meter;
            }


			if (tileCache == null)
            {
                DrawImage(canvas);
            }
            else
            {
                // Cache
                Collection<TileMatrixCell> notExistingCells = new Collection<TileMatrixCell>();
                Collection<TileMatrixCell> existingCells = new Collection<TileMatrixCell>();
                // The canvas scale feeds both the cache matrix scale and the split between cached
                // and missing cells.
                double canvasScale = ExtentHelper.GetScale(canvas.CurrentWorldExtent, canvas.Width, canvas.MapUnit);
                // Fills both lists. The cached bitmaps looked up here are disposed right away, so
                // existing cells are looked up again further down.
                SetNotExistingAndExistingCells(canvas, canvasScale, notExistingCells, existingCells);

                RectangleShape drawingExtent = null;
                if (notExistingCells.Count > 0)
                {
                    // The missing cells are merged into one extent, fetched and drawn as a single
                    // image; that image is then written to the cache.
                    drawingExtent = GetExpandToIncludeExtent(notExistingCells);
                    using (Bitmap bitmap = GetBitMapCoveringUncachingTiles(canvas, notExistingCells, drawingExtent))
                    {
                        if (tileCache != null)
                        {
                            //Since we will grab a number of tiles together(not like before just one) to draw an image, the scale has been changed. 
                            tileCache.TileMatrix.Scale = canvasScale * wmtsStandardDpi / canvas.Dpi;

                            tileCache.SaveTiles(bitmap, drawingExtent);
                        }
                    }
                }

                foreach (TileMatrixCell cell in existingCells)
                {
					// If we use drawingExtent to determine which image we already have that we don't need to draw again, then we will lose some tiles that we didn't grab
                    if (drawingExtent == null || !Contains(drawingExtent, cell.BoundingBox))
                    {
                        // A second lookup is needed because SetNotExistingAndExistingCells
                        // disposed the bitmap returned by the first one.
                        BitmapTile cachedTile = tileCache.GetTile(cell.BoundingBox);
                        if (cachedTile != null && cachedTile.Bitmap != null)
                        {
                            try
                            {
                                PointShape pointShape = cachedTile.BoundingBox.GetCenterPoint();
                                // Each cached tile is drawn at its box centre without scaling, and
                                // its bitmap is disposed right after drawing, even if drawing
                                // fails.
                                canvas.DrawWorldImageWithoutScaling(canvas.ToGeoImage(cachedTile.Bitmap), pointShape.X, pointShape.Y, DrawingLevel.LevelOne);
                            }
                            finally
                            {
                                cachedTile.Bitmap.Dispose();
                            }
                        }
                    }
                }
            }
        }

        internal static bool Contains(RectangleShape extent, RectangleShape targetExtent)
        {
            bool result = false;
            // Containment includes shared edges and assumes Y grows upward: the extent
            // (0,10)-(10,0) contains (2,8)-(8,2) and also itself.
            if (extent.UpperLeftPoint.X <= targetExtent.UpperLeftPoint.X && extent.UpperLeftPoint.Y >= targetExtent.UpperLeftPoint.Y
                    && extent.LowerRightPoint.X >= targetExtent.LowerRightPoint.X && extent.LowerRightPoint.Y <= targetExtent.LowerRightPoint.Y)
            {
                result = true;
            }

            return result;
        }

        private Bitmap GetBitMapCoveringUncachingTiles(GeoCanvas canvas, Collection<TileMatrixCell> notExistingCells, RectangleShape drawingExtent)
        {
            // The size is a whole number of tiles taken from the first cell's size. For example,
            // an extent 3000 wide made of cells 1000 wide, with 256-pixel tiles, gives a bitmap
            // 768 pixels wide.
            int width = tileCache.TileMatrix.TileWidth * (int)Math.Round(drawingExtent.Width / notExistingCells[0].BoundingBox.Width);
            int height = tileCache.TileMatrix.TileHeight * (int)Math.Round(drawingExtent.Height / notExistingCells[0].BoundingBox.Height);
            Bitmap bitmap = new Bitmap(width, height);
            // A separate GDI+ canvas with the caller's drawing quality renders the fetched tiles
            // into the bitmap through the same DrawImage path.
            GeoCanvas newWmtsGeoCanvas = new GdiPlusGeoCanvas();
            newWmtsGeoCanvas.DrawingQuality = canvas.DrawingQuality;

            try
            {
                newWmtsGeoCanvas.BeginDrawing(bitmap, drawingExtent, canvas.MapUnit);
                DrawImage(newWmtsGeoCanvas);
                newWmtsGeoCanvas.Flush();
            }
            finally
            {
                // EndDrawing runs even if fetching throws, so the offscreen canvas is always
                // released before the exception reaches DrawCore.
                newWmtsGeoCanvas.EndDrawing();
            }

            PointShape pointShape = drawingExtent.GetCenterPoint();
            // The combined image is both drawn and returned. The caller then hands it to the
            // cache and disposes it.
            canvas.DrawWorldImageWithoutScaling(canvas.ToGeoImage(bitmap), pointShape.X, pointShape.Y, DrawingLevel.LevelOne);
            return bitmap;
        }

        private static RectangleShape GetExpandToIncludeExtent(IEnumerable<TileMatrixCell> cells)
        {
            // The first box is deep-cloned, so ExpandToInclude grows the copy and not the cell's
            // own bounding box. An empty sequence returns null, which is why DrawCore only calls
            // this when cells are missing.
            RectangleShape result = null;
            foreach (TileMatrixCell cell in cells)
            {
                if (result == null)
                {
                    result = (RectangleShape)cell.BoundingBox.CloneDeep();
                }
                else
                {
                    result.ExpandToInclude(cell.BoundingBox);
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the cache's matrix scale, then sorts each cell of the canvas extent by whether the
        /// cache holds a bitmap for it. The work is done under a lock on the cache object, so the
        /// scale set here is the one used to compute the cells.
        /// </summary>
        private void SetNotExistingAndExistingCells(GeoCanvas canvas, double canvasScale, Collection<TileMatrixCell> notExistingCells, Collection<TileMatrixCell> existingCells)
        {
            if (tileCache != null)
            {
                lock (tileCache)
                {
                    tileCache.TileMatrix.Scale = canvasScale * wmtsStandardDpi / canvas.Dpi;
                    Collection<TileMatrixCell> cells = tileCache.TileMatrix.GetIntersectingCells(canvas.CurrentWorldExtent);
                    foreach (TileMatrixCell cell in cells)
                    {
                        BitmapTile cachedTile = tileCache.GetTile(cell.BoundingBox);
                        if (cachedTile == null || cachedTile.Bitmap == null)
                        {
                            notExistingCells.Add(cell);
                        }
                        else
                        {
                            existingCells.Add(cell);

                            // We only use the drawingExtent to create bitmap and save it, thus we dont't need this bitmap.
                            cachedTile.Bitmap.Dispose();
                            cachedTile.Bitmap = null;
                        }
                    }
                }
            }
        }

        private static bool IsExtentWithinThreshold(RectangleShape currentExtent, double upperThreshold, double lowerThreshold, int canvasWidth, GeographyUnit mapUnit, float dpi)
        {
            // The scale is computed at standard DPI from the extent, canvas width, unit and canvas
            // dpi.
            double scale = ExtentHelper.GetStandardDPIScale(currentExtent, canvasWidth, mapUnit, dpi);

            bool result = false;
            // Both bounds are inclusive: with lower 5000 and upper 50000, both 5000 and 50000
            // pass.
            if (scale <= upperThreshold && scale >= lowerThreshold)
            {
                result = true;
            }

            return result;
        }

        private void DrawImage(GeoCanvas canvas)
        {
            if (IsExtentWithinThreshold(canvas.CurrentWorldExtent, upperScale, lowerScale, (int)canvas.Width, canvas.MapUnit, canvas.Dpi))
            {
                //add boundingbox
                var zoomlevel = GetCurrentZoomLevelNumber(canvas.Width, canvas.CurrentWorldExtent, canvas.MapUnit);
                var extent = canvas.CurrentWorldExtent;

                if (zoomlevel < 0)
                {
                    zoomlevel = 0;
                }

                if (!tileMatrixSets.ContainsKey(tileMatrixSetName))
                {
                    // A missing set name ends the draw; drawing failures go to DrawExceptionCore
                    // in the base layer.
                    throw new ArgumentException("The Crs you provided is not supported by the layer.");
                }

                if (zoomlevel >= tileMatrixSets[tileMatrixSetName].TileMatrices.Count)
                {
                    zoomlevel = tileMatrixSets[tileMatrixSetName].TileMatrices.Count - 1;
                }

                var tileMatrix = tileMatrixSets[tileMatrixSetName].TileMatrices[zoomlevel];

                Collection<NativeImageTile> tiles = new Collection<NativeImageTile>();
                var cells = tileMatrix.GetIntersectingCells(extent);
                // Drops cells outside the active server layer's TileMatrixLimits for this matrix.
                cells = MakeTileValidInCapabilities(cells, tileMatrix);

                // Each iteration builds its URI, creates a GET request and fetches one tile. All
                // iterations share the tiles collection, and RequestImage locks it when adding.
                Parallel.For(0, cells.Count, (i) =>
                {
                    TileMatrixCell cell = cells[i];
                    Uri serverUri = serverUris[i % serverUris.Count];
                    Uri uri = null;
                    switch (WmtsSeverEncodingType)
                    {
                        case WmtsSeverEncodingType.Kvp:
                            uri = GetKVPUri(serverUri, cell, zoomlevel);
                            break;

                        case WmtsSeverEncodingType.Restful:
                            uri = GetRESTUri(serverUri, cell, zoomlevel);
                            break;

                        default:
                            break;
                    }

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                    request.Method = "GET";
                    // The timeout is in milliseconds, so the default of 30 seconds becomes 30000.
                    request.Timeout = timeoutInSeconds * 1000;
                    if (credentials != null)
                    {
                        request.Credentials = credentials;
                    }
                    else
                    {
                        request.Credentials = CredentialCache.DefaultCredentials;
                    }

                    // The state bundles the request, the cell whose box positions the tile, and
                    // the shared output collection.
                    RequestState state = new RequestState(request, cell, tiles);
                    RequestImage(state);
                });

                // Parallel.For returns only after every iteration ends. If any request failed, the
                // first exception is rethrown and none of the fetched tiles are drawn.
                if (innerException != null)
                {
                    var exception = innerException;
                    innerException = null;
                    throw exception;
                }

                // Tiles are in completion order, not cell order; each one is placed by its own
                // bounding box, so the order does not change where it is drawn.
                foreach (var t in tiles)
                {
                    if (t.NativeImage != null)
                    {
                        // This local value, not the field of the same name, enters the size ratio
                        // below.
                        var wmtsStandardDpi = 90.7142367289774D;
                        PointShape pointShape = t.BoundingBox.GetCenterPoint();
                        GdiPlusGeoCanvas gdiPlusGeoCanvas = canvas as GdiPlusGeoCanvas;
                        // The ratio compares the canvas scale with the matrix scale. With a ratio
                        // of 2, a 256-pixel tile is drawn 128 pixels wide on a GDI+ canvas, while
                        // other canvases draw it at native size.
                        var ratio = (canvas.CurrentScale * wmtsStandardDpi) / 96D / tileMatrix.Scale;

                        if (gdiPlusGeoCanvas != null)
                        {
                            gdiPlusGeoCanvas.DrawWorldImage(new GeoImage(new MemoryStream(t.NativeImage)), pointShape.X, pointShape.Y, (float)(tileMatrix.TileWidth / ratio), (float)(tileMatrix.TileHeight / ratio), DrawingLevel.LevelOne);
                        }
                        else
                        {
                            canvas.DrawWorldImageWithoutScaling(new GeoImage(new MemoryStream(t.NativeImage)), pointShape.X, pointShape.Y, DrawingLevel.LevelOne);
                        }
                    }
                }
            }
        }

        private static Bitmap GetBufferImage(Collection<NativeImageTile> tiles, int width, int height,
            RectangleShape currentWorldExtent, double ratio)
        {
            // The ratio is rounded to five decimals. A 512 by 512 buffer at ratio 1.5 becomes 768
            // by 768.
            ratio = Math.Round(ratio, 5);

            Bitmap bitmap = new Bitmap((int)(width * ratio), (int)(height * ratio));

            Image image = null;
            MemoryStream ms = null;
            try
            {
                Graphics g = Graphics.FromImage(bitmap);
                foreach (NativeImageTile tile in tiles)
                {
                    ms = new MemoryStream(tile.NativeImage);
                    image = new Bitmap(ms);
                    // The decoded image is copied into a new bitmap of the same size before being
                    // drawn.
                    image = new Bitmap(image, image.Width, image.Height);

                    ScreenPointF sPoint = ExtentHelper
                        .ToScreenCoordinate(currentWorldExtent, tile.BoundingBox.UpperLeftPoint, bitmap.Width, bitmap.Height);

                    // Each tile is drawn unscaled with its upper-left corner at the screen point
                    // of its box's upper-left corner; X is rounded, and Y is truncated by the
                    // cast.
                    Rectangle rect = new Rectangle((int)Math.Round(sPoint.X, 0), (int)sPoint.Y, image.Width, image.Height);

                    g.DrawImageUnscaled(image, rect);
                }
            }
            finally
            {
                if (image != null)
                {
                    image.Dispose();
                }
                else if (ms != null)
                {
                    ms.Dispose();
                }
            }
            return bitmap;
        }

        private Collection<TileMatrixCell> MakeTileValidInCapabilities(Collection<TileMatrixCell> cells, TileMatrix tileMatrix)
        {
			Collection<TileMatrixCell>newcells = new Collection<TileMatrixCell>();

			// The TileMatrixLimits of the server layer named ActiveLayerName are used. When no
			// server layer has that name, or it lists no limits, every intersecting cell is
			// kept; otherwise a cell survives only if some range with the same matrix Id contains
			// its row and column, bounds inclusive.
			WmtsServerLayer activeServerLayer = null;
			foreach (WmtsServerLayer serverLayer in wmtsServerLayers)
			{
				if (string.Equals(serverLayer.Name, activeLayerName, StringComparison.OrdinalIgnoreCase))
				{
					activeServerLayer = serverLayer;
					break;
				}
			}

			// When the active layer has limits but none of them carries this matrix's Id, no cell
			// is kept and nothing is drawn at this zoom.
			if(activeServerLayer != null && activeServerLayer.RowColumnRange.Count != 0)
			{
				foreach(WmtsRowColumnRange rowcolum in activeServerLayer.RowColumnRange)
			    {
					if(tileMatrix.Id == rowcolum.Id)
					{
						foreach (TileMatrixCell newcell in cells)
					    {
						// Cells are added once for each matching range. For example, with rows 0
						// to 3 and columns 2 to 5, the cell at row 3 and column 6 is dropped.
						if(double.Parse(newcell.Column.ToString(CultureInfo.InvariantCulture)) >= rowcolum.MinTileColumn
							&& double.Parse(newcell.Column.ToString(CultureInfo.InvariantCulture)) <= rowcolum.MaxTileColumn
							&& double.Parse(newcell.Row.ToString(CultureInfo.InvariantCulture)) >= rowcolum.MinTileRow
							&& double.Parse(newcell.Row.ToString(CultureInfo.InvariantCulture)) <= rowcolum.MaxTileRow)
							newcells.Add(newcell);
					    }	
					}		
				}

				return newcells;
			}
			else
			{
                return cells;
			}
        }

        /// <summary>
        /// Carries one tile request, its cell and the shared result collection from a Parallel.For
        /// iteration into RequestImage.
        /// </summary>
        private class RequestState
        {
            public HttpWebRequest Request;
            public TileMatrixCell Cell;
			public Collection<NativeImageTile> tiles;

			public RequestState(HttpWebRequest request, TileMatrixCell cell, Collection<NativeImageTile> tiles)
            {
                Request = request;
                Cell = cell;
				this.tiles = tiles;
            }
        }

        private void RequestImage(object state)
        {
            RequestState requestState = state as RequestState;
            TileMatrixCell cell = requestState.Cell;
			Collection<NativeImageTile> tiles = requestState.tiles;

            try
            {
                // Goes through SendWebRequest, so the event handlers run for every tile as well as
                // for the capabilities.
                HttpWebResponse response = (HttpWebResponse)SendWebRequest(requestState.Request);

                byte[] bufferToStore = new byte[4096];
                using (Stream responseFromServer = response.GetResponseStream())
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        int sizeReadBytes = 0;
                        // The body is copied in 4096-byte chunks until Read returns zero, since
                        // the response stream's length is not used.
                        do
                        {
                            sizeReadBytes = responseFromServer.Read(bufferToStore, 0, bufferToStore.Length);
                            memoryStream.Write(bufferToStore, 0, sizeReadBytes);
                        }
                        while (sizeReadBytes != 0);

                        NativeImageTile nativeImageTile = new NativeImageTile();
                        nativeImageTile.BoundingBox = cell.BoundingBox;
                        // GetBuffer hands over the stream's internal array without copying it.
                        nativeImageTile.NativeImage = memoryStream.GetBuffer();

						// Parallel iterations add to the same Collection at once, so every add is
						// made under its lock.
						lock (tiles)
                        {
							tiles.Add(nativeImageTile);
                        }
                    }
                }

                response.Close();
            }
            catch (Exception ex)
            {
                // Only the first exception is kept; later ones still add their placeholder but are
                // otherwise dropped.
                if (innerException == null)
                {
                    innerException = ex;
                }

				lock (tiles)
                {
                    NativeImageTile nativeImageTile = new NativeImageTile();
                    nativeImageTile.BoundingBox = cell.BoundingBox;
                    // A placeholder with empty bytes records the failed cell; DrawImage rethrows
                    // the stored exception before any tile is drawn.
                    nativeImageTile.NativeImage = new byte[0];
					tiles.Add(nativeImageTile);
                }
            }
        }

        protected override void DrawExceptionCore(GeoCanvas canvas, Exception e)
        {
            // Text from "Parameter name" onward is kept on its own line and is not wrapped.
            int nameIndex = e.Message.IndexOf("Parameter name", StringComparison.Ordinal);
            int length = e.Message.Length;
            if (nameIndex != -1)
            {
                length = nameIndex;
            }

            // The message is cut into 50-character lines. A 120-character message gives three
            // lines: 0 to 50, 50 to 100 and 100 to 120.
            int loopCount = length / 50;
            if (length % 50 > 0) { loopCount++; }

            StringBuilder newMessage = new StringBuilder();
            for (int i = 0; i < loopCount; i++)
            {
                int start = i * 50;
                int end = start + 50;
                if (end > length)
                {
                    end = length;
                }

                string insertString = e.Message.Substring(start, end - start) + Environment.NewLine;
                newMessage.Append(insertString);
            }

            if (nameIndex != -1)
            {
                newMessage.Append(e.Message.Substring(nameIndex));
            }

            GeoFont exceptionFont = new GeoFont("Arial", 9);
            // The wrapped text is drawn in black 9-point Arial, anchored at the canvas centre, at
            // label level so it sits above the map images.
            canvas.DrawTextWithScreenCoordinate(newMessage.ToString(), exceptionFont, new GeoSolidBrush(GeoColor.FromArgb(255, 0, 0, 0)), canvas.Width / 2f, canvas.Height / 2f, DrawingLevel.LabelLevel);
            canvas.Flush();
        }

        private static int GetCurrentZoomLevelNumber(double newWidth, RectangleShape newTileExtent, GeographyUnit mapUnit)
        {
            ZoomLevelSet zoomLevelSet;
            if (mapUnit == GeographyUnit.Meter)
            {
                // A meter unit uses the spherical Mercator zoom set; any other unit uses the
                // default set.
                zoomLevelSet = new SphericalMercatorZoomLevelSet();
            }
            else
            {
                zoomLevelSet = new ZoomLevelSet(); ;
            }

            ZoomLevel newZoomLevel = zoomLevelSet.GetZoomLevel(newTileExtent, newWidth, mapUnit);
            Collection<ZoomLevel> existingZoomLevelList = zoomLevelSet.GetZoomLevels();
            int newZoomIndex = 0;

            for (int i = 0; i < existingZoomLevelList.Count; i++)
            {
                // The index is found by exact scale equality with the level returned for the
                // extent. When nothing matches, the index stays 0.
                if (newZoomLevel.Scale == existingZoomLevelList[i].Scale)
                {
                    newZoomIndex = i;
                    break;
                }
            }

            return newZoomIndex;
        }

        private Uri GetRESTUri(Uri serverUri, TileMatrixCell cell, int zoomLevel)
        {
            string uri = serverUri.AbsoluteUri;

            // The appended path has the form "1.0.0/roads/default/grid/5/10/12.png": layer, style,
            // set, matrix Id, row, then column. Nothing is inserted before "1.0.0", so the server
            // URI must end with '/'.
            uri += ("1.0.0");
            uri += ("/" + activeLayerName);
            uri += ("/" + activeStyleName);
            uri += ("/" + tileMatrixSetName);
            // The identifier of the set's matrix at the zoom index is the TileMatrix path segment.
            // The subtype of OutputFormat gives the extension, so "image/png" becomes "png" and
            // "image/jpeg" "jpeg".
            uri += ("/" + tileMatrixSets[tileMatrixSetName].TileMatrices[zoomLevel].Id);
            uri += ("/" + cell.Row.ToString(CultureInfo.InvariantCulture));
            uri += ("/" + cell.Column.ToString(CultureInfo.InvariantCulture));
            uri += ("." + outputFormat.Substring(outputFormat.IndexOf('/') + 1).ToLower(CultureInfo.InvariantCulture));

            // Extra parameters are merged into this path the same way as into the KVP query.
            uri = ProcessParameters(uri);
            return new Uri(uri);
        }

        private Uri GetKVPUri(Uri serverUri, TileMatrixCell cell, int zoomLevel)
        {
            string uri = serverUri.AbsoluteUri;

            // Layer, style and set names are inserted without escaping; the Uri constructor below
            // applies its own escaping when parsing.
            uri += ("?service=WMTS&");
            uri += ("request=GetTile&");
            uri += ("version=1.0.0&");
            uri += ("layer=" + activeLayerName + "&");
            uri += ("style=" + activeStyleName + "&");
            // The format is lowercased, so "IMAGE/PNG" is sent as "image/png".
            uri += ("format=" + outputFormat.ToLower(CultureInfo.InvariantCulture) + "&");
            uri += ("TileMatrixSet=" + tileMatrixSetName + "&");
            // The TileMatrix value is the identifier the capabilities give the set's matrix at the
            // zoom index, for example "EPSG:3857:5" or "5".
            uri += ("TileMatrix=" + tileMatrixSets[tileMatrixSetName].TileMatrices[zoomLevel].Id + "&");
            uri += ("TileRow=" + cell.Row.ToString(CultureInfo.InvariantCulture) + "&");
            uri += ("TileCol=" + cell.Column.ToString(CultureInfo.InvariantCulture));

            uri = ProcessParameters(uri);
            return new Uri(uri);
        }

        private string ProcessParameters(string requestString)
        {
            // Each key is looked for as "&key=", ignoring case. If found, its value is replaced up
            // to the next '&' or the end of the string; otherwise "&key=value" is appended. For
            // example, style=dark turns "&style=default&TileMatrixSet=" into
            // "&style=dark&TileMatrixSet=".
            foreach (string key in parameters.Keys)
            {
                string paraName = "&" + key + "=";
                if (requestString.IndexOf(paraName, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    int index = requestString.IndexOf(paraName, StringComparison.OrdinalIgnoreCase) + paraName.Length;
                    string part1 = requestString.Substring(0, index);
                    string part2 = string.Empty;
                    // With no following '&', the old value runs to the end of the string and is
                    // dropped entirely.
                    if (requestString.IndexOf("&", index, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        part2 = requestString.Substring(requestString.IndexOf("&", index, StringComparison.OrdinalIgnoreCase));
                    }

                    requestString = part1 + parameters[key] + part2;
                }
                else
                {
                    requestString = requestString + paraName + parameters[key];
                }
            }

            return requestString;
        }
    }
}
