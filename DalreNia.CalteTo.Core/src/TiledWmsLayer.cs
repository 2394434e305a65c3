using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a WMS layer that uses tiled requests.
    /// </summary>
    /// <remarks>
    /// The <see cref="TiledWmsLayer"/> can work in two modes – just requesting an image from a WMS server with no caching, 
    /// or breaking the extent into a fixed grid of tiles that get cached locally.<br></br><br></br>To enable caching, 
    /// create a <see cref="BitmapTileCache"/> instance and associate it with your tiled WMS layer via the
    /// <see cref="TiledWmsLayer.TileCache"/> property.
    /// </remarks>
    [Serializable]
    public class TiledWmsLayer : Layer
    {
        [Obfuscation(Exclude = true)]
        private double upperScale;
        [Obfuscation(Exclude = true)]
        private double lowerScale;
        [Obfuscation(Exclude = true)]
        private TiledWmsRasterSource imageSource;
        [Obfuscation(Exclude = true)]
        private Collection<GeoColor> keyColors;
        [Obfuscation(Exclude = true)]
        private BitmapTileCache tileCache;

        /// <summary>
        /// Occurs before a request is sent across the network.
        /// </summary>
        public event EventHandler<SendingWebRequestEventArgs> SendingWebRequest;

        /// <summary>
        /// Occurs after a request has completed across the network.
        /// </summary>
        public event EventHandler<SentWebRequestEventArgs> SentWebRequest;

        /// <summary>
        /// Initializes a new instance of the <see cref="TiledWmsLayer"/> class.
        /// </summary>
        /// <remarks>
        /// This method leaves the instance of the initialized <see cref="TiledWmsLayer"/> in a default
        /// state, where no base url is indicated for geometry requests. Users are encouraged to use this constructor only when
        /// the appropriate base url will be set at a later time.
        /// </remarks>
        public TiledWmsLayer() : this(new Uri[] { }, null, string.Empty, string.Empty)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TiledWmsLayer"/> class.
        /// </summary>
        /// <param name="serverUris"><see cref="Uri"/> array for the server locations.</param>
        /// <remarks>
        /// This constructor may be used in place of the default constructor in cases where the url of the web service is known. When this constructor is used,
        /// the client need only indicate which of the supported WMS layers to request from the base url at the time of construction.
        /// </remarks>
        public TiledWmsLayer(IEnumerable<Uri> serverUris)
            : this(serverUris, null, string.Empty, string.Empty)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TiledWmsLayer"/> class.
        /// </summary>
        /// <param name="serverUris"><see cref="Uri"/> array for the server locations.</param>
        /// <param name="webProxy">The proxy server that is used when a request is sent by the proxy server.</param>
        /// <remarks>
        /// This constructor may be used in place of the default constructor in cases where the url of the web service is known. When this constructor is used,
        /// the client need only indicate which of the supported WMS layers to request from the base url at the time of construction. A proxy server may be passed in
        /// so requests will be sent to the base url through a valid corporate proxy.
        /// </remarks>
        public TiledWmsLayer(IEnumerable<Uri> serverUris, WebProxy webProxy)
            : this(serverUris, webProxy, string.Empty, string.Empty)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TiledWmsLayer"/> class.
        /// </summary>
        /// <param name="serverUris"><see cref="Uri"/> array for the server locations.</param>
        /// <param name="clientId">The clientID when access Rest Tiled Layer.</param>
        /// <param name="privateKey">The privateKey when access Rest Tiled Layer.</param>
        public TiledWmsLayer(IEnumerable<Uri> serverUris, string clientId, string privateKey)
            : this(serverUris, null, clientId, privateKey)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TiledWmsLayer"/> class.
        /// </summary>
        /// <param name="serverUris"><see cref="Uri"/> array for the server locations.</param>
        /// <param name="webProxy">The proxy server that is used when a request is sent by the proxy server.</param>
        /// <param name="clientId">The clientID when access Rest Tiled Layer.</param>
        /// <param name="privateKey">The privateKey when access Rest Tiled Layer.</param>
        /// <remarks>
        /// This constructor may be used in place of the default constructor in cases where the url of the web service is known. When this constructor is used,
        /// the client need only indicate which of the supported WMS layers to request from the base url at the time of construction. A proxy server may be passed in
        /// so requests will be sent to the base url through a valid corporate proxy.
        /// </remarks>
        public TiledWmsLayer(IEnumerable<Uri> serverUris, WebProxy webProxy, string clientId, string privateKey)
        {
            // Defaults that allow drawing at every scale until the caller narrows the range.
            upperScale = double.MaxValue;
            lowerScale = double.MinValue;
            keyColors = new Collection<GeoColor>();

            // The image source has to exist before the proxy and credential properties below,
            // because those properties write straight into it.
            ImageSource = new TiledWmsRasterSource(serverUris);

            WebProxy = webProxy;
            ClientId = clientId;
            PrivateKey = privateKey;

            // Events from the source are passed on so handlers on the layer see every network
            // request, including tile fills.
            ImageSource.SentWebRequest += new EventHandler<SentWebRequestEventArgs>(ImageSource_SentWebRequest);
            ImageSource.SendingWebRequest += new EventHandler<SendingWebRequestEventArgs>(ImageSource_SendingWebRequest);
        }

        /// <summary>
        /// Gets or sets the credentials being used by the service that are sent along the web request.
        /// </summary>
        /// <value></value>
        /// <returns>A <see cref="ICredentials"/>
        /// that contains the user name, password and domain of the <see cref="RasterSource"/>.
        /// </returns>
        /// <remarks>
        /// The credentials are used by HTTP and HTTPS requests.
        /// </remarks>
        public ICredentials Credentials
        {
            get { return ImageSource.Credentials; }
            set { ImageSource.Credentials = value; }
        }

        /// <summary>
        /// Gets or sets the clientID when access Rest Tiled Layer.
        /// </summary>
        public string ClientId
        {
            get
            {
                return imageSource.ClientId;
            }
            set
            {
                imageSource.ClientId = value;
            }
        }

        /// <summary>
        /// Gets or sets the privateKey when access Rest Tiled Layer.
        /// </summary>
        public string PrivateKey
        {
            get
            {
                return imageSource.PrivateKey;
            }
            set
            {
                imageSource.PrivateKey = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ZoomLevelSet"/> that applied to <see cref="TiledWmsRasterSource"/>.
        /// </summary>
        /// <returns>A <see cref="ZoomLevelSet"/>
        /// contains the set of <see cref="ZoomLevel"/> with different scales that controled the layer drawing style.
        /// </returns>
        public ZoomLevelSet ZoomLevelSet
        {
            get { return imageSource.ZoomLevelSet; }
            set { imageSource.ZoomLevelSet = value; }
        }

        /// <summary>
        /// Gets or sets the axis order of request to get or display.
        /// </summary>
        /// <returns>A <see cref="WmsAxisOrder"/>
        /// returns the <see cref="WmsAxisOrder"/> from the image source. Returns one of the <see cref="WmsAxisOrder"/> values.
        /// </returns>
        /// <remarks>
        /// Some WMS servers do not respond correctly to the default axis order of their version. In this case, the order
        /// can be changed to make a correct request to the server.
        /// </remarks>
        public WmsAxisOrder AxisOrder
        {
            get { return imageSource.AxisOrder; }
            set { imageSource.AxisOrder = value; }
        }

        /// <summary>
        /// Gets or sets the capabilites cache timeout of the image source.
        /// </summary>
        /// <returns>A <see cref="TimeSpan"/>
        /// contains the time limit on image source capability caching.
        /// </returns>
        public TimeSpan CapabilitesCacheTimeout
        {
            get { return imageSource.CapabilitesCacheTimeout; }
            set { imageSource.CapabilitesCacheTimeout = value; }
        }

        // <summary>
        // Returns the <see cref="ThreadSafetyLevel">thread safety level</see> for this <see cref="Layer">layer</see>.
        // </summary>
        // <value>Returns <see cref="ThreadSafetyLevel.Safe"/>.</value>
        // <remarks>
        // Thread safety level indicates whether or not the layer is thread-safe by design.
        // </remarks>
        [Obsolete("This method is obsoleted. This API is only used internally and will be replaced by a new API in the near future.  Please do not call this API.")]
        protected override ThreadSafetyLevel GetThreadSafetyLevelCore()
        {
            // Reports the layer as safe for concurrent drawing. Shared use of the tile cache is
            // handled by the lock in SetNotExistingAndExistingCells.
            return ThreadSafetyLevel.Safe;
        }

        private void ImageSource_SendingWebRequest(object sender, SendingWebRequestEventArgs e)
        {
            // Just pass along the event so users can pass extra credentials
            OnSendingWebRequest(e);
        }

        private void ImageSource_SentWebRequest(object sender, SentWebRequestEventArgs e)
        {
            OnSentWebRequest(e);
        }

        /// <summary>
        /// Raises the <see cref="SendingWebRequest"/> event.
        /// </summary>
        /// <param name="e">The <see cref="SendingWebRequestEventArgs"/> instance containing the event data.</param>
        protected virtual void OnSendingWebRequest(SendingWebRequestEventArgs e)
        {
            // Copying the handler to a local first means a subscriber removed on another thread
            // cannot cause a null call between the check and the invoke.
            EventHandler<SendingWebRequestEventArgs> handler = SendingWebRequest;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        ///  Raises the SentWebRequest event.
        /// </summary>
        /// <param name="e">The <see cref="SentWebRequestEventArgs"/> instance containing the event data.</param>
        protected virtual void OnSentWebRequest(SentWebRequestEventArgs e)
        {
            EventHandler<SentWebRequestEventArgs> handler = SentWebRequest;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Gets or sets the base <see cref="Uri">base</see> to use for web service requests.
        /// </summary>
        /// <value>A <see cref="Uri"/> that represents the base url for web service requests.</value>.<br /><br />
        /// <remarks>
        /// The base url specifies the root from which all web service requests are to be made. Subsequent components of the request
        /// such as service name, parameters, and return format are concatenated to the base url when a request is generated.
        /// </remarks>
        public Uri ServerUri
        {
            get
            {
                // Only the first server is read or replaced here. Reading it when ServerUris is
                // empty throws.
                return imageSource.ServerUris[0];
            }
            set
            {
                Validators.CheckUriIsValid(value);
                // This replaces index 0 in place, so setting a value on an empty collection throws
                // rather than adding one.
                imageSource.ServerUris[0] = value;
            }
        }

        /// <summary>
        /// Gets the base <see cref="Uri">base</see> collection to use for web service requests.
        /// </summary>
        /// <value>A collection of <see cref="Uri"/> that represents the base urls for web service requests.</value>.<br /><br />
        /// <remarks>
        /// The base url specifies the root from which all web service requests are to be made. Subsequent components of the request
        /// such as service name, parameters, and return format are concatenated to the base url when a request is generated.
        /// </remarks>
        public Collection<Uri> ServerUris
        {
            get { return imageSource.ServerUris; }
        }

        /// <summary>
        /// Clears the tile cache.
        /// </summary>
        /// <remarks>Clear only has impact if <see cref="TiledWmsLayer.TileCache"/> property is not null.</remarks>
        public void ClearCache()
        {
            if (tileCache != null)
            {
                tileCache.ClearCache();
            }
        }

        /// <summary>
        /// Gets or sets the proxy server for this layer .
        /// </summary>
        /// <value>The proxy <see cref="WebProxy">server</see> for this layer.</value>
        public WebProxy WebProxy
        {
            get
            {
                return ImageSource.Proxy;
            }
            set
            {
                ImageSource.Proxy = value;
            }
        }

        /// <summary>
        /// Gets or sets the width of the tile.
        /// </summary>
        /// <value>The width of the tile.</value>
        public int TileWidth
        {
            get
            {
                return ImageSource.TileWidth;
            }
            set
            {
                ImageSource.TileWidth = value;
            }
        }

        /// <summary>
        /// Gets or sets the height of the tile.
        /// </summary>
        /// <value>The height of the tile.</value>
        public int TileHight
        {
            get
            {
                return ImageSource.TileHeight;
            }
            set
            {
                ImageSource.TileHeight = value;
            }
        }

        /// <summary>
        /// Gets or sets the output format of this request. 
        /// </summary>
        /// <returns>A <see cref="String"/>
        /// that represent the output format of this request.
        /// </returns>
        public string OutputFormat
        {
            get { return ImageSource.OutputFormat; }
            set { ImageSource.OutputFormat = value; }
        }

        /// <summary>
        /// Gets or sets the CRS of requests. 
        /// </summary>
        /// <returns>A <see cref="String"/>
        /// that contains the CRS that used to request PData to display. 
        /// </returns>
        /// <remarks>
        /// Options are: “CRS:84”, and also “CRS:83” and “CRS:27” which refers to North American Datum 1983 and 1927 (respectively). Other CRS’ are available as well. Please refer to section 6.7.3.3 of the OGC Web Map Context specification.
        /// </remarks>
        public string Crs
        {
            get { return ImageSource.Crs; }
            set { ImageSource.Crs = value; }
        }

        /// <summary>
        /// Called by <see cref="Layer.Open()"/> to handle the open process.
        /// </summary>
        protected override void OpenCore()
        {
            // The client id is added to the request parameters only while the layer is open,
            // without overwriting a value the caller has already set. CloseCore removes the entry
            // again.
            if (!Parameters.ContainsKey("ClientId"))
            {
                Parameters.Add("ClientId", ClientId);
            }

            ImageSource.Open();
        }

        /// <summary>
        /// Gets or sets the bitmap tile cache to use with this tiled wms layer.
        /// </summary>
        /// <value>A <see cref="BitmapTileCache">bitmap tile cache</see> used to intelligently handle getting and creating tiles. If you don't want to use the cache, set this to <see langword="null"/>.</value>
        public BitmapTileCache TileCache
        {
            get { return tileCache; }
            set { tileCache = value; }
        }

        /// <summary>
        /// Gets or sets the image source to use with this tiled wms layer.
        /// </summary>
        /// <value>The image source to use with this tiled wms layer.</value>
        public TiledWmsRasterSource ImageSource
        {
            get { return imageSource; }
            protected set { imageSource = value; }
        }

        /// <summary>
        /// Represents the upper scale of a range of scales at which the <see cref="Layer"/> will be drawn.
        /// </summary>
        /// <value>A <see cref="Double"/>. Default value is <see cref="double.MaxValue"/>.</value>
        public double UpperScale
        {
            get { return upperScale; }
            set { upperScale = value; }
        }

        /// <summary>
        /// Represents the lower scale of a range of scales at which the <see cref="Layer"/> will be drawn. 
        /// </summary>
        /// <value>A <see cref="Double"/>. Default value is <see cref="double.MinValue"/>.</value>
        public double LowerScale
        {
            get { return lowerScale; }
            set { lowerScale = value; }
        }

        /// <summary>
        /// Gets the names of layers in the <see cref="TiledWmsRasterSource"/> to be requested.
        /// </summary>
        /// <returns>A <see cref="Collection"/> of strings represent the names of layers to request.
        /// </returns>
        /// <remarks>
        /// The Layers parameter represents a list of one or more comma-separated WMS layers
        /// for which a map will be requested.
        /// </remarks>
        public Collection<string> ActiveLayerNames
        {
            get { return ImageSource.ActiveLayerNames; }
        }

        /// <summary>
        /// Gets the names of style in <see cref="TiledWmsRasterSource"/> to be requested.
        /// </summary>
        /// <returns>A <see cref="Collection"/> of strings represent the names of style to request.
        /// </returns>
        /// <remarks>
        /// The Styles parameter represents a list of one or more comma-sepated styles
        /// to apply to the corresponding layers (see the previous section).
        /// One style for each requested layer must be requested.
        /// </remarks>
        public Collection<string> ActiveStyleNames
        {
            get { return ImageSource.ActiveStyleNames; }
        }

        /// <summary>
        /// Gets or sets the amout of time to wait before the request is timed out.
        /// </summary>
        /// <value>An <see cref="Int32"/> that represents the value to wait before time out. 
        /// Value is in seconds, and valid range is from 1 to Int.MaxValue.</value>
        /// <exception cref="ArgumentException">If <paramref name="value"/> is less than 1.</exception>
        public int TimeoutInSeconds
        {
            get { return ImageSource.TimeoutInSeconds; }
            set { ImageSource.TimeoutInSeconds = value; }
        }

        /// <summary>
        /// Gets or sets the exception format to use for image requests.
        /// </summary>
        /// <value>An <see cref="String"/> value used to  handle exceptions in image requests. 
        /// Default value indicates no exception format to use from server response. In that case,
        /// it is up to the implementation of WMS service to determine which exception format to use.
        /// In the case of Esri ArcGIS Image Service, the ailure response defaults to HTML.
        /// You will typically want to use one of the following options:
        /// <list type="bullet">
        /// <item><description>application/vnd.ogc.se_inimage - specifies that blank transparent image is returned</description></item>
        /// <item><description>text/xml - specifies that an XML with the error information is returned</description></item>
        /// <item><description>text/plain - specifies that the error information is returned as a plain text</description></item>
        /// <item><description>application/vnd.ogc.se_xml - specifies that a ServiceException XML document is returned</description></item>
        /// </list>
        /// </value>
        /// <remarks>Depending on the server behavior, request generated
        /// may not honor the exception format value specified in all cases.
        /// </remarks>
        public String Exceptions
        {
            get
            {
                return ImageSource.Exceptions;
            }
            set
            {
                ImageSource.Exceptions = value;
            }
        }

        /// <summary>
        /// Gets a list of layer names that represent the layers available on the configured 
        /// server instance for the <see cref="TiledWmsRasterSource"/>
        /// </summary>
        /// <value> Returns a <see cref="Collection"/> of string. </value>
        /// <exception cref="InvalidOperationException">If the source is not open.</exception>
        public Collection<string> GetServerLayerNames()
        {
            // Every server query requires the source to be open first, because the answers come
            // from capabilities fetched during Open.
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);

            return ImageSource.GetServerLayerNames();
        }

        /// <summary>
        /// Gets a list of style names that are available to this <see cref="TiledWmsRasterSource"/>.
        /// </summary>
        /// <returns>
        /// Returns a <see cref="Collection"/> of string. 
        /// </returns>
        /// <exception cref="InvalidOperationException">If the source is not open.</exception>
        public Collection<string> GetServerStyleNames()
        {
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);

            return ImageSource.GetServerStyleNames();
        }

        /// <summary>
        /// Gets a list of output formats that are supported in this <see cref="TiledWmsRasterSource"/>.
        /// </summary>
        /// <value> Returns a <see cref="Collection"/> of string. </value>
        /// <exception cref="InvalidOperationException">If the source is not open.</exception>
        public Collection<string> GetServerOutputFormats()
        {
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);
            return ImageSource.GetServerOutputFormats();
        }

        /// <summary>
        /// Gets a list of CRS formats that are supported in this <see cref="TiledWmsRasterSource"/>.
        /// </summary>
        /// <value> Returns a <see cref="Collection"/> of string. </value>
        /// <exception cref="InvalidOperationException">If the source is not open.</exception>
        public Collection<string> GetServerCrss()
        {
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);

            return ImageSource.GetServerCrss();
        }

        /// <summary>
        /// Gets a list of exception formats that are supported in this <see cref="TiledWmsRasterSource"/>.
        /// </summary>
        /// <value> Returns a <see cref="Collection"/> of string. </value>
        /// <exception cref="InvalidOperationException">If the source is not open.</exception>
        /// <remarks>
        /// The ExceptionFormat, is optional, defaults to XML. Note that the
        /// ExceptionFormat request parameter indicates the format to be used in the
        /// event that there is a problem returning a map.
        /// </remarks>
        public Collection<string> GetServerExceptionFormats()
        {
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);

            return ImageSource.GetServerExceptionFormats();
        }

        /// <summary>
        /// Gets a service version string that represents the version that this <see cref="TiledWmsRasterSource"/> is using.
        /// </summary>
        /// <returns>A string contains the value that represent the version that this <see cref="TiledWmsRasterSource"/> is using.
        /// </returns>
        /// <exception cref="InvalidOperationException">If the source is not open.</exception>
        public string GetServiceVersion()
        {
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);
            return ImageSource.GetServiceVersion();
        }

        /// <summary>
        /// Gets a list of supported feature info format that are supported in this <see cref="TiledWmsRasterSource"/>.
        /// </summary>
        /// <value>A string list that represents the supported output format of feature info request. </value>
        /// <exception cref="InvalidOperationException">If the source is not open.</exception>
        public Collection<string> GetServerFeatureInfoFormats()
        {
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);
            return ImageSource.GetServerFeatureInfoFormats();
        }

        /// <summary>
        /// Gets a raw capabilities response xml string of this <see cref="TiledWmsRasterSource" />
        /// </summary>
        /// <returns>
        /// A string contains the raw capabilities xml, if valid, indicating the capabilities of this image source. 
        /// </returns>
        /// <exception cref="InvalidOperationException">If the source is not open.</exception>
        public string GetServerCapabilitiesXml()
        {
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);
            return ImageSource.GetServerCapabilitiesXml();
        }

        /// <summary>
        /// Represents a collection of string and string dictionaries that are used to add additional parameters in the request. 
        /// </summary>
        /// <value> Returns a <see cref="String"/> dictionary. </value>
        public Dictionary<string, string> Parameters
        {
            get
            {
                return ImageSource.Parameters;
            }
        }

        /// <summary>
        /// Gets whether the layer knows its own extent.
        /// </summary>
        /// <value>Returns <see langword="false" />, always.</value>
        public override bool HasBoundingBox
        {
            // Always false, so callers cannot zoom to this layer's extent. DrawImage uses
            // GetBoundingBox only when imageSource is null.
            get { return false; }
        }

        /// <summary>
        /// Gets the set of <see cref="Uri">URLs</see> used to query a WMS service.
        /// </summary>
        /// <param name="requestExtent">A <see cref="RectangleShape"/> that represents the region to display and to request.</param>
        /// <param name="canvasWidth">An <see cref="Int32"/> that represents the width of the resulting image.</param>
        /// <param name="canvasHeight">An <see cref="Int32"/> that represents the height of the resulting image.</param>
        /// <returns>a <see cref="Collection&lt;Uri&gt;">collection of URLs</see> to query a WMS service.</returns>
        /// <remarks>
        /// This method only gets URLs according to the request extent, canvasWidth and canvasHeight that to display only. 
        /// This method doesn't get all request Uris for map extent, because TiledWmsLayer only request data which is 
        /// in the current canvas extent.
        /// </remarks>
        public Collection<Uri> GetRequestUris(RectangleShape requestExtent, int canvasWidth, int canvasHeight)
        {
            return GetRequestUrisCore(requestExtent, canvasWidth, canvasHeight);
        }

        /// <summary>
        /// Gets the set of <see cref="Uri">URLs</see> used to query a WMS service.
        /// </summary>
        /// <param name="requestExtent">A <see cref="RectangleShape"/> that represents the region to display and to request.</param>
        /// <param name="canvasWidth">An <see cref="Int32"/> that represents the width of the resulting image.</param>
        /// <param name="canvasHeight">An <see cref="Int32"/> that represents the height of the resulting image.</param>
        /// <returns>a <see cref="Collection&lt;Uri&gt;">collection of URLs</see> to query a WMS service.</returns>
        /// <remarks>
        /// This method only gets URLs according to the request extent, canvasWidth and canvasHeight that to display only. 
        /// This method doesn't get all request Uris for map extent, because TiledWmsLayer only request data which is 
        /// in the current canvas extent.
        /// </remarks>
        protected virtual Collection<Uri> GetRequestUrisCore(RectangleShape requestExtent, int canvasWidth, int canvasHeight)
        {
            // The source must be open, because URL building needs the server capabilities.
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);
            return ImageSource.GetRequestUris(requestExtent, canvasWidth, canvasHeight);
        }

        /// <summary>
        /// Called by <see cref="Layer.IsOpen"/> to determine whether the layer is open or not.
        /// </summary>
        protected override bool IsOpenCore
        {
            get { return imageSource.IsOpen; }
        }

        /// <summary>
        /// Called by <see cref="Layer.Close"/> to handle the close process.
        /// </summary>
        protected override void CloseCore()
        {
            // Removing the key on close means the next Open picks up the current ClientId. It also
            // removes a value the caller may have added by hand.
            if (Parameters.ContainsKey("ClientId"))
            {
                Parameters.Remove("ClientId");
            }

            ImageSource.Close();
        }

        /// <summary>
        /// Relative comparison with a one percent tolerance, measured against firstValue. For
        /// example, 10000 and 10050 differ by 50, and 50 / 10000 = 0.005, so they count as equal;
        /// 10000 and 10200 give 0.02, so they do not. The result depends on argument order. When
        /// firstValue is zero the division gives NaN or infinity, and the result is false.
        /// </summary>
        internal static bool IsEqual(double firstValue, double secondValue)
        {
            bool result = false;
            double absoluteError = Math.Abs(firstValue - secondValue);
            if (absoluteError / firstValue < 0.01)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Sorts the tiles visible on the canvas into cached and uncached groups. The lock stops
        /// other draws sharing this cache from changing TileMatrix.Scale between setting it and
        /// reading the cells.
        /// </summary>
        private void SetNotExistingAndExistingCells(GeoCanvas canvas, double canvasScale, Collection<TileMatrixCell> notExistingCells, Collection<TileMatrixCell> existingCells)
        {
            if (tileCache != null)
            {
                lock (tileCache)
                {
                    // The matrix scale must be set before GetIntersectingCells, because the size
                    // of the cells depends on it.
                    tileCache.TileMatrix.Scale = canvasScale;
                    Collection<TileMatrixCell> cells = tileCache.TileMatrix.GetIntersectingCells(canvas.CurrentWorldExtent);
                    foreach (TileMatrixCell cell in cells)
                    {
                        BitmapTile tile = tileCache.GetTile(cell.BoundingBox);
                        if (tile == null || tile.Bitmap == null)
                        {
                            notExistingCells.Add(cell);
                        }
                        else
                        {
                            existingCells.Add(cell);
                            // Only whether a tile exists matters here. Its bitmap is released at
                            // once so it does not stay in memory until drawing, and DrawCore
                            // fetches it again later.
                            tile.Bitmap.Dispose();
                            tile.Bitmap = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the smallest rectangle that covers every cell, starting from a deep clone so the
        /// first cell's own bounding box is not changed by ExpandToInclude. An empty sequence
        /// returns null.
        /// </summary>
        private static RectangleShape GetExpandToIncludeExtent(IEnumerable<TileMatrixCell> cells)
        {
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
        /// Draws the whole canvas extent as a single server image, used both when there is no cache
        /// and for the temporary canvas that fills uncached tiles. While drawing, the canvas key
        /// colors are swapped for this layer's own and then put back afterwards.
        /// </summary>
        private void DrawImage(GeoCanvas canvas)
        {
            Collection<GeoColor> originalKeyColors = new Collection<GeoColor>();
            if (canvas.HasKeyColor)
            {
                // This keeps a copy, so clearing canvas.KeyColors on the next line leaves
                // originalKeyColors intact for the restore step below.
                originalKeyColors = new Collection<GeoColor>(new List<GeoColor>(canvas.KeyColors));
                canvas.KeyColors.Clear();
                foreach (GeoColor keyColor in keyColors)
                {
                    GeoColor color = keyColor;
                    canvas.KeyColors.Add(color);
                }
            }

            GeoImage image = null;

            int width = (int)canvas.Width;

            try
            {
                // Scale checks use the standard-DPI scale, so UpperScale and LowerScale mean the
                // same at any screen DPI. The default bounds, MaxValue and MinValue, let every
                // scale through.
                if (IsExtentWithinThreshold(canvas.CurrentWorldExtent, UpperScale, LowerScale, width, canvas.MapUnit, canvas.Dpi))
                {
                    PointShape centerPoint;
                    // When imageSource is present, the image is centered on the whole extent.
                    // Otherwise drawing is limited to the part that overlaps the layer's bounding
                    // box, and nothing is drawn when they do not overlap.
                    if (imageSource != null)
                    {
                        centerPoint = canvas.CurrentWorldExtent.GetCenterPoint();
                    }
                    else
                    {
                        RectangleShape boundingBox = GetBoundingBox();
                        if (boundingBox.Intersects(canvas.CurrentWorldExtent))
                        {
                            RectangleShape intersectExtent = RectangleShapeExtension.Intersection(boundingBox, canvas.CurrentWorldExtent);
                            centerPoint = intersectExtent.GetCenterPoint();
                        }
                        else
                        {
                            return;
                        }
                    }
                    image = imageSource.GetMap(canvas);
                    canvas.DrawWorldImageWithoutScaling(image, centerPoint.X, centerPoint.Y, DrawingLevel.LevelOne);
                }
            }
            finally
            {
                // The image is closed even if GetMap or drawing throws. An exception skips the
                // key-color restore below, however.
                if (image != null)
                {
                    image.Close();
                }
            }

            if (canvas.HasKeyColor)
            {
                canvas.KeyColors.Clear();
                foreach (GeoColor keyColor in originalKeyColors)
                {
                    GeoColor color = keyColor;
                    canvas.KeyColors.Add(color);
                }
            }
        }

        /// <summary>
        /// Draws the Layer.
        /// </summary>
        /// <param name="canvas">The canvas.</param>
        /// <param name="labelsInAllLayers">The labels in all layers.</param>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            // With meter-based maps, the cache's tile grid is switched to meters so its cell boxes
            // share the canvas's units.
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
                Collection<TileMatrixCell> notExistingCells = new Collection<TileMatrixCell>();
                Collection<TileMatrixCell> existingCells = new Collection<TileMatrixCell>();
                double currentScale = GetScale(canvas.CurrentWorldExtent, canvas.Width, canvas.Height, canvas.MapUnit);
                SetNotExistingAndExistingCells(canvas, currentScale, notExistingCells, existingCells);
                RectangleShape drawingExtent = null;
                if (notExistingCells.Count > 0)
                {
                    drawingExtent = GetExpandToIncludeExtent(notExistingCells);
                    using (Bitmap bitmap = GetBitMapCoveringUncachingTiles(canvas, notExistingCells, drawingExtent))
                    {
                        double scaleForBitmap = GetScale(drawingExtent, bitmap.Width, bitmap.Height, canvas.MapUnit);
                        // Tiles are saved only when the bitmap's own snapped scale matches the canvas
                        // scale within one percent, and only when the last request neither timed out
                        // nor failed. Without these checks, images of the wrong scale or error images
                        // would be cached and then reused on later views.
                        if (IsEqual(scaleForBitmap, currentScale) && !imageSource.IsTimeOut && !imageSource.IsError && tileCache != null)
                        {
                            // The scale is set again because another draw sharing the cache may have
                            // changed it since the cells were sorted, outside the lock.
                            tileCache.TileMatrix.Scale = currentScale;
                            tileCache.SaveTiles(bitmap, drawingExtent);
                        }
                    }
                }

                // Cached tiles that fall fully inside the area just fetched are skipped, because
                // that bitmap has already been drawn over them.
                foreach (TileMatrixCell cell in existingCells)
                {
                    if (drawingExtent == null || !Contains(drawingExtent, cell.BoundingBox))
                    {
                        // The tile is read from the cache again, because
                        // SetNotExistingAndExistingCells released the bitmap it found.
                        BitmapTile tile = tileCache.GetTile(cell.BoundingBox);
                        if (tile != null && tile.Bitmap != null)
                        {
                            try
                            {
                                PointShape centerPoint = tile.BoundingBox.GetCenterPoint();
                                canvas.DrawWorldImageWithoutScaling(canvas.ToGeoImage(tile.Bitmap), centerPoint.X, centerPoint.Y, DrawingLevel.LevelOne);
                            }
                            finally
                            {
                                tile.Bitmap.Dispose();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns an extent into the nearest scale in ZoomLevelSet, so every draw and every cache
        /// lookup uses one of a fixed set of scales rather than the exact screen scale. Only
        /// screenWidth affects the result; screenHeight is accepted but not used. An empty
        /// ZoomLevelSet leaves nothing to snap to, so the indexing below depends on at least one
        /// zoom level being defined.
        /// </summary>
        private double GetScale(RectangleShape worldExtent, float screenWidth, float screenHeight, GeographyUnit worldExtentUnit)
        {
            Collection<double> levels = new Collection<double>();
            foreach (ZoomLevel level in ZoomLevelSet.GetZoomLevels())
            {
                levels.Add(level.Scale);
            }
            double realCurrentScale = ExtentHelper.GetScale(worldExtent, screenWidth, worldExtentUnit);
            int bestZoomLevelIndex = ExtentHelper.GetSnappedZoomLevelIndex(realCurrentScale, levels);
            double scale = levels[bestZoomLevelIndex];
            return scale;
        }

        /// <summary>
        /// The bitmap's size is a whole number of tiles in each direction, taken from the ratio of
        /// the combined extent to the first cell's size. For example, an extent three cells wide
        /// with 256-pixel tiles gives 768 pixels. All missing cells are assumed to be the same size
        /// as the first one. The list must not be empty, which DrawCore checks before calling.
        /// </summary>
        private Bitmap GetBitMapCoveringUncachingTiles(GeoCanvas canvas, Collection<TileMatrixCell> notExistingCells, RectangleShape drawingExtent)
        {
            // Math.Round absorbs small floating-point drift in the ratio, for example 2.9999998
            // becomes 3, so a tile is not lost to truncation.
            int bitmapWidth = tileCache.TileMatrix.TileWidth * (int)Math.Round(drawingExtent.Width / notExistingCells[0].BoundingBox.Width);
            int bitmapHeight = tileCache.TileMatrix.TileHeight * (int)Math.Round(drawingExtent.Height / notExistingCells[0].BoundingBox.Height);
            Bitmap bitmap = new Bitmap(bitmapWidth, bitmapHeight);
            GeoCanvas tempCanvas = new GdiPlusGeoCanvas();
            tempCanvas.DrawingQuality = canvas.DrawingQuality;

            try
            {
                tempCanvas.BeginDrawing(bitmap, drawingExtent, canvas.MapUnit);
                DrawImage(tempCanvas);
                tempCanvas.Flush();
            }
            finally
            {
                tempCanvas.EndDrawing();
            }

            PointShape centerPoint = drawingExtent.GetCenterPoint();
            // The freshly fetched image is drawn onto the real canvas here, before the caller
            // decides whether to cache it. This means the user sees the image even when it is not
            // saved.
            canvas.DrawWorldImageWithoutScaling(canvas.ToGeoImage(bitmap), centerPoint.X, centerPoint.Y, DrawingLevel.LevelOne);
            return bitmap;
        }

        /// <summary>
        /// Inclusive containment in a Y-up coordinate system: the upper-left Y must be greater than
        /// or equal to, and the lower-right Y less than or equal to, the target's values. A tile
        /// that exactly shares an edge still counts as contained.
        /// </summary>
        internal static bool Contains(RectangleShape extent, RectangleShape targetExtent)
        {
            bool result = false;
            if (extent.UpperLeftPoint.X <= targetExtent.UpperLeftPoint.X &&
                extent.UpperLeftPoint.Y >= targetExtent.UpperLeftPoint.Y &&
                extent.LowerRightPoint.X >= targetExtent.LowerRightPoint.X &&
                extent.LowerRightPoint.Y <= targetExtent.LowerRightPoint.Y)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Both bounds are inclusive, so a scale exactly equal to UpperScale or LowerScale is still
        /// drawn.
        /// </summary>
        private static bool IsExtentWithinThreshold(RectangleShape currentExtent, double upperThreshold, double lowerThreshold, int canvasWidth, GeographyUnit mapUnit, float dpi)
        {
            double standardDPIScale = ExtentHelper.GetStandardDPIScale(currentExtent, canvasWidth, mapUnit, dpi);
            bool retval = false;
            if ((standardDPIScale <= upperThreshold) && (standardDPIScale >= lowerThreshold))
            {
                retval = true;
            }
            return retval;
        }

        /// <summary>
        /// Draws the exceptions if any exist.
        /// </summary>
        /// <param name="canvas">The canvas to draw the exception text on.</param>
        /// <param name="e">The e that represents the exception that occurred.</param>
        protected override void DrawExceptionCore(GeoCanvas canvas, Exception e)
        {
            // Find where the parameter information starts, if any
            int startIndex = e.Message.IndexOf("Parameter name", StringComparison.Ordinal);

            // If no parameter info exists then use the entire message length
            int length = e.Message.Length;

            // Otherwise just get part of the message before the parameter info
            if (startIndex != -1)
            {
                length = startIndex;
            }

            // Since the starting message might be long decide roughly how many lines it will be drawn over
            int numberOfLines = length / 50;

            // Rounds up so the final partial line is included. A message of length 0 produces no
            // lines.
            if (length % 50 > 0)
            {
                numberOfLines++;
            }

            // Append the error message with the new line characters
            StringBuilder errorMessageBuilder = new StringBuilder();
            for (int i = 0; i < numberOfLines; i++)
            {
                int minIndex = i * 50;
                int maxIndex = minIndex + 50;

                if (maxIndex > length)
                {
                    maxIndex = length;
                }

                string line = e.Message.Substring(minIndex, maxIndex - minIndex) + Environment.NewLine;
                errorMessageBuilder.Append(line);
            }

            // Append the parameter info if any exist
            if (startIndex != -1)
            {
                errorMessageBuilder.Append(e.Message.Substring(startIndex));
            }

            // The text is drawn black at the center of the screen at label level, so it sits above
            // the imagery, and is flushed at once so it shows even if the draw stops here.
            GeoFont fontToUse = new GeoFont("Arial", 9f);
            canvas.DrawTextWithScreenCoordinate(errorMessageBuilder.ToString(), fontToUse, new GeoSolidBrush(GeoColor.FromArgb(255, 0, 0, 0)), canvas.Width / 2, canvas.Height / 2, DrawingLevel.LabelLevel);
            canvas.Flush();
        }

        /// <summary>
        /// Gets the WMS feature information at the given screen point, using "text/xml" and at most one feature.
        /// </summary>
        /// <param name="screenPointF">The screen point being requested.</param>
        /// <returns>The features related to the requested point, keyed by layer name.</returns>
        public Dictionary<string, Collection<Feature>> GetFeatureInfo(ScreenPointF screenPointF)
        {
            return GetFeatureInfo(screenPointF, "text/xml");
        }

        /// <summary>
        /// This method is to get the WMS feature infomation.
        /// </summary>
        /// <param name="screenPointF">The screen point being requested.</param>
        /// <param name="infoFormat">A <see cref="string"/> that represented the format of information result.</param>
        /// <returns>The features related to the requested point, keyed by layer name.</returns>
        public Dictionary<string, Collection<Feature>> GetFeatureInfo(ScreenPointF screenPointF, string infoFormat)
        {

            return GetFeatureInfo(screenPointF, infoFormat, 1);
        }

        /// <summary>
        /// Gets the WMS feature information at the given screen point, using "text/xml".
        /// </summary>
        /// <param name="screenPointF">The screen point being requested.</param>
        /// <param name="maxFeatures"> A <see cref="int"/> value that represents the maximum number of features.</param>
        /// <returns>The features related to the requested point, keyed by layer name.</returns>
        public Dictionary<string, Collection<Feature>> GetFeatureInfo(ScreenPointF screenPointF, int maxFeatures)
        {
            return GetFeatureInfo(screenPointF, "text/xml", maxFeatures);
        }

        /// <summary>
        /// Gets the WMS feature information at the given screen point.
        /// </summary>
        /// <param name="screenPointF">The screen point being requested.</param>
        /// <param name="infoFormat">A <see cref="String"/> value that represents the format for the response, for example text/xml.</param>
        /// <param name="maxFeatures"> A <see cref="int"/> value that represents the maximum number of features.</param>
        /// <returns>The features related to the requested point, keyed by layer name.</returns>
        public Dictionary<string, Collection<Feature>> GetFeatureInfo(ScreenPointF screenPointF, string infoFormat, int maxFeatures)
        {
            return GetFeatureInfoCore(screenPointF, infoFormat, maxFeatures);
        }

        /// <summary>
        /// Gets the WMS feature information at the given screen point from the image source.
        /// </summary>
        /// <param name="screenPointF">The screen point being requested.</param>
        /// <param name="infoFormat">A <see cref="String"/> value that represents the format for the response, for example text/xml.</param>
        /// <param name="maxFeatures"> A <see cref="int"/> value that represents the maximum number of features.</param>
        /// <returns>The features related to the requested point, keyed by layer name.</returns>
        protected virtual Dictionary<string, Collection<Feature>> GetFeatureInfoCore(ScreenPointF screenPointF, string infoFormat, int maxFeatures)
        {
            return ImageSource.GetFeatureInfo(screenPointF, infoFormat, maxFeatures);
        }
    }
}
