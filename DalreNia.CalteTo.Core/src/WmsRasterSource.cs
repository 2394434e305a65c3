namespace DalreNia.CalteTo.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// Represents a raster source based on the specified Web Map Service.
    /// </summary>
    [Serializable]
    public class WmsRasterSource : RasterSource
    {
        private const string cacheHeader = "CalteToCore_WmsClient_";

        [System.Reflection.Obfuscation(Exclude = true)]
        private Collection<string> activeLayerNames;
        [System.Reflection.Obfuscation(Exclude = true)]
        private Collection<string> activeStyleNames;
        [NonSerialized]
        private XmlDocument xmlDocument;
        [System.Reflection.Obfuscation(Exclude = true)]
        private ICredentials credentials;
        [System.Reflection.Obfuscation(Exclude = true)]
        private string crs;
        [System.Reflection.Obfuscation(Exclude = true)]
        private string[] exceptionFormats;
        [System.Reflection.Obfuscation(Exclude = true)]
        private string exceptions;
        [System.Reflection.Obfuscation(Exclude = true)]
        private RectangleShape currentExtent;
        [System.Reflection.Obfuscation(Exclude = true)]
        private WmsOnlineResource[] wmsRequests;
        [System.Reflection.Obfuscation(Exclude = true)]
        private int height;
        [System.Reflection.Obfuscation(Exclude = true)]
        private bool hasParsedCapabilities;
        [System.Reflection.Obfuscation(Exclude = true)]
        private bool isTransparent;
        [System.Reflection.Obfuscation(Exclude = true)]
        private string outputFormat;
        [System.Reflection.Obfuscation(Exclude = true)]
        private Dictionary<string, string> parameters;
        [System.Reflection.Obfuscation(Exclude = true)]
        private Collection<string> serverCrss;
        [System.Reflection.Obfuscation(Exclude = true)]
        private Collection<string> serverLayerNames;
        [System.Reflection.Obfuscation(Exclude = true)]
        private Collection<string> serverOutputFormats;
        [System.Reflection.Obfuscation(Exclude = true)]
        private Collection<string> serverFeatureInfoFormats;
        [System.Reflection.Obfuscation(Exclude = true)]
        private Collection<string> serverStyleNames;
        [NonSerialized]
        private WmsServiceDescription serviceDescription;
        [System.Reflection.Obfuscation(Exclude = true)]
        private int timeout;
        [System.Reflection.Obfuscation(Exclude = true)]
        private string version;
        [System.Reflection.Obfuscation(Exclude = true)]
        private WebProxy proxy;
        [System.Reflection.Obfuscation(Exclude = true)]
        private int width;
        [NonSerialized]
        private WmsServerLayer wmsServerLayer;
        [System.Reflection.Obfuscation(Exclude = true)]
        private Uri uri;
        [System.Reflection.Obfuscation(Exclude = true)]
        private bool userSetAxisOrder;
        [System.Reflection.Obfuscation(Exclude = true)]
        private WmsAxisOrder axisOrder;
        [System.Reflection.Obfuscation(Exclude = true)]
        private TimeSpan capabilitesCacheTimeout;

        /// <summary>
        /// Occurs when sending web request.
        /// </summary>
        public event EventHandler<SendingWebRequestEventArgs> SendingWebRequest;

        /// <summary>
        /// Occurs when response of web request is returned
        /// </summary>
        public event EventHandler<SentWebRequestEventArgs> SentWebRequest;

        /// <summary>
        /// Initializes a new instance of the <see cref="WmsRasterSource"/> class.
        /// </summary>
        public WmsRasterSource()
            : this(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WmsRasterSource"/> class with a specified the Uri of Web Map Service.
        /// </summary>
        /// <param name="uri">The Uri of Web Map Service.</param>
        public WmsRasterSource(Uri uri)
            : this(uri, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WmsRasterSource"/> class with a specified the Uri of Web Map Service
        /// and a  Proxy to access to Web Map Service.
        /// </summary>
        /// <param name="uri">The Uri of Web Map Service.</param>
        /// <param name="proxy">A WebProxy to access to Web Map Service.</param>
        public WmsRasterSource(Uri uri, WebProxy proxy)
        {
            this.proxy = proxy;
            this.uri = uri;

            activeLayerNames = new Collection<string>();
            activeStyleNames = new Collection<string>();
            parameters = new Dictionary<string, string>();
            crs = "EPSG:4326";
            timeout = 20000;
            axisOrder = WmsAxisOrder.XY;
            userSetAxisOrder = false;
            capabilitesCacheTimeout = TimeSpan.FromMinutes(10);
        }

        /// <summary>
        /// Sends a web request to Web Map Service.
        /// </summary>
        /// <param name="webRequest">The web request.</param>
        /// <returns>Web response.</returns>
        protected WebResponse SendWebRequest(WebRequest webRequest)
        {
            // Handlers may replace the request in the event args, so the request sent is
            // e.WebRequest, not the original argument.
            SendingWebRequestEventArgs e = new SendingWebRequestEventArgs(webRequest);
            OnSendingWebRequest(e);

            WebResponse response = SendWebRequestCore(e.WebRequest);
            SentWebRequestEventArgs sentwebrequesteventargs = new SentWebRequestEventArgs(response);
            // The response returned is the one left in the event args after the handlers run, so a
            // handler may substitute it.
            OnSentWebRequest(sentwebrequesteventargs);
            return sentwebrequesteventargs.Response;
        }

        /// <summary>
        /// Sends the web request to Web Map Service.
        /// </summary>
        /// <param name="webRequest">The Web request.</param>
        /// <returns>Web response.</returns>
        protected virtual WebResponse SendWebRequestCore(WebRequest webRequest)
        {
            WebResponse webResponse = webRequest.GetResponse();
            return webResponse;
        }

        /// <summary>
        /// Occurs when sending the web request.
        /// </summary>
        /// <param name="e">The SendingWebRequestEventArgs.</param>
        protected virtual void OnSendingWebRequest(SendingWebRequestEventArgs e)
        {
            EventHandler<SendingWebRequestEventArgs> handler = SendingWebRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Occurs when the response from the Web Request is returned.
        /// </summary>
        /// <param name="e">The SentWebRequestEventArgs.</param>
        protected virtual void OnSentWebRequest(SentWebRequestEventArgs e)
        {
            EventHandler<SentWebRequestEventArgs> handler = SentWebRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Gets the name of the active layer.
        /// </summary>
        public Collection<string> ActiveLayerNames
        {
            get { return activeLayerNames; }
        }

        /// <summary>
        /// Gets the name of active style.
        /// </summary>
        public Collection<string> ActiveStyleNames
        {
            get { return activeStyleNames; }
        }

        /// <summary>
        /// Gets or sets the Uri of the Web Map Service.
        /// </summary>
        public Uri Uri
        {
            get { return uri; }
            set { uri = value; }
        }

        /// <summary>
        /// Gets or sets whether the background image is transparent.
        /// </summary>
        public bool IsTransparent
        {
            get { return isTransparent; }
            set { isTransparent = value; }
        }

        /// <summary>
        /// Gets or sets the output format. Defaults to image/png, image/jpeg or image/gif depending on what is supported by the server.
        /// </summary>
        public string OutputFormat
        {
            get { return outputFormat; }
            set { outputFormat = value; }
        }

        /// <summary>
        /// Gets or sets the web proxy to the Web Map Service.
        /// </summary>
        public WebProxy Proxy
        {
            get { return proxy; }
            set { proxy = value; }
        }

        /// <summary>
        /// Gets or sets the timeout in second. Defaults to 20 seconds.
        /// </summary>
        public int TimeoutInSecond
        {
            get { return timeout / 1000; }
            // The value is stored in milliseconds. Inputs of 2147483 or more (int.MaxValue / 1000)
            // are ignored, because multiplying them by 1000 would overflow int. For example, 30 is
            // stored as 30000.
            set { if (value < (int.MaxValue / 1000)) { timeout = value * 1000; } }
        }

        /// <summary>
        /// Gets or sets the ISO shortened name of the projection. Defaults to EPSG:4326.
        /// </summary>
        public string Crs
        {
            get { return crs; }
            set { crs = value; }
        }

        /// <summary>
        /// Gets or sets the credentials for the Web Map Service if it requires credentials.
        /// </summary>
        public ICredentials Credentials
        {
            get { return credentials; }
            set { credentials = value; }
        }

        /// <summary>
        /// Gets or sets the Exceptions parameter of Web Map Service.
        /// </summary>
        public string Exceptions
        {
            get { return exceptions; }
            set { exceptions = value; }
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        public Dictionary<string, string> Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// Gets or sets the axis order of bounding box in request url.
        /// </summary>
        public WmsAxisOrder AxisOrder
        {
            get
            {
                return axisOrder;
            }
            set
            {
                axisOrder = value;
                // Setting this marks the order as user-chosen, so GetRequestUrlCore stops
                // inferring the BBOX order from the CRS code and version.
                userSetAxisOrder = true;
            }
        }

        /// <summary>
        /// Cached capabilities files older than this are ignored and fetched again. Defaults to 10
        /// minutes.
        /// </summary>
        public TimeSpan CapabilitesCacheTimeout { get { return capabilitesCacheTimeout; } set { capabilitesCacheTimeout = value; } }

        /// <summary>
        /// Gets the name list of layers which exist server.
        /// </summary>
        /// <returns>A collection of the name of server layers.</returns>
        public Collection<string> GetServerLayerNames()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            // A copy is returned, so callers cannot change the lists parsed from the server.
            return CloneCollection(serverLayerNames);
        }

        /// <summary>
        /// Gets the name of style which exist server.
        /// </summary>
        /// <returns>A collection of the style name of server.</returns>
        public Collection<string> GetServerStyleNames()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            return CloneCollection(serverStyleNames);
        }

        /// <summary>
        /// Gets the format list which exist server.
        /// </summary>
        /// <returns>A collection of format which server supplied.</returns>
        public Collection<string> GetServerOutputFormats()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            return CloneCollection(serverOutputFormats);
        }

        /// <summary>
        /// Gets the supported spatial reference system name list.
        /// </summary>
        /// <returns>A collection of spatial reference system name.</returns>
        public Collection<string> GetServerCrss()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            return CloneCollection(serverCrss);
        }

        /// <summary>
        /// Gets the Exception format the Web Map Service supports.
        /// </summary>
        /// <returns>A collection of Exception format. Normally defaults to text/xml.</returns>
        public Collection<string> GetServerExceptionFormats()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            return CloneCollection(exceptionFormats);
        }

        /// <summary>
        /// Gets the Web Map Service version.
        /// </summary>
        /// <returns>The Web Map Service version.</returns>
        public string GetServiceVersion()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            return version;
        }

        /// <summary>
        /// Gets the information format list supported by the server.
        /// </summary>
        /// <returns>A collection of information format the server supplies.</returns>
        public Collection<string> GetServerFeatureInfoFormats()
        {
            return CloneCollection(serverFeatureInfoFormats);
        }

        /// <summary>
        /// Gets the server capabilities in XML format.
        /// </summary>
        /// <returns>The server capabilities in xml format.</returns>
        public string GetServerCapabilitiesXml()
        {
            // Returns an empty string until capabilities have been loaded by Open.
            if (xmlDocument != null)
            {
                StringWriter stringWriter = null;
                XmlTextWriter xmlTextWriter = null;
                try
                {
                    stringWriter = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
                    xmlTextWriter = new XmlTextWriter(stringWriter);
                    xmlDocument.WriteTo(xmlTextWriter);
                    return stringWriter.ToString();
                }
                finally
                {
                    if (xmlTextWriter != null)
                    {
                        xmlTextWriter.Close();
                    }

                    if (stringWriter != null)
                    {
                        stringWriter.Dispose();
                    }
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds a request URL for the wms raster source to retrieve the image from the specified extent and size.
        /// </summary>
        /// <param name="worldExtent">The specified extent.</param>
        /// <param name="canvasWidth">The width of the returned image in pixels.</param>
        /// <param name="canvasHeight">The height of the returned image in pixels.</param>
        /// <returns>The request URL to retrieve the image with the given extent and size.</returns>
        public string GetRequestUrl(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            return GetRequestUrlCore(worldExtent, canvasWidth, canvasHeight);
        }

        #region protected Method

        /// <summary>
        /// Gets the request URL to retrieve the image with the given extent and size.
        /// </summary>
        /// <param name="worldExtent">The specific extent of a raster image.</param>
        /// <param name="canvasWidth">The width of the returned image in pixels.</param>
        /// <param name="canvasHeight">The height of the returned image in pixels.</param>
        /// <returns>The request URL to retrieve the image with the given extent and size.</returns>
        protected virtual string GetRequestUrlCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");
            Validators.CheckParameterIsValid(worldExtent, "worldExtent");
            Validators.CheckIfInputValueIsBiggerThan(canvasWidth, "canvasWidth", 0, RangeCheckingInclusion.ExcludeValue);
            Validators.CheckIfInputValueIsBiggerThan(canvasHeight, "canvasHeight", 0, RangeCheckingInclusion.ExcludeValue);
            Validators.CheckWmsImageFormat(outputFormat, serverOutputFormats, uri.ToString());
            Validators.CheckWmsLayerExists(activeLayerNames, serverLayerNames, uri.ToString());
            Validators.CheckWmsStyleExists(activeStyleNames, serverStyleNames, uri.ToString());

            WmsOnlineResource preferredMethod = GetPreferredMethod();

            StringBuilder requestString = new StringBuilder(preferredMethod.OnlineResource);
            if (!preferredMethod.OnlineResource.Contains("?"))
            {
                requestString.Append("?");
            }

            // Ensures the query starts cleanly after "?" or "&", whether or not the online
            // resource already carries its own parameters.
            if (!requestString.ToString().EndsWith("&", StringComparison.OrdinalIgnoreCase) && !requestString.ToString().EndsWith("?", StringComparison.OrdinalIgnoreCase))
            {
                requestString.Append("&");
            }

            requestString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "REQUEST=GetMap");
            requestString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "&WIDTH={0}&HEIGHT={1}", canvasWidth, canvasHeight);

            requestString.Append("&LAYERS=");
            if (activeLayerNames != null && activeLayerNames.Count > 0)
            {
                foreach (string layerName in activeLayerNames)
                {
                    requestString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},", layerName);
                }

                // Drops the trailing comma from the last name. With no active layers the URL keeps
                // an empty "LAYERS=".
                requestString.Remove(requestString.Length - 1, 1);
            }

            requestString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "&FORMAT={0}", outputFormat);

            if (isTransparent)
            {
                requestString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "&TRANSPARENT=TRUE");
            }

            // A "version" key in Parameters (any case) overrides the version read from the
            // capabilities. This changes both the CRS/SRS parameter name and the inferred BBOX
            // axis order.
            foreach (string key in parameters.Keys)
            {
                if (key.ToLower() == "version")
                {
                    version = parameters[key];
                }
            }

            // WMS 1.3.x names the projection parameter CRS, while earlier versions use SRS.
            if (version.Contains("1.3."))
            {
                requestString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "&CRS={0}", crs);
            }
            else
            {
                requestString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "&SRS={0}", crs);
            }

            if (userSetAxisOrder)
            {
                // XY emits minX,minY,maxX,maxY from the extent's corners. For example, upper-left
                // (-180,90) and lower-right (180,-90) give "-180,-90,180,90". The other order
                // swaps each pair, giving "-90,-180,90,180".
                if (axisOrder == WmsAxisOrder.XY || axisOrder == WmsAxisOrder.Default)
                {
                    requestString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "&BBOX={0},{1},{2},{3}", worldExtent.UpperLeftPoint.X, worldExtent.LowerRightPoint.Y, worldExtent.LowerRightPoint.X, worldExtent.UpperLeftPoint.Y);
                }
                else
                {
                    requestString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "&BBOX={1},{0},{3},{2}", worldExtent.UpperLeftPoint.X, worldExtent.LowerRightPoint.Y, worldExtent.LowerRightPoint.X, worldExtent.UpperLeftPoint.Y);
                }
            }
            else
            {
                // The part of Crs after the first colon must parse as an integer, otherwise
                // int.Parse throws. Codes from 4000 to 5000 inclusive on a 1.3.x server get the
                // swapped (Y,X) order; everything else gets X,Y.
                int colonIndex = crs.IndexOf(":");
                string authorityCode = crs.Substring(colonIndex + 1);

                if (int.Parse(authorityCode) >= 4000 && int.Parse(authorityCode) <= 5000 && version.Contains("1.3."))
                {
                    requestString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "&BBOX={1},{0},{3},{2}", worldExtent.UpperLeftPoint.X, worldExtent.LowerRightPoint.Y, worldExtent.LowerRightPoint.X, worldExtent.UpperLeftPoint.Y);
                }
                else
                {
                    requestString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "&BBOX={0},{1},{2},{3}", worldExtent.UpperLeftPoint.X, worldExtent.LowerRightPoint.Y, worldExtent.LowerRightPoint.X, worldExtent.UpperLeftPoint.Y);
                }
            }
            requestString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "&VERSION={0}", version);
            requestString.Append("&STYLES=");
            if (activeStyleNames != null && activeStyleNames.Count > 0)
            {
                foreach (string styleName in activeStyleNames)
                {
                    requestString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},", styleName);
                }

                // Same trailing-comma removal as for layers. With no active styles the URL keeps
                // an empty "STYLES=".
                requestString.Remove(requestString.Length - 1, 1);
            }

            if (!string.IsNullOrEmpty(exceptions))
            {
                requestString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "&EXCEPTIONS={0}", exceptions);
            }
            string url = requestString.ToString();
            // User parameters are applied last, so they replace any value this method already
            // wrote for the same key, or are appended when absent.
            if (this.parameters.Count > 0)
            {
                url = ProcessParameters(requestString.ToString());
            }
            return url;
        }

        /// <summary>
        /// Returns the width, in pixels, of the raster.
        /// </summary>
        /// <returns>The width, in pixels, of the raster.</returns>
        protected override int GetImageWidthCore()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            return width;
        }

        /// <summary>
        /// Returns the height, in pixels, of the raster.
        /// </summary>
        /// <returns>The height, in pixels, of the raster.</returns>
        protected override int GetImageHeightCore()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            return height;
        }

        /// <summary>
        /// Opens the raster source.
        /// </summary>
        protected override void OpenCore()
        {
            // Capabilities are parsed only once per open. CloseCore clears the flag, so the next
            // Open reads them again, from the file cache when it is still fresh.
            if (!hasParsedCapabilities)
            {
                // The collections are recreated before parsing because ParseRequest and the Set*
                // methods only append to them.
                serverOutputFormats = new Collection<string>();
                serverFeatureInfoFormats = new Collection<string>();
                serverLayerNames = new Collection<string>();
                serverStyleNames = new Collection<string>();
                serverCrss = new Collection<string>();

                // This must run first: it fills wmsRequests, the format lists and wmsServerLayer,
                // which the following calls walk.
                ProcessCapabilities(uri.ToString());
                SetServerLayerNames(wmsServerLayer);
                SetServerStyleNames(wmsServerLayer);
                SetServerCrsNames(wmsServerLayer);
                SetDefaultOutputFormat();

                hasParsedCapabilities = true;
            }
        }

        /// <summary>
        /// Closes the raster source.
        /// </summary>
        protected override void CloseCore()
        {
            hasParsedCapabilities = false;
        }

        /// <summary>
        /// Gets the bounding box of WMS raster source.
        /// </summary>
        /// <returns>The bounding box of WMS raster source.</returns>
        protected override RectangleShape GetBoundingBoxCore()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);

            RectangleShape rectangleShape = wmsServerLayer.BoudingBox;

            // When the root layer has no box, the result is built from the direct children only.
            // It stays null when none of them has a box.
            if (rectangleShape == null)
            {
                foreach (WmsServerLayer layer in wmsServerLayer.ChildLayers)
                {
                    if (rectangleShape == null)
                    {
                        rectangleShape = layer.BoudingBox;
                    }
                    else
                    {
                        rectangleShape.ExpandToInclude(layer.BoudingBox);
                    }
                }
            }

            return rectangleShape;
        }

        /// <summary>
        /// Returns the image within the specified extent and width, in pixels.
        /// </summary>
        /// <param name="canvasWidth">The width of the returned image in pixels.</param>
        /// <param name="canvasHeight">The height of the returned image in pixels.</param>
        /// <param name="worldExtent">The specified extent.</param>
        /// <returns>A raster image.</returns>
        protected override GeoImage GetImageCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");
            Validators.CheckParameterIsValid(worldExtent, "worldExtent");
            Validators.CheckIfInputValueIsBiggerThan(canvasWidth, "canvasWidth", 0, RangeCheckingInclusion.ExcludeValue);
            Validators.CheckIfInputValueIsBiggerThan(canvasHeight, "canvasHeight", 0, RangeCheckingInclusion.ExcludeValue);
            Validators.CheckWmsImageFormat(outputFormat, serverOutputFormats, uri.ToString());
            Validators.CheckWmsLayerExists(activeLayerNames, serverLayerNames, uri.ToString());
            Validators.CheckWmsStyleExists(activeStyleNames, serverStyleNames, uri.ToString());

            // Width, height and extent are kept so BuildWmsGetFeatureInfoUri can reuse them.
            // Feature info therefore refers to the last image requested.
            width = canvasWidth;
            height = canvasHeight;
            currentExtent = worldExtent;
            WmsOnlineResource preferredMethod = GetPreferredMethod();

            string strRequest = GetRequestUrl(worldExtent, canvasWidth, canvasHeight);

            Uri uriRequest = new Uri(strRequest);
            WebRequest webRequest = WebRequest.Create(uriRequest);
            webRequest.Method = preferredMethod.Type;
            webRequest.Timeout = timeout;

            if (credentials != null)
            {
                webRequest.Credentials = credentials;
            }
            else
            {
                webRequest.Credentials = CredentialCache.DefaultCredentials;
            }

            if (proxy != null)
            {
                webRequest.Proxy = proxy;
            }

            GeoImage geoImage = null;
            HttpWebResponse response = null;

            try
            {
                response = (HttpWebResponse)SendWebRequest(webRequest);

                Bitmap bm;
                // Image responses are re-encoded to PNG in memory, whatever format the server
                // sent.
                if (response.ContentType.StartsWith("image", StringComparison.OrdinalIgnoreCase))
                {
                    bm = new Bitmap(response.GetResponseStream());
                    Stream tileStream = new MemoryStream();
                    bm.Save(tileStream, ImageFormat.Png);
                    bm.Dispose();
                    geoImage = new GeoImage(tileStream);
                }
                else if (response.ContentType.EndsWith("xml", StringComparison.OrdinalIgnoreCase))
                {
                    XmlTextReader xmlTextReader = new XmlTextReader(response.GetResponseStream());
                    // DTDs are ignored and no resolver is set, so loading the response never
                    // fetches external resources.
                    xmlTextReader.DtdProcessing = DtdProcessing.Ignore;
                    xmlTextReader.XmlResolver = null;
                    XmlDocument wmsResponseXmlDocument = new System.Xml.XmlDocument();
                    wmsResponseXmlDocument.XmlResolver = null;
                    wmsResponseXmlDocument.Load(xmlTextReader);
                    bm = null;
                    Graphics graphics = null;
                    try
                    {
                        bm = new Bitmap(canvasWidth, canvasHeight);
                        graphics = Graphics.FromImage(bm);
                        graphics.Clear(Color.Transparent);
                        string formattedErrorMessage = string.Empty;
                        if (wmsResponseXmlDocument.SelectSingleNode("ServiceExceptionReport/ServiceException") != null)
                        {
                            string message = wmsResponseXmlDocument.SelectSingleNode("ServiceExceptionReport/ServiceException").InnerText;
                            formattedErrorMessage = GetFormattedErrorMessage(message, canvasWidth);
                        }

                        // The text starts 8 pixels from the left, at half the canvas height. When
                        // no ServiceException node exists, an empty string is drawn and the image
                        // stays blank.
                        graphics.DrawString(formattedErrorMessage, new Font("Consolas", 12f), new SolidBrush(Color.Black), 8.0F, (float)(canvasHeight / 2));
                        Stream imageStream = new MemoryStream();
                        bm.Save(imageStream, ImageFormat.Png);
                        geoImage = new GeoImage(imageStream);
                    }
                    finally
                    {
                        if (graphics != null)
                        {
                            graphics.Dispose();
                        }

                        if (bm != null)
                        {
                            bm.Dispose();
                        }
                    }
                }

                response.Close();
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }

            return geoImage;
        }
        #endregion

        /// <summary>
        /// Inserts a line break every width / 10 characters so the message fits across the canvas.
        /// Each insertion shifts later text, so breaks after the first come slightly earlier in the
        /// original message. For example, a width of 400 breaks first before character 40.
        /// </summary>
        private static string GetFormattedErrorMessage(string message, int width)
        {
            StringBuilder formattedMessage = new StringBuilder(message);

            for (int i = width / 10; width >= 10 && i < message.Length; i = i + (width / 10))
            {
                formattedMessage.Insert(i, System.Environment.NewLine);
            }

            return formattedMessage.ToString();
        }

        /// <summary>
        /// Prefers a GET endpoint, then POST, otherwise the first one listed. Type is compared
        /// case-insensitively, because it holds the capabilities element name, for example "Get".
        /// </summary>
        private WmsOnlineResource GetPreferredMethod()
        {
            for (int i = 0; i < wmsRequests.Length; i++)
            {
                if (wmsRequests[i].Type.ToUpperInvariant() == "GET")
                {
                    return wmsRequests[i];
                }
            }

            for (int i = 0; i < wmsRequests.Length; i++)
            {
                if (wmsRequests[i].Type.ToUpperInvariant() == "POST")
                {
                    return wmsRequests[i];
                }
            }

            return wmsRequests[0];
        }

        /// <summary>
        /// Each key is matched as "&amp;key=" without regard to case. An existing value is replaced
        /// up to the next '&amp;', and a missing key is appended. For example, key "format" with
        /// value "image/jpeg" turns "&amp;FORMAT=image/png&amp;X=1" into
        /// "&amp;FORMAT=image/jpeg&amp;X=1".
        /// </summary>
        private string ProcessParameters(string requestString)
        {
            foreach (string key in parameters.Keys)
            {
                string subString = "&" + key + "=";
                // Add the parameter if it is Missing
                if (requestString.IndexOf(subString, StringComparison.OrdinalIgnoreCase) == -1)
                {
                    requestString = requestString + subString + parameters[key];
                }
                else
                {
                    // Find index after Substring "&SERVICE="
                    int start = requestString.IndexOf(subString, StringComparison.OrdinalIgnoreCase) + subString.Length;
                    string parsedstring = requestString.Substring(0, start);
                    string rest = string.Empty;
                    if (requestString.IndexOf("&", start, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        rest = requestString.Substring(requestString.IndexOf("&", start, StringComparison.OrdinalIgnoreCase));
                    }

                    requestString = parsedstring + parameters[key] + rest;
                }
            }

            return requestString;
        }

        private void SetDefaultOutputFormat()
        {
            // This runs only when the caller has not set a format. The order of preference is PNG,
            // JPEG, GIF, then the first GDI+ encoder MIME type the server lists. If none match,
            // the format stays unset.
            if (string.IsNullOrEmpty(outputFormat))
            {
                if (serverOutputFormats.Contains("image/png"))
                {
                    outputFormat = "image/png";
                }
                else if (serverOutputFormats.Contains("image/jpeg"))
                {
                    outputFormat = "image/jpeg";
                }
                else if (serverOutputFormats.Contains("image/gif"))
                {
                    outputFormat = "image/gif";
                }
                else
                {
                    foreach (ImageCodecInfo imageCodecInfo in ImageCodecInfo.GetImageEncoders())
                    {
                        if (serverOutputFormats.Contains(imageCodecInfo.MimeType))
                        {
                            outputFormat = imageCodecInfo.MimeType;
                            break;
                        }
                    }
                }
            }
        }

        private void SetServerLayerNames(WmsServerLayer serverLayer)
        {
            // Nameless layers are grouping nodes and are skipped. Duplicate names are added only
            // once.
            if (!string.IsNullOrEmpty(serverLayer.Name) && !serverLayerNames.Contains(serverLayer.Name))
            {
                serverLayerNames.Add(serverLayer.Name);
            }

            for (int i = 0; i < serverLayer.ChildLayers.Length; i++)
            {
                SetServerLayerNames(serverLayer.ChildLayers[i]);
            }
        }

        private void SetServerStyleNames(WmsServerLayer serverLayer)
        {
            // Style names are collected from every layer, including duplicates and styles
            // inherited through SetSubLayersDefaultAttributes.
            for (int i = 0; i < serverLayer.Styles.Length; i++)
            {
                if (serverLayer.Styles[i].Name != null)
                {
                    serverStyleNames.Add(serverLayer.Styles[i].Name);
                }
            }

            foreach (WmsServerLayer layer in serverLayer.ChildLayers)
            {
                SetServerStyleNames(layer);
            }
        }

        private void SetServerCrsNames(WmsServerLayer serverLayer)
        {
            for (int i = 0; i < serverLayer.Crs.Length; i++)
            {
                if (!string.IsNullOrEmpty(serverLayer.Crs[i]) && !serverCrss.Contains(serverLayer.Crs[i]))
                {
                    serverCrss.Add(serverLayer.Crs[i]);
                }
            }

            foreach (WmsServerLayer layer in serverLayer.ChildLayers)
            {
                SetServerCrsNames(layer);
            }
        }

        /// <summary>
        /// A child layer with no styles of its own takes its parent's style array. The walk is
        /// top-down, so inherited styles pass on to grandchildren.
        /// </summary>
        private void SetSubLayersDefaultAttributes(WmsServerLayer layer)
        {
            for (int i = 0; i < layer.ChildLayers.Length; i++)
            {
                if (layer.ChildLayers[i].Styles.Length == 0)
                {
                    layer.ChildLayers[i].Styles = layer.Styles;
                }

                SetSubLayersDefaultAttributes(layer.ChildLayers[i]);
            }
        }

        private void ProcessCapabilities(string url)
        {
            StringBuilder requestCapabilities = new StringBuilder(url);
            if (!url.Contains("?"))
            {
                requestCapabilities.Append("?");
            }

            if (!requestCapabilities.ToString().EndsWith("&", StringComparison.OrdinalIgnoreCase) && !requestCapabilities.ToString().EndsWith("?", StringComparison.OrdinalIgnoreCase))
            {
                requestCapabilities.Append("&");
            }

            // SERVICE and REQUEST are appended only when the URL does not already contain them
            // (case-insensitive). For example, ".../wms" becomes
            // ".../wms?SERVICE=WMS&REQUEST=GetCapabilities&".
            if (!url.ToUpperInvariant().Contains("SERVICE=WMS"))
            {
                requestCapabilities.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "SERVICE=WMS&");
            }

            if (!url.ToUpperInvariant().Contains("REQUEST=GETCAPABILITIES"))
            {
                requestCapabilities.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "REQUEST=GetCapabilities&");
            }

            string requestString = requestCapabilities.ToString();
            // The file cache is checked before the network. A freshly fetched document is written
            // back so later opens within the timeout skip the request.
            xmlDocument = GetCacheXml(requestString);

            if (xmlDocument == null)
            {
                xmlDocument = GetRemoteXml(requestString, proxy, credentials);
                CacheXml(requestString, xmlDocument);
            }

            if (xmlDocument != null)
            {
                XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
                ParseCapabilities(xmlDocument, xmlNamespaceManager);
            }
        }

        private void CacheXml(string requestCapabilities, XmlDocument xmlDocument)
        {
            const string fileExtension = ".xml";

            // The file name comes from the request string's hash code. GetCacheXml recomputes it
            // from the same string to find the file.
            string hash = requestCapabilities.GetHashCode().ToString();

            string tempPath = Path.GetTempPath() + "CalteTo\\WmsLayer\\" + hash + fileExtension;
            if (!Directory.Exists(Path.GetDirectoryName(tempPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(tempPath));
            }

            try
            {
                // Only FileLoadException is swallowed; other I/O errors from Save propagate to
                // Open.
                xmlDocument.Save(tempPath);
            }
            catch (FileLoadException)
            {
            }
        }

        private XmlDocument GetCacheXml(string requestCapabilities)
        {
            XmlDocument xmlDocument = null;
            string hash = requestCapabilities.GetHashCode().ToString();

            string tempPath = Path.GetTempPath() + "CalteTo\\WmsLayer\\" + hash + ".xml";
            if (!Directory.Exists(Path.GetDirectoryName(tempPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(tempPath));
            }

            DirectoryInfo directoryInfo = new DirectoryInfo(Path.GetTempPath() + "CalteTo\\WmsLayer\\");

            FileInfo[] fileInfos = directoryInfo.GetFiles();
            foreach (FileInfo fileInfo in fileInfos)
            {
                if (fileInfo.FullName.Contains(hash))
                {
                    // Freshness is judged by the file's last write time against
                    // CapabilitesCacheTimeout. Stale files are left in place and overwritten after
                    // the next fetch.
                    DateTime lastTime = File.GetLastWriteTime(fileInfo.FullName);

                    //if the interval between now and last write time is bigger than the specified capabilitesCacheTimeout, the cached capablities will be regarded as invalid
                    if (DateTime.Now.Subtract(lastTime) < capabilitesCacheTimeout)
                    {
                        xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = null;
                        xmlDocument.Load(fileInfo.FullName);
                        break;
                    }
                }
            }

            return xmlDocument;
        }

        private XmlDocument GetRemoteXml(string requestCapabilities, WebProxy proxy, ICredentials credentials)
        {
            XmlDocument wmsResponseXmlDocument = null;

            Stream responseStream = null;
            try
            {
                WebRequest webRequest = WebRequest.Create(requestCapabilities);
                if (credentials != null)
                {
                    webRequest.Credentials = credentials;
                }
                else
                {
                    webRequest.Credentials = CredentialCache.DefaultCredentials;
                }

                webRequest.Proxy = proxy;
                WebResponse response = SendWebRequest(webRequest);
                responseStream = response.GetResponseStream();

                // Passing the request URL as the base URI lets relative references in the document
                // resolve against it. External resolution stays off.
                XmlTextReader xmlTextReader = new XmlTextReader(requestCapabilities, responseStream);
                xmlTextReader.DtdProcessing = DtdProcessing.Ignore;
                xmlTextReader.XmlResolver = null;
                wmsResponseXmlDocument = new System.Xml.XmlDocument();
                wmsResponseXmlDocument.XmlResolver = null;
                wmsResponseXmlDocument.Load(xmlTextReader);
            }
            finally
            {
                if (responseStream != null)
                {
                    responseStream.Close();
                }
            }

            return wmsResponseXmlDocument;
        }

        private void ParseCapabilities(XmlDocument xmlDocument, XmlNamespaceManager namespaceManager)
        {
            if (xmlDocument.DocumentElement.Attributes["version"] != null)
            {
                version = xmlDocument.DocumentElement.Attributes["version"].Value;

                // The "sm" prefix is bound to the WMS namespace only for exact 1.3.x versions
                // (five characters, such as "1.3.0"). Otherwise it maps to the empty namespace, so
                // unqualified elements in older capabilities still match.
                namespaceManager.AddNamespace(string.Empty, "http://www.opengis.net/wms");

                if (version.Contains("1.3.") && version.Length == 5)
                {
                    namespaceManager.AddNamespace("sm", "http://www.opengis.net/wms");
                }
                else
                {
                    namespaceManager.AddNamespace("sm", "");
                }

                namespaceManager.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
                namespaceManager.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            }

            XmlNode nodeServiceDescription = xmlDocument.DocumentElement.SelectSingleNode("sm:Service", namespaceManager);
            XmlNode nodeCapability = xmlDocument.DocumentElement.SelectSingleNode("sm:Capability", namespaceManager);

            if (nodeServiceDescription != null)
            {
                ParseServiceDescription(nodeServiceDescription, namespaceManager);
            }

            if (nodeCapability != null)
            {
                ParseCapability(nodeCapability, namespaceManager);
            }
        }

        private void ParseServiceDescription(XmlNode nodeServiceDescription, XmlNamespaceManager namespaceManager)
        {
            serviceDescription.Title = ParseOneNode(nodeServiceDescription, "sm:Title", namespaceManager);
            serviceDescription.OnlineResource = ParseOneNode(nodeServiceDescription, "sm:OnlineResource/@xlink:href", namespaceManager);
            serviceDescription.Abstract = ParseOneNode(nodeServiceDescription, "sm:Abstract", namespaceManager);
            serviceDescription.Fees = ParseOneNode(nodeServiceDescription, "sm:Fees", namespaceManager);
            serviceDescription.AccessConstraints = ParseOneNode(nodeServiceDescription, "sm:AccessConstraints", namespaceManager);
            XmlNodeList keyWordList = nodeServiceDescription.SelectNodes("sm:KeywordList/sm:Keyword", namespaceManager);

            if (keyWordList != null)
            {
                serviceDescription.KeyWords = new string[keyWordList.Count];
                for (int i = 0; i <= keyWordList.Count - 1; i++)
                {
                    serviceDescription.KeyWords[i] = keyWordList[i].InnerText;
                }
            }

            serviceDescription.contactInformation = new WmsContactInformation();
            serviceDescription.contactInformation.address.Address = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactAddress/sm:Address", namespaceManager);
            serviceDescription.contactInformation.address.AddressType = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactAddress/sm:AddressType", namespaceManager);
            serviceDescription.contactInformation.address.City = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactAddress/sm:City", namespaceManager);
            serviceDescription.contactInformation.address.Country = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactAddress/sm:Country", namespaceManager);
            serviceDescription.contactInformation.address.PostCode = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactAddress/sm:PostCode", namespaceManager);
            serviceDescription.contactInformation.address.StateOrProvince = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactAddress/sm:StateOrProvince", namespaceManager);
            serviceDescription.contactInformation.ElectronicMailAddress = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactElectronicMailAddress", namespaceManager);
            serviceDescription.contactInformation.FacsimileTelephone = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactFacsimileTelephone", namespaceManager);
            serviceDescription.contactInformation.personPrimary.Organization = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactPersonPrimary/sm:ContactOrganisation", namespaceManager);
            serviceDescription.contactInformation.personPrimary.Person = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactPersonPrimary/sm:ContactPerson", namespaceManager);
            serviceDescription.contactInformation.VoiceTelephone = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactVoiceTelephone", namespaceManager);
        }

        private static string ParseOneNode(XmlNode node, string nodeName, XmlNamespaceManager namespaceManager)
        {
            XmlNode found = node.SelectSingleNode(nodeName, namespaceManager);
            if (found != null)
            {
                return found.InnerText;
            }
            else
            {
                return null;
            }
        }

        private void ParseCapability(XmlNode nodeCapability, XmlNamespaceManager namespaceManager)
        {
            XmlNode xnRequest = nodeCapability.SelectSingleNode("sm:Request", namespaceManager);
            if (xnRequest == null)
            {
                // A capabilities document without a Request or a root Layer element is rejected.
                // The Exception element is optional.
                throw new ArgumentException(ExceptionDescription.WmsRequestParaNotExists);
            }

            ParseRequest(xnRequest, namespaceManager);
            XmlNode xnLayer = nodeCapability.SelectSingleNode("sm:Layer", namespaceManager);

            if (xnLayer == null)
            {
                throw new ArgumentException(ExceptionDescription.WmsNoLayerExists);
            }

            wmsServerLayer = ParseLayer(xnLayer, namespaceManager);
            SetSubLayersDefaultAttributes(wmsServerLayer);
            XmlNode xnException = nodeCapability.SelectSingleNode("sm:Exception", namespaceManager);
            if (xnException != null)
            {
                ParseExceptions(xnException, namespaceManager);
            }
        }

        private void ParseRequest(XmlNode xmlRequestNode, XmlNamespaceManager namespaceManager)
        {
            XmlNode xnGetMap = xmlRequestNode.SelectSingleNode("sm:GetMap", namespaceManager);
            XmlNode xnHttp = xnGetMap.SelectSingleNode("sm:DCPType/sm:HTTP", namespaceManager);

            if (xnHttp != null && xnHttp.HasChildNodes)
            {
                // Each child of the HTTP element (such as Get or Post) becomes one endpoint, and
                // its element name becomes the method type.
                wmsRequests = new WmsOnlineResource[xnHttp.ChildNodes.Count];
                for (int i = 0; i <= xnHttp.ChildNodes.Count - 1; i++)
                {
                    WmsOnlineResource wmsOnlineResource = new WmsOnlineResource();
                    wmsOnlineResource.Type = xnHttp.ChildNodes[i].Name;
                    wmsOnlineResource.OnlineResource = xnHttp.ChildNodes[i].SelectSingleNode("sm:OnlineResource", namespaceManager).Attributes["xlink:href"].InnerText;
                    wmsRequests[i] = wmsOnlineResource;
                }
            }

            XmlNodeList xnlOutPutFormat = xnGetMap.SelectNodes("sm:Format", namespaceManager);
            for (int i = 0; i <= xnlOutPutFormat.Count - 1; i++)
            {
                serverOutputFormats.Add(xnlOutPutFormat[i].InnerText);
            }

            XmlNodeList xnlInfoFormat = xmlRequestNode.SelectNodes("sm:GetFeatureInfo/sm:Format", namespaceManager);
            for (int i = 0; i <= xnlInfoFormat.Count - 1; i++)
            {
                serverFeatureInfoFormats.Add(xnlInfoFormat[i].InnerText);
            }
        }

        private WmsServerLayer ParseLayer(XmlNode xmlLayer, XmlNamespaceManager namespaceManager)
        {
            WmsServerLayer wmsServerLayer = new WmsServerLayer();
            wmsServerLayer.Name = ParseOneNode(xmlLayer, "sm:Name", namespaceManager);
            wmsServerLayer.Title = ParseOneNode(xmlLayer, "sm:Title", namespaceManager);
            wmsServerLayer.Abstract = ParseOneNode(xmlLayer, "sm:Abstract", namespaceManager);
            XmlAttribute xmlQueryable = xmlLayer.Attributes["queryable"];
            // The layer counts as queryable only when the attribute is exactly "1".
            wmsServerLayer.Queryable = (xmlQueryable != null && xmlQueryable.InnerText == "1");

            XmlNodeList xmlKeyWordList = xmlLayer.SelectNodes("sm:KeywordList/sm:Keyword", namespaceManager);
            if (xmlKeyWordList != null)
            {
                wmsServerLayer.KeyWords = new string[xmlKeyWordList.Count];
                for (int i = 0; i <= xmlKeyWordList.Count - 1; i++)
                {
                    wmsServerLayer.KeyWords[i] = xmlKeyWordList[i].InnerText;
                }
            }

            XmlNodeList xmlNodeListCrs = xmlLayer.SelectNodes("sm:CRS", namespaceManager);
            XmlNodeList xmlNodeListSrs = xmlLayer.SelectNodes("sm:SRS", namespaceManager);

            // 1.3.x servers list CRS elements and older ones list SRS elements. SRS is read only
            // when no CRS element exists.
            if (xmlNodeListCrs != null && xmlNodeListCrs.Count > 0)
            {
                wmsServerLayer.Crs = new string[xmlNodeListCrs.Count];
                for (int i = 0; i <= xmlNodeListCrs.Count - 1; i++)
                {
                    wmsServerLayer.Crs[i] = xmlNodeListCrs[i].InnerText;
                }
            }
            else
            {
                wmsServerLayer.Crs = new string[xmlNodeListSrs.Count];
                for (int i = 0; i <= xmlNodeListSrs.Count - 1; i++)
                {
                    wmsServerLayer.Crs[i] = xmlNodeListSrs[i].InnerText;
                }
            }
            XmlNode xmlResult;
            XmlNodeList xmlNodeListStyle = xmlLayer.SelectNodes("sm:Style", namespaceManager);
            if (xmlNodeListStyle != null)
            {
                wmsServerLayer.Styles = new WmsLayerStyle[xmlNodeListStyle.Count];
                for (int i = 0; i <= xmlNodeListStyle.Count - 1; i++)
                {

                    wmsServerLayer.Styles[i].Name = ParseOneNode(xmlNodeListStyle[i], "sm:Name", namespaceManager);
                    wmsServerLayer.Styles[i].Title = ParseOneNode(xmlNodeListStyle[i], "sm:Title", namespaceManager);
                    wmsServerLayer.Styles[i].Abstract = ParseOneNode(xmlNodeListStyle[i], "sm:Abstract", namespaceManager);

                    xmlResult = xmlNodeListStyle[i].SelectSingleNode("sm:LegendUrl", namespaceManager);
                    if (xmlResult != null)
                    {
                        wmsServerLayer.Styles[i].lengendUrl = new WmsStyleLegend();
                        // When a LegendUrl element exists, its width and height attributes and its
                        // OnlineResource and Format children must be present, otherwise parsing
                        // throws.
                        int width = int.Parse(xmlResult.Attributes["width"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                        int height = int.Parse(xmlResult.Attributes["height"].InnerText, System.Globalization.CultureInfo.InvariantCulture);

                        wmsServerLayer.Styles[i].lengendUrl.Width = width;
                        wmsServerLayer.Styles[i].lengendUrl.Height = height;
                        wmsServerLayer.Styles[i].lengendUrl.OnLineResource.OnlineResource = xmlResult.SelectSingleNode("sm:OnlineResource", namespaceManager).Attributes["xlink:href"].InnerText;
                        wmsServerLayer.Styles[i].lengendUrl.OnLineResource.Type = xmlResult.SelectSingleNode("sm:Format", namespaceManager).InnerText;
                    }

                    xmlResult = xmlNodeListStyle[i].SelectSingleNode("sm:StyleSheetURL", namespaceManager);
                    if (xmlResult != null)
                    {
                        wmsServerLayer.Styles[i].styleSheetUrl = new WmsOnlineResource();
                        wmsServerLayer.Styles[i].styleSheetUrl.OnlineResource = xmlResult.SelectSingleNode("sm:OnlineResource", namespaceManager).Attributes["xlink:href"].InnerText;
                    }
                }
            }

            XmlNodeList xmlNodeListSubLayer = xmlLayer.SelectNodes("sm:Layer", namespaceManager);
            if (xmlNodeListSubLayer != null)
            {
                wmsServerLayer.ChildLayers = new WmsServerLayer[xmlNodeListSubLayer.Count];
                for (int i = 0; i <= xmlNodeListSubLayer.Count - 1; i++)
                {
                    wmsServerLayer.ChildLayers[i] = ParseLayer(xmlNodeListSubLayer[i], namespaceManager);
                }
            }

            // LatLonBoundingBox takes precedence over BoundingBox, and only the first matching
            // element is read.
            xmlResult = xmlLayer.SelectSingleNode("sm:LatLonBoundingBox", namespaceManager);
            if (xmlResult == null)
            {
                xmlResult = xmlLayer.SelectSingleNode("sm:BoundingBox", namespaceManager);
            }

            if (xmlResult != null)
            {
                double minX = double.Parse(xmlResult.Attributes["minx"].Value, System.Globalization.CultureInfo.InvariantCulture);
                double minY = double.Parse(xmlResult.Attributes["miny"].Value, System.Globalization.CultureInfo.InvariantCulture);
                double maxX = double.Parse(xmlResult.Attributes["maxx"].Value, System.Globalization.CultureInfo.InvariantCulture);
                double maxY = double.Parse(xmlResult.Attributes["maxy"].Value, System.Globalization.CultureInfo.InvariantCulture);
                // Stored as upper-left (minX, maxY) and lower-right (maxX, minY).
                wmsServerLayer.BoudingBox = new RectangleShape(minX, maxY, maxX, minY);
            }

            return wmsServerLayer;
        }

        private void ParseExceptions(XmlNode xnException, XmlNamespaceManager namespaceManager)
        {
            XmlNodeList xnlExceptionFormat = xnException.SelectNodes("sm:Format", namespaceManager);

            if (xnlExceptionFormat != null)
            {
                exceptionFormats = new string[xnlExceptionFormat.Count];
                for (int i = 0; i <= xnlExceptionFormat.Count - 1; i++)
                {
                    exceptionFormats[i] = xnlExceptionFormat[i].InnerText;
                }
            }
        }

        private static Collection<string> CloneCollection(IEnumerable<string> collection)
        {
            Collection<string> result = new Collection<string>();
            foreach (string str in collection)
            {
                result.Add(str);
            }

            return result;
        }

        /// <summary>
        /// Builds the Uri of Web Map Service.
        /// </summary>
        /// <param name="screenPointF">The screen point.</param>
        /// <param name="infoFormat">The information format of feature info.</param>
        /// <param name="maxFeatures">The max features.</param>
        /// <returns>Uri of Web Map Service.</returns>
        protected virtual Uri BuildWmsGetFeatureInfoUri(ScreenPointF screenPointF, string infoFormat, int maxFeatures)
        {
            // Rebuild the query WMS uri
            UriBuilder uri = new UriBuilder(this.Uri);
            StringBuilder queryUrl = new StringBuilder();
            StringBuilder layersString = new StringBuilder();
            StringBuilder styleString = new StringBuilder();

            if (ActiveLayerNames != null && ActiveLayerNames.Count > 0)
            {
                foreach (string layerName in ActiveLayerNames)
                {
                    layersString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},", layerName);
                }
                layersString.Remove(layersString.Length - 1, 1);
            }

            if (ActiveStyleNames != null && ActiveStyleNames.Count > 0)
            {
                foreach (string styleName in ActiveStyleNames)
                {
                    styleString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},", styleName);
                }
                styleString.Remove(styleString.Length - 1, 1);
            }

            // Values from "layers" or "styles" parameters are appended to the lists built from the
            // active names.
            foreach (string key in this.parameters.Keys)
            {
                if (key.Equals("layers", StringComparison.OrdinalIgnoreCase))
                {
                    layersString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, this.Parameters[key]);
                }

                if (key.Equals("styles", StringComparison.OrdinalIgnoreCase))
                {
                    styleString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, this.Parameters[key]);
                }
            }

            // The extent comes from the last GetImageCore call and is always written in X,Y order.
            string bbox = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3}", currentExtent.UpperLeftPoint.X, currentExtent.LowerRightPoint.Y, currentExtent.LowerRightPoint.X, currentExtent.UpperLeftPoint.Y);

            // Version 1.1.1 is supported by both commercial as well as open source Wms servers
            queryUrl.AppendFormat(System.Globalization.CultureInfo.InvariantCulture,
                "SERVICE=WMS&REQUEST=GetFeatureInfo&VERSION={0}&LAYERS={1}&QUERY_LAYERS={1}&STYLES={2}&BBOX={3}&FEATURE_COUNT={4}&WIDTH={5}&HEIGHT={6}&FORMAT={7}&INFO_FORMAT={8}&SRS={9}&X={10}&Y={11}",
                "1.1.1", layersString, styleString, bbox, maxFeatures, this.width, this.height, OutputFormat, infoFormat, this.Crs, screenPointF.X, screenPointF.Y);

            // UriBuilder.Query returns the query with its leading '?'. Trimming it keeps the
            // rebuilt query from starting with "??".
            uri.Query = uri.Query + "&" + queryUrl.ToString();
            uri.Query = uri.Query.TrimStart(new char[] { '?' });
            return uri.Uri;
        }

        /// <summary>
        /// Gets the feature information of a specified ScreenPointF. The information format of feature info defaults to text/xml.
        /// </summary>
        /// <param name="screenPointF">A ScreenPointF instance.</param>
        /// <returns>A key and value pair of collections of Feature. An unknown key is the type name of a set of a Feature.</returns>
        public Dictionary<string, Collection<Feature>> GetFeatureInfo(ScreenPointF screenPointF)
        {
            return GetFeatureInfo(screenPointF, "text/xml", 1);
        }

        /// <summary>
        /// Gets the feature information of a specified ScreenPointF and information format.
        /// </summary>
        /// <param name="screenPointF">A ScreenPointF instance.</param>
        /// <param name="infoFormat">The information format of retrieved feature information.</param>
        /// <returns>A key and value pair of collections of Feature. An unknown key is the type name of a set of Feature.</returns>
        public Dictionary<string, Collection<Feature>> GetFeatureInfo(ScreenPointF screenPointF, string infoFormat)
        {
            return GetFeatureInfo(screenPointF, infoFormat, 1);
        }

        /// <summary>
        /// Gets the feature information of a specified ScreenPointF and max feature. The information format of feature info defaults to text/xml.
        /// </summary>
        /// <param name="screenPointF">The ScreenPointF instance.</param>
        /// <param name="maxFeatures">The max number of features in one type.</param>
        /// <returns>A key and value pair of collections of Feature. An unknown key is the type name of a set of Feature.</returns>
        public Dictionary<string, Collection<Feature>> GetFeatureInfo(ScreenPointF screenPointF, int maxFeatures)
        {
            return GetFeatureInfo(screenPointF, "text/xml", maxFeatures);
        }

        /// <summary>
        /// Gets the feature information of a specified ScreenPointF, information format, and max feature.
        /// </summary>
        /// <param name="screenPointF">The ScreenPointF instance.</param>
        /// <param name="infoFormat">The information format of retrieved feature information.</param>
        /// <param name="maxFeatures">The max number of features in one type.</param>
        /// <returns>A key and value pair of collections of Feature. An unknown key is the type name of a set of Feature.</returns>
        public Dictionary<string, Collection<Feature>> GetFeatureInfo(ScreenPointF screenPointF, string infoFormat, int maxFeatures)
        {
            return GetFeatureInfoCore(screenPointF, infoFormat, maxFeatures);
        }

        /// <summary>
        /// Gets the core feature information for the specified ScreenPointF point, information format, and max feature.
        /// </summary>
        /// <param name="screenPointF">A ScreenPointF instance.</param>
        /// <param name="infoFormat">The information format of retrieved feature information.</param>
        /// <param name="maxFeatures">The max number of features in one type.</param>
        /// <returns>A key and value pair of collections of Feature. An unknown key is the type name of a set of Feature.</returns>
        protected virtual Dictionary<string, Collection<Feature>> GetFeatureInfoCore(ScreenPointF screenPointF, string infoFormat, int maxFeatures)
        {
            Uri uri = BuildWmsGetFeatureInfoUri(screenPointF, infoFormat, maxFeatures);

            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
            webRequest.Timeout = TimeoutInSecond * 1000;
            webRequest.Proxy = Proxy;
            webRequest.Credentials = credentials ?? CredentialCache.DefaultCredentials;
            return HandleResponse(webRequest);
        }

        /// <summary>
        /// Handles the responses from the Wms service. It also checks all its corresponding dependencies.
        /// </summary>
        /// <param name="reqeust">The <see cref="WebRequest">WebRequest</see>.</param>
        /// <returns>
        /// A key and value pair of collections of Feature. An unknown key is the type name of a set of Feature.
        /// </returns>
        internal Dictionary<string, Collection<Feature>> HandleResponse(WebRequest reqeust)
        {
            return HandleResponseCore(reqeust);
        }

        /// <summary>
        /// Handles the core responses from the Wms service. It also checks all its corresponding dependencies.
        /// </summary>
        /// <param name="request">The Web Request.</param>
        /// <returns>
        /// A key and value pair of collections of Feature. An unknown key is the type name of a set of Feature.
        /// </returns>
        internal virtual Dictionary<string, Collection<Feature>> HandleResponseCore(WebRequest request)
        {
            Dictionary<string, Collection<Feature>> results = new Dictionary<string, Collection<Feature>>();

            HttpWebResponse webResponse = (HttpWebResponse)SendWebRequest(request);
            string contentType = webResponse.ContentType;

            try
            {
                // xml format
                if (contentType.EndsWith("xml", StringComparison.OrdinalIgnoreCase))
                {
                    XmlTextReader xmlTextReader = new XmlTextReader(webResponse.GetResponseStream());
                    xmlTextReader.DtdProcessing = DtdProcessing.Ignore;
                    xmlTextReader.XmlResolver = null;
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(xmlTextReader);
                    // A service exception report surfaces as an InvalidOperationException carrying
                    // the server's message. Non-XML responses return an empty dictionary.
                    if (xmlDocument.SelectSingleNode("ServiceExceptionReport/ServiceException") != null)
                    {
                        string message = xmlDocument.SelectSingleNode("ServiceExceptionReport/ServiceException").InnerText;
                        throw new InvalidOperationException(message);
                    }
                    else
                    {
                        results = HandleXmlInfoFormatResponse(xmlDocument);
                        return results;
                    }
                }
                // Content Types other than xml not supported
                else
                {
                    return results;
                }
            }
            finally
            {
                webResponse.Close();
            }
        }

        /// <summary>
        /// Handles the Xml Info Format response.
        /// </summary>
        /// <param name="xmlDocument">The XmlDocument.</param>
        /// <returns>
        /// A key and value pair of collections of Feature. An unknown key is the type name of a set of Feature.
        /// </returns>
        internal Dictionary<string, Collection<Feature>> HandleXmlInfoFormatResponse(XmlDocument xmlDocument)
        {
            return HandleXmlInfoFormatResponseCore(xmlDocument);
        }

        /// <summary>
        /// Handles the core Xml Info Format response.
        /// </summary>
        /// <param name="xmlDocument">The XmlDocument.</param>
        /// <returns>
        /// A key and value pair of collections of Feature. An unknown key is the type name of a set of Feature.
        /// </returns>
        internal virtual Dictionary<string, Collection<Feature>> HandleXmlInfoFormatResponseCore(XmlDocument xmlDocument)
        {
            Dictionary<string, Collection<Feature>> results = new Dictionary<string, Collection<Feature>>();

            // This expects each Name element to be followed by a sibling whose children are
            // features. In each feature, the first child holds the id, the second the geometry
            // text, and ColumnValues/ColumnValue entries hold name/value pairs. A repeated field
            // name within one feature, or a repeated type name, makes Dictionary.Add throw.
            XmlNodeList nameNodes = xmlDocument.SelectNodes("//Name");

            foreach (XmlNode feaureTypeNode in nameNodes)
            {
                XmlNodeList featureNodes = feaureTypeNode.NextSibling.ChildNodes;
                Collection<Feature> features = new Collection<Feature>();

                foreach (XmlNode featureNode in featureNodes)
                {
                    // Get the fid and geometry
                    string id = featureNode.ChildNodes[0].FirstChild.Value;
                    string geomStr = featureNode.ChildNodes[1].FirstChild.Value;

                    // Add the fields.
                    XmlNodeList fieldList = featureNode.SelectNodes("ColumnValues/ColumnValue");
                    Dictionary<string, string> columns = new Dictionary<string, string>();
                    foreach (XmlNode fieldNode in fieldList)
                    {
                        string fieldName = fieldNode.FirstChild.FirstChild.Value;
                        string fieldValue = fieldNode.LastChild.FirstChild.Value;
                        columns.Add(fieldName, fieldValue);
                    }

                    BaseShape shape = BaseShape.CreateShapeFromWellKnownData(geomStr);
                    // An empty id leaves the shape's own id unchanged.
                    if(!string.IsNullOrEmpty(id))
                    {
                        shape.Id = id;
                    }

                    Feature feature = new Feature(shape, columns);
                    features.Add(feature);
                }

                results.Add(feaureTypeNode.FirstChild.Value, features);
            }

            return results;
        }
    }
}
