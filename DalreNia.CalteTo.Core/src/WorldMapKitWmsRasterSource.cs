/*
 * Serves map imagery from a WMS server as a raster source. OpenCore requests the server's
 * capabilities document, or parses a built-in one when that request fails, and fills the layer
 * tree, the list of GetMap endpoints, the version and the name lists that the GetServer* methods
 * copy out. GetImageCore then either draws one embedded image when the scale is very small, or
 * cuts the extent into cells of a tile matrix. For each cell it builds a signed GetMap URL,
 * spreading the cells over the endpoints, fetches the tiles on worker threads in batches, and
 * stitches them into one PNG. Any failed tile is replaced by an embedded error image and sets a
 * flag that stops further requests until the clock minute changes. OpenCore must run before
 * GetImageCore or GetRequestUrl, because both read the endpoints and version it stores.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using DalreNia.CalteTo.Core;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Raster source that requests its tiles from a web map server.
    /// </summary>
    [Serializable]
    [global::System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class WorldMapKitWmsRasterSource : RasterSource
    {
        /// <summary>
        /// Carries everything one worker thread needs, because Thread.Start passes a single object.
        /// Every state in a call shares one Tiles collection, and workers add to it only while
        /// holding its lock.
        /// </summary>
        private class RequestState
        {
            public TileMatrixCell Cell;
            public WebRequest Request;
            public Collection<BitmapTile> Tiles;

            public RequestState(WebRequest request, TileMatrixCell cell, Collection<BitmapTile> tiles)
            {
                Request = request;
                Cell = cell;
                Tiles = tiles;
            }
        }

        /// <summary>
        /// Joined with commas into the LAYERS value of every GetMap URL. When the collection is
        /// empty, LAYERS is sent with no value.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private Collection<string> activeLayerNames;

        /// <summary>
        /// Joined with commas into STYLES in the same way as the layer names. When empty, STYLES is
        /// sent with no value.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private Collection<string> activeStyleNames;

        /// <summary>
        /// Sent as CRS when the parsed version contains "1.3.", otherwise as SRS.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private string crs;

        /// <summary>
        /// Filled from Capability/Exception/Format by ParseExceptions. It stays null until a
        /// capabilities document with that node has been parsed.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private string[] exceptionFormats;

        /// <summary>
        /// GetMap endpoints read from DCPType/HTTP. Tile requests rotate over them, and their count
        /// sets how many threads run per batch.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private WmsOnlineResource[] wmsRequests;

        /// <summary>
        /// Canvas size of the most recent GetImageCore call, reported back by GetImageWidthCore and
        /// GetImageHeightCore.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private int height;

        /// <summary>
        /// Becomes true once any tile comes back as an XML exception report, and no code here sets
        /// it back to false. While true, GetScaledImage encodes through PNG instead of BMP.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private bool isError;

        /// <summary>
        /// Lets OpenCore parse the capabilities only once per instance. OnDeserialized clears it so
        /// that a deserialized copy parses them again.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private bool hasParsedCapabilities;

        /// <summary>
        /// Set by AddServerErrorBackgroundImage. While it is true, GetImageCore starts no threads
        /// and GetOneTile skips the network. Worker threads write it without a lock.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private bool isTimeout;

        /// <summary>
        /// Chooses the tile matrix bounds and the scale arithmetic, and is also sent as MAPUNIT.
        /// Only DecimalDegree can trigger the embedded small-scale image.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private GeographyUnit mapUnit;

        /// <summary>
        /// Starts as IMAGE/PNG in the constructor, so SetDefaultOutputFormat changes it only if it
        /// has become empty.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private string outputFormat;

        /// <summary>
        /// Extra query parameters that ProcessParameters merges into each GetMap URL. A key already
        /// in the URL has its value replaced, and any other key is appended.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private Dictionary<string, string> parameters;

        /// <summary>
        /// Collected from every layer's CRS or SRS entries, upper-cased and without duplicates.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private Collection<string> serverCrss;

        /// <summary>
        /// Names of every named layer in the parsed tree, in depth-first order, without duplicates.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private Collection<string> serverLayerNames;

        /// <summary>
        /// GetMap formats from the capabilities, upper-cased by ParseRequest.
        /// SetDefaultOutputFormat compares against this list.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private Collection<string> serverOutputFormats;

        /// <summary>
        /// Distinct style names from every layer, including styles a child takes over from its
        /// parent.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private Collection<string> serverStyleNames;

        /// <summary>
        /// Filled by ParseServiceDescription. It is not serialized, and OnDeserialized does not
        /// rebuild it.
        /// </summary>
        [NonSerialized]
        private WmsServiceDescription serviceDescription;

        /// <summary>
        /// Pixel height of a requested tile, 256 from the constructor. It is also the height of the
        /// tile bitmap drawn for an exception message.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private int tileHeigth;

        /// <summary>
        /// Pixel width of a requested tile, 256 from the constructor. GetFormattedErrorMessage also
        /// uses it to choose where to wrap lines.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private int tileWidth;

        /// <summary>
        /// Holds milliseconds, not seconds: TimeoutInSecond multiplies by 1000 when set and divides
        /// when read, and GetImageCore passes it straight to WebRequest.Timeout.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private int timeoutInSecond;

        [System.Reflection.Obfuscation(Exclude = true)]
        private string version;

        /// <summary>
        /// Passed both to the capabilities request and to every tile request. A null value is
        /// passed through as it is.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private WebProxy proxy;

        [System.Reflection.Obfuscation(Exclude = true)]
        private int width;

        [System.Reflection.Obfuscation(Exclude = true)]
        private string clientId;

        /// <summary>
        /// HMAC key for SignUrl, converted to bytes with ASCII encoding before use.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private string privateKey;

        /// <summary>
        /// Top-level layers from the capabilities. GetBoundingBoxCore reads only the first one. It
        /// is not serialized, so OnDeserialized recreates it empty.
        /// </summary>
        [NonSerialized]
        private Collection<WmsServerLayer> wmsServerLayers;

        /// <summary>
        /// Base address for the GetCapabilities request. The GetMap endpoints come from the
        /// capabilities document, not from this value.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private Uri wmsUri;

        /// <summary>
        /// Time of the most recent error image. GetImageCore compares its minute with the current
        /// minute to decide when to clear isTimeout.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private DateTime currentTime;

        /// <summary>
        /// Raised on a worker thread before each tile request is sent. SendWebRequest sends the
        /// request stored in the event args after the handlers return, not the original variable.
        /// </summary>
        public event EventHandler<SendingWebRequestEventArgs> SendingWebRequest;

        /// <summary>
        /// Raised on a worker thread after each tile response arrives. The caller receives the
        /// response read back from the event args after the handlers have run.
        /// </summary>
        public event EventHandler<SentWebRequestEventArgs> SentWebRequest;

        #region Constructor

        /// <summary>
        /// Uses a built-in default server address and no proxy.
        /// </summary>
        public WorldMapKitWmsRasterSource()
            : this(new Uri("http://worldmapkit1.wms.example/CachedWmsServer/WmsServer.axd"), null)
        { }

        /// <summary>
        /// Only stores settings and defaults. No network traffic happens until OpenCore.
        /// </summary>
        public WorldMapKitWmsRasterSource(Uri uri, WebProxy proxy)
        {
            this.proxy = proxy;
            wmsUri = uri;
            outputFormat = "IMAGE/PNG";
            tileWidth = 256;
            tileHeigth = 256;
            mapUnit = GeographyUnit.DecimalDegree;
            wmsServerLayers = new Collection<WmsServerLayer>();
            activeLayerNames = new Collection<string>();
            activeStyleNames = new Collection<string>();
            parameters = new Dictionary<string, string>();
            // CLIENTMODE is present from the start, so ProcessParameters runs for every GetMap URL
            // unless a caller removes it.
            parameters.Add("CLIENTMODE", "WmsRasterSource");
            // 20000 milliseconds, so TimeoutInSecond reads 20.
            timeoutInSecond = 20000;
            // EPSG:4326 matches the DecimalDegree default of mapUnit.
            crs = "EPSG:4326";
        }

        #endregion Constructor

        #region Properties

        internal GeographyUnit MapUnit
        {
            get
            {
                return mapUnit;
            }
            set
            {
                mapUnit = value;
            }
        }

        internal bool IsError
        {
            get { return isError; }
        }

        internal bool IsTimeOut
        {
            get { return isTimeout; }
        }

        /// <summary>
        /// Gets or sets the client id used for signing requests.
        /// </summary>
        public string ClientId
        {
            get { return clientId; }
            set { clientId = value; }
        }

        /// <summary>
        /// Gets or sets the private key used for signing requests.
        /// </summary>
        public string PrivateKey
        {
            get { return privateKey; }
            set { privateKey = value; }
        }

        /// <summary>
        /// Gets the active layer names.  Those layers need to be server layer.
        /// </summary>
        /// <value>The active layer names.</value>
        public Collection<string> ActiveLayerNames
        {
            get { return activeLayerNames; }
        }

        /// <summary>
        /// Gets the active style names.
        /// </summary>
        /// <value>The active style names.</value>
        public Collection<string> ActiveStyleNames
        {
            get { return activeStyleNames; }
        }

        /// <summary>
        /// Gets or sets the timeout in second.
        /// </summary>
        /// <value>The timeout in second.</value>
        public int TimeoutInSecond
        {
            // Integer division, so a stored 20500 would read as 20.
            get { return timeoutInSecond / 1000; }
            set
            {
                // A value of 2147483 or more is ignored and the previous timeout stays, which
                // keeps the multiplication below from overflowing Int32. Zero and negative values
                // are accepted and multiplied as they are.
                if (value < (Int32.MaxValue / 1000))
                {
                    timeoutInSecond = value * 1000;
                }
            }
        }

        /// <summary>
        /// Gets or sets the CRS.
        /// </summary>
        /// <value>The CRS.</value>
        public string Crs
        {
            get
            {
                return crs;
            }
            set
            {
                crs = value;
            }
        }

        /// <summary>
        /// Gets the parameters that are added to the GetMap request, or that replace the values already in it.
        /// </summary>
        /// <value>The parameters.</value>
        public Dictionary<string, string> Parameters
        {
            get
            {
                return parameters;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Gets the server layer names. Deep Copy of the orginal server layer Collection.
        /// </summary>
        /// <returns>collection of the original server layer name; otherwise empty collection</returns>
        public Collection<string> GetServerLayerNames()
        {
            // Returns a new collection, so a caller can't change the internal list. The internal
            // list exists only after OpenCore has run.
            return CloneCollection(serverLayerNames);
        }

        /// <summary>
        /// Gets the server style names. Deep Copy of the orginal server style Collection.
        /// </summary>
        /// <returns>collection of the orginal server style name; otherwise empty collection</returns>
        public Collection<string> GetServerStyleNames()
        {
            return CloneCollection(serverStyleNames);
        }

        /// <summary>
        /// Gets the server output formats. Deep Copy of the orginal server output format Collection.
        /// </summary>
        /// <returns>collection of the orginal server output format; otherwise empty collection</returns>
        public Collection<string> GetServerOutputFormats()
        {
            return CloneCollection(serverOutputFormats);
        }

        /// <summary>
        /// Gets the server CRSS. Deep Copy of the orginal server CRS Collection.
        /// </summary>
        /// <returns>
        /// collection of the orginal server CRS; otherwise empty collection
        /// </returns>
        public Collection<string> GetServerCrss()
        {
            return CloneCollection(serverCrss);
        }

        /// <summary>
        /// Gets the server exception formats. Deep Copy of the orginal server exception format Collection.
        /// </summary>
        /// <returns>collection of orginal server exception format; otherwise empty collection</returns>
        public Collection<string> GetServerExceptionFormats()
        {
            // Copies the exceptionFormats array into a new collection.
            return CloneCollection(exceptionFormats);
        }

        /// <summary>
        /// Gets the service version.
        /// </summary>
        public string GetServiceVersion()
        {
            // Taken from the version attribute of the capabilities root element. It is null until
            // OpenCore has parsed a document that has that attribute.
            return version;
        }

        /// <summary>
        /// Gets or sets the proxy.
        /// </summary>
        /// <value>The proxy.</value>
        public WebProxy Proxy
        {
            get { return proxy; }
            set { proxy = value; }
        }

        /// <summary>
        /// Gets the request URL.
        /// </summary>
        /// <param name="worldExtent">The world extent requested.</param>
        /// <param name="canvasWidth">The canvas width requested.</param>
        /// <param name="canvasHeight">The canvas height requested.</param>
        /// <returns>The web request url</returns>
        public Collection<string> GetRequestUrl(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            // Returns one unsigned GetMap URL per endpoint, in endpoint order, all for the same
            // extent and size. Unlike tile requests, these URLs carry no signature.
            Collection<string> urls = new Collection<string>();

            foreach (WmsOnlineResource wmsRequest in wmsRequests)
            {
                string url = GetRequestUrl(wmsRequest, worldExtent, canvasWidth, canvasHeight);
                urls.Add(url);
            }

            return urls;
        }

        #endregion Public Methods

        #region Overriden Protected Methods

        protected override void OpenCore()
        {
            if (!hasParsedCapabilities)
            {
                // The lists are created anew before parsing, because ParseRequest adds formats
                // into serverOutputFormats while it parses.
                serverOutputFormats = new Collection<string>();
                serverLayerNames = new Collection<string>();
                serverStyleNames = new Collection<string>();
                serverCrss = new Collection<string>();
                // Fills wmsServerLayers, wmsRequests, version and exceptionFormats from the remote
                // or built-in document.
                ProcessCapabilities(wmsUri.ToString());

                // Walks each top-level layer tree to gather the distinct names that the GetServer*
                // methods copy out.
                foreach (WmsServerLayer childLayer in wmsServerLayers)
                {
                    SetServerLayerNames(childLayer);
                    SetServerStyleNames(childLayer);
                    SetServerCrsNames(childLayer);
                }
                SetDefaultOutputFormat();

                // Set only after parsing has finished. If parsing throws, the next Open tries
                // again from fresh lists.
                hasParsedCapabilities = true;
            }
        }

        protected override int GetImageWidthCore()
        {
            return width;
        }

        protected override int GetImageHeightCore()
        {
            return height;
        }

        protected override RectangleShape GetBoundingBoxCore()
        {
            // Uses the first top-level layer's box. If that layer has none, the boxes of its
            // direct children are merged instead, and the result is null when no child has a box
            // either.
            RectangleShape boundingBox = wmsServerLayers[0].BoudingBox;
            if (boundingBox == null)
            {
                foreach (WmsServerLayer childWmsServerLayer in wmsServerLayers[0].ChildLayers)
                {
                    if (boundingBox == null)
                    {
                        boundingBox = childWmsServerLayer.BoudingBox;
                    }
                    else
                    {
                        boundingBox.ExpandToInclude(childWmsServerLayer.BoudingBox);
                    }
                }
            }
            return boundingBox;
        }

        protected override GeoImage GetImageCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            // Stored so the base class can report the last canvas size through GetImageWidthCore
            // and GetImageHeightCore.
            width = canvasWidth;
            height = canvasHeight;

            // worldScale is the scale of the extent as given, while scaleDenominator is snapped to
            // the nearest zoom level. Tiles are requested at the snapped scale and later stretched
            // by the ratio of the two.
            double worldScale = ExtentHelper.GetScale(worldExtent, canvasWidth, mapUnit);
            double scaleDenominator = GetScale(worldExtent, canvasWidth, canvasHeight, mapUnit);
            // At this scale or smaller, in degrees, one embedded image is drawn and no server
            // request is made.
            if (scaleDenominator >= 590591790.0 && mapUnit == GeographyUnit.DecimalDegree)
            {
                return GetImageFromAssembly(worldExtent, canvasWidth, canvasHeight, worldScale);
            }
            else
            {
                Collection<BitmapTile> tiles = new Collection<BitmapTile>();
                TileMatrix tileMatrix;
                // The same constructor arguments are used again in
                // GetBitMapCoveringUncachingTiles, so the cell boxes stored on the tiles can be
                // matched there.
                tileMatrix = new CalteToTileMatrix(scaleDenominator, tileWidth, tileHeigth, mapUnit);

                if (mapUnit == GeographyUnit.Meter)
                {
                    // For meters, the matrix covers ±20,000,000 on both axes instead of the
                    // default degree extent.
                    tileMatrix.BoundingBox = new RectangleShape(-20000000, 20000000, 20000000, -20000000);
                }

                Collection<TileMatrixCell> intersectingCells = tileMatrix.GetIntersectingCells(worldExtent);

                Collection<Thread> threads = new Collection<Thread>();

                // Two requests per endpoint run at once. For example, 4 endpoints give batches of
                // 8; with 20 cells, 20 % 8 is 4, so there are 20 / 8 + 1 = 3 batches of 8, 8 and
                // 4.
                int requestQueueCount = wmsRequests.Length * 2;
                int requestLoopCount = intersectingCells.Count % requestQueueCount == 0 ? intersectingCells.Count / requestQueueCount : intersectingCells.Count / requestQueueCount + 1;

                // Only the minute fields are compared. An error image at 10:05:50 followed by a
                // call at 10:06:01 clears the flag, while a call within the same clock minute
                // leaves it set.
                if ((Math.Abs(DateTime.Now.Minute - currentTime.Minute) > 0))
                {
                    isTimeout = false;
                }

                // While the flag stays set, no tile is fetched, tiles stays empty and the stitched
                // result is a fully transparent canvas.
                if (!isTimeout)
                {
                    for (int j = 0; j < requestLoopCount; j++)
                    {
                        // Batches run one after another, and every thread of a batch is joined
                        // before the next batch starts, so at most requestQueueCount requests are
                        // open at once.
                        threads.Clear();
                        for (int i = 0; i < requestQueueCount; i++)
                        {
                            // Only the last batch can run out of cells before i reaches
                            // requestQueueCount.
                            if (i + requestQueueCount * j >= intersectingCells.Count)
                            {
                                break;
                            }

                            TileMatrixCell cell = intersectingCells[i + requestQueueCount * j];

                            // Endpoints are picked by position within the batch. With 4 endpoints
                            // and batches of 8, positions 0 and 4 both use the first endpoint.
                            WmsOnlineResource wmsRequest = wmsRequests[i % wmsRequests.Length];
                            string url = GetRequestUrl(wmsRequest, cell.BoundingBox, tileMatrix.TileWidth, tileMatrix.TileHeight);

                            // The signature covers the whole path and query, including the
                            // parameters merged from Parameters, so nothing may be added to the
                            // URL after this step.
                            string signedUrl = SignUrl(url, privateKey);
                            // GetOneTile casts the request back to HttpWebRequest, so the cast
                            // here must hold.
                            WebRequest request = (HttpWebRequest)WebRequest.Create(signedUrl);
                            request.Method = wmsRequest.Type;
                            // Takes milliseconds, which is the unit timeoutInSecond actually
                            // stores.
                            request.Timeout = timeoutInSecond;
                            request.Credentials = CredentialCache.DefaultCredentials;
                            request.Proxy = proxy;

                            WorldMapKitWmsRasterSource.RequestState state = new WorldMapKitWmsRasterSource.RequestState(request, cell, tiles);

                            // One thread per tile. Each thread adds exactly one BitmapTile to
                            // tiles.
                            Thread thread = new Thread(GetOneTile);
                            threads.Add(thread);
                            thread.Start(state);
                        }

                        foreach (Thread thread in threads)
                        {
                            thread.Join();
                        }
                    }
                }

                // Threads finish in any order, so tiles is unordered. The compositor places each
                // tile by matching its bounding box, not by its position in the list.
                Bitmap bitmap = GetBitMapCoveringUncachingTiles(worldExtent, canvasWidth, canvasHeight, tiles);

                MemoryStream memoryStream = new MemoryStream();
                // The composite is encoded to PNG in memory. All bitmaps are then disposed, and
                // only the stream is handed to GeoImage.
                bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                bitmap.Dispose();
                foreach (BitmapTile tile in tiles)
                {
                    if (tile.Bitmap != null)
                    {
                        tile.Bitmap.Dispose();
                    }
                }
                return new GeoImage(memoryStream);
            }
        }

        #endregion Overriden Protected Methods

        #region Other Protected Methods

        /// <summary>
        /// Runs the sending event, then the overridable send, then the sent event. Handlers can
        /// therefore inspect or replace the request and the response on the way through.
        /// </summary>
        protected WebResponse SendWebRequest(WebRequest webRequest)
        {
            SendingWebRequestEventArgs e = new SendingWebRequestEventArgs(webRequest);
            OnSendingWebRequest(e);

            WebResponse response = SendWebRequestCore(e.WebRequest);

            SentWebRequestEventArgs e1 = new SentWebRequestEventArgs(response);
            OnSentWebRequest(e1);

            return e1.Response;
        }

        /// <summary>
        /// Default transport is a blocking GetResponse on the calling worker thread. Overrides must
        /// be safe to call from several threads at once.
        /// </summary>
        protected virtual WebResponse SendWebRequestCore(WebRequest webRequest)
        {
            return webRequest.GetResponse();
        }

        protected virtual void OnSendingWebRequest(SendingWebRequestEventArgs e)
        {
            // The delegate is copied to a local before the null check, so a handler removed by
            // another thread between the check and the call can't cause a null call.
            EventHandler<SendingWebRequestEventArgs> handler = SendingWebRequest;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:SentWebRequest"/> event.
        /// </summary>
        /// <param name="e">The <see cref="DalreNia.CalteTo.Core.SentWebRequestEventArgs"/> instance containing the event data.</param>
        protected virtual void OnSentWebRequest(SentWebRequestEventArgs e)
        {
            EventHandler<SentWebRequestEventArgs> handler = SentWebRequest;
            if (handler != null) handler(this, e);
        }

        #endregion

        #region Security related

        /// <summary>
        /// Computes an HMAC-SHA1 over the ASCII bytes of path plus query, keyed with the ASCII
        /// bytes of privateKey. It then makes the Base64 result URL-friendly by turning '+' into
        /// '-' and '/' into '_', and appends it as a signature parameter. The rebuilt URL keeps the
        /// scheme, host and port, path and query.
        /// </summary>
        private static string SignUrl(string url, string privateKey)
        {
            // convert the strings to bytes
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] byteKey = encoding.GetBytes(privateKey);
            Uri uri = new Uri(url);
            // LocalPath is the unescaped path, while Query keeps its escaping. The server has to
            // hash the same combination for the signatures to match.
            byte[] blockToDigest = encoding.GetBytes((uri.LocalPath + uri.Query));

            // digest them into signatures
            HMACSHA1 algo = new HMACSHA1(byteKey);
            byte[] signatureBytes = algo.ComputeHash(blockToDigest);

            // A SHA-1 digest is 20 bytes, which gives 28 Base64 characters ending in one '=' that
            // is left in place.
            string signature = Convert.ToBase64String(signatureBytes).Replace("+", "-").Replace("/", "_");
            // make the signature request parameter
            return uri.Scheme + @"://" + uri.Authority + uri.LocalPath + uri.Query + "&signature=" + signature;
        }

        #endregion

        #region otherMethods

        /// <summary>
        /// Stitches the fetched tiles onto a transparent canvas of the requested size. Tiles were
        /// made at the snapped scale, so each is stretched by scaleDenominator / worldScale. For
        /// example, a snapped scale of 100000 against an actual scale of 80000 gives 1.25, and a
        /// 256-pixel tile is drawn at ceil(320) = 320 pixels.
        /// </summary>
        private Bitmap GetBitMapCoveringUncachingTiles(RectangleShape worldExtent, int canvasWidth, int canvasHeight, Collection<BitmapTile> tiles)
        {
            Bitmap returnBitmap = new Bitmap(canvasWidth, canvasHeight);
            using (Graphics graphics = Graphics.FromImage(returnBitmap))
            {
                graphics.Clear(System.Drawing.Color.Transparent);

                double scaleDenominator = GetScale(worldExtent, canvasWidth, canvasHeight, mapUnit);
                double worldScale = ExtentHelper.GetScale(worldExtent, canvasWidth, mapUnit);
                float adjustScale = (float)(scaleDenominator / worldScale);
                int unSnapTileWidth = (int)Math.Ceiling((double)(tileWidth * adjustScale));
                int unSnapTileHeight = (int)Math.Ceiling((double)(tileHeigth * adjustScale));
                // Clamped to 1 because Bitmap can't be created with a zero size.
                if (unSnapTileWidth == 0)
                {
                    unSnapTileWidth = 1;
                }

                if (unSnapTileHeight == 0)
                {
                    unSnapTileHeight = 1;
                }

                TileMatrix tileMatrix;
                // Rebuilt exactly as in GetImageCore, so GetCell returns the same boxes that the
                // fetched tiles carry.
                tileMatrix = new CalteToTileMatrix(scaleDenominator, tileWidth, tileHeigth, mapUnit);
                if (mapUnit == GeographyUnit.Meter)
                {
                    tileMatrix.BoundingBox = new RectangleShape(-20000000, 20000000, 20000000, -20000000);
                }

                // The cell at the minimum row and column anchors the layout, and every other tile
                // is placed at a whole number of scaled tile sizes from it.
                RowColumnRange rowColumnRange = tileMatrix.GetIntersectingRowColumnRange(worldExtent);
                TileMatrixCell minRowMinColumnCell = tileMatrix.GetCell(rowColumnRange.MinRowIndex, rowColumnRange.MinColumnIndex);

                // The anchor's screen position is rounded once. Later tiles are offset in whole
                // pixels from it, so neighbours meet without gaps caused by rounding each tile
                // separately.
                ScreenPointF screenPoint = ExtentHelper.ToScreenCoordinate(worldExtent, minRowMinColumnCell.BoundingBox.UpperLeftPoint, canvasWidth, canvasHeight);
                int x = (int)Math.Round(screenPoint.X);
                int y = (int)Math.Round(screenPoint.Y);
                // A placeholder, so the Dispose below has something to release even when no
                // fetched tile matches the anchor cell.
                Bitmap scaledImage = new Bitmap(unSnapTileWidth, unSnapTileHeight);

                foreach (BitmapTile bitmapTile in tiles)
                {
                    // When the anchor tile is missing, nothing is drawn at its place, but the
                    // offsets of the other tiles are unaffected.
                    if (isEqual(bitmapTile.BoundingBox, minRowMinColumnCell.BoundingBox))
                    {
                        scaledImage.Dispose();
                        scaledImage = GetScaledImage(unSnapTileWidth, unSnapTileHeight, bitmapTile.Bitmap);
                        graphics.DrawImageUnscaled(scaledImage, x, y);
                        break;
                    }
                }
                scaledImage.Dispose();

                // The row index moves the tile down and the column index moves it right. For
                // example, column MinColumnIndex + 2 with a 320-pixel scaled width is drawn at x +
                // 640.
                for (long rowIndex = rowColumnRange.MinRowIndex; rowIndex <= rowColumnRange.MaxRowIndex; rowIndex++)
                {
                    for (long columnIndex = rowColumnRange.MinColumnIndex; columnIndex <= rowColumnRange.MaxColumnIndex; columnIndex++)
                    {
                        // The anchor cell has already been drawn above.
                        if (columnIndex == rowColumnRange.MinColumnIndex && rowIndex == rowColumnRange.MinRowIndex) continue;
                        // From here on the variable holds the current cell rather than the anchor.
                        minRowMinColumnCell = tileMatrix.GetCell(rowIndex, columnIndex);
                        // A linear search through all tiles for each cell, matched by bounding
                        // box.
                        foreach (BitmapTile bitmapTile in tiles)
                        {
                            if (isEqual(bitmapTile.BoundingBox, minRowMinColumnCell.BoundingBox))
                            {
                                Bitmap scaledBitmap = GetScaledImage(unSnapTileWidth, unSnapTileHeight, bitmapTile.Bitmap);
                                int subX = (int)(x + (columnIndex - rowColumnRange.MinColumnIndex) * unSnapTileWidth);
                                int subY = (int)(y + (rowIndex - rowColumnRange.MinRowIndex) * unSnapTileHeight);
                                graphics.DrawImageUnscaled(scaledBitmap, subX, subY);
                                scaledBitmap.Dispose();
                                break;
                            }
                        }
                    }
                }
            }
            return returnBitmap;
        }

        /// <summary>
        /// Compares the four corner coordinates by their difference relative to the first
        /// rectangle, with a tolerance of 1e-8. For example, 100 against 100.0000005 gives 5e-7 /
        /// 100 = 5e-9, which counts as equal. If a coordinate of the first rectangle is 0, a
        /// matching value gives NaN, which is not greater than the tolerance and so counts as
        /// equal; any other value gives infinity and counts as unequal.
        /// </summary>
        private static bool isEqual(RectangleShape rectangleShape1, RectangleShape rectangleShape2)
        {
            double differenceValue = rectangleShape1.UpperLeftPoint.X - rectangleShape2.UpperLeftPoint.X;
            double differenceValue2 = rectangleShape1.UpperLeftPoint.Y - rectangleShape2.UpperLeftPoint.Y;
            double differenceValue3 = rectangleShape1.LowerRightPoint.X - rectangleShape2.LowerRightPoint.X;
            double differenceValue4 = rectangleShape1.LowerRightPoint.Y - rectangleShape2.LowerRightPoint.Y;

            differenceValue /= rectangleShape1.UpperLeftPoint.X;
            differenceValue2 /= rectangleShape1.UpperLeftPoint.Y;
            differenceValue3 /= rectangleShape1.LowerRightPoint.X;
            differenceValue4 /= rectangleShape1.LowerRightPoint.Y;

            bool isNotEquall = System.Math.Abs(differenceValue) > .00000001;
            bool isNotEqual2 = System.Math.Abs(differenceValue2) > .00000001;
            bool isNotEqual3 = System.Math.Abs(differenceValue3) > .00000001;
            bool isNotEqual4 = System.Math.Abs(differenceValue4) > .00000001;

            if (isNotEquall || isNotEqual2 || isNotEqual3 || isNotEqual4)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Draws the embedded image, scaled by the ratio of the snapped degree scale to the scale
        /// passed in, at the upper-left corner of cell (0,0). The rest of the canvas stays
        /// transparent, and the result is returned as PNG.
        /// </summary>
        private GeoImage GetImageFromAssembly(RectangleShape worldExtent, int canvasWidth, int canvasHeight, double scale)
        {
            double worldDegreeScale = GetScale(worldExtent, canvasWidth, canvasHeight, GeographyUnit.DecimalDegree);
            TileMatrix tileMatrix = new CalteToTileMatrix(worldDegreeScale);
            float adjustScale = (float)(worldDegreeScale / scale);
            // Rounded here, where the tile compositor uses Ceiling. Both are clamped to at least 1
            // below.
            int unSnapTileWidth = (int)Math.Round((double)(tileWidth * adjustScale));
            int unSnapTileHeight = (int)Math.Round((double)(tileHeigth * adjustScale));

            if (unSnapTileWidth == 0)
            {
                unSnapTileWidth = 1;
            }

            if (unSnapTileHeight == 0)
            {
                unSnapTileHeight = 1;
            }

            Bitmap returnBitmap = new Bitmap(canvasWidth, canvasHeight);

            using (Graphics graphics = Graphics.FromImage(returnBitmap))
            {
                graphics.Clear(System.Drawing.Color.Transparent);
                // Only the upper-left corner of cell (0,0) is used, as the drawing position for
                // the single image.
                TileMatrixCell tileMatrixCell = tileMatrix.GetCell(0, 0);
                ScreenPointF screenPoint = ExtentHelper.ToScreenCoordinate(worldExtent, tileMatrixCell.BoundingBox.UpperLeftPoint, canvasWidth, canvasHeight);
                string assemblypath = "DalreNia.CalteTo.GeoLayers.WorldMapKitRasterLayer.0.png";
                Bitmap scaledImage = new Bitmap(unSnapTileWidth, unSnapTileHeight);
                // Read from a manifest resource of this assembly by its full resource name. The
                // name must match the embedded resource exactly.
                Stream in2 = Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblypath);
                Image image = System.Drawing.Image.FromStream(in2);
                using (Graphics graphics2 = Graphics.FromImage(scaledImage))
                {
                    graphics2.DrawImage(image, 0, 0, unSnapTileWidth, unSnapTileHeight);
                }

                int x = (int)Math.Round(screenPoint.X);
                int y = (int)Math.Round(screenPoint.Y);
                graphics.DrawImageUnscaled(scaledImage, x, y);
            }
            MemoryStream memoryStream = new MemoryStream();
            returnBitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
            return new GeoImage(memoryStream);
        }

        /// <summary>
        /// Resizes the tile into a new bitmap, encodes it into a memory stream (BMP, or PNG once
        /// isError is set), and decodes it again into the bitmap it returns. The stream is left
        /// open, because a Bitmap created from a stream reads from it while it exists.
        /// </summary>
        private Bitmap GetScaledImage(int unSnapTileWidth, int unSnapTileHeight, Bitmap image)
        {
            Bitmap scaledImage = new Bitmap(unSnapTileWidth, unSnapTileHeight);
            using (Graphics graphics2 = Graphics.FromImage(scaledImage))
            {
                graphics2.DrawImage(image, 0, 0, unSnapTileWidth, unSnapTileHeight);
            }
            MemoryStream encodedImageStream = new MemoryStream();
            // Once an exception tile has been seen, every later scaled tile goes through PNG
            // instead of BMP.
            if (!isError)
            {
                // use bmp format not compress image.
                scaledImage.Save(encodedImageStream, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            else
            {
                scaledImage.Save(encodedImageStream, System.Drawing.Imaging.ImageFormat.Png);
            }
            encodedImageStream.Seek(0, SeekOrigin.Begin);
            scaledImage.Dispose();
            scaledImage = new Bitmap(encodedImageStream);
            return scaledImage;
        }

        /// <summary>
        /// Snaps the extent to the nearest level of a default ZoomLevelSet, takes the scale of the
        /// snapped extent, and rounds it to 15 significant digits through invariant text. For
        /// example, 12345.678901234567 becomes 12345.6789012346.
        /// </summary>
        private static double GetScale(RectangleShape worldExtent, float screenWidth, float screenHeight, GeographyUnit worldExtentUnit)
        {
            RectangleShape snappedWorldExtent = ExtentHelper.SnapToZoomLevel(worldExtent, worldExtentUnit, screenWidth, screenHeight, new ZoomLevelSet());
            double worldScale = ExtentHelper.GetScale(snappedWorldExtent, screenWidth, worldExtentUnit);

            worldScale = Convert.ToDouble(worldScale.ToString("G15", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            return worldScale;
        }

        /// <summary>
        /// Multithreading request to get one tile.
        /// </summary>
        /// <param name="o">The request state.</param>
        private void GetOneTile(object o)
        {
            WorldMapKitWmsRasterSource.RequestState state = (WorldMapKitWmsRasterSource.RequestState)o;
            HttpWebRequest request = (HttpWebRequest)state.Request;
            TileMatrixCell cell = state.Cell;
            Collection<BitmapTile> tiles = state.Tiles;
            BitmapTile bitmapTile = new BitmapTile();
            bitmapTile.BoundingBox = cell.BoundingBox;

            // Another worker may already have hit an error in this or an earlier call. The request
            // is then skipped and the tile gets the error image at once.
            if (isTimeout)
            {
                AddServerErrorBackgroundImage(bitmapTile);
                lock (tiles) { tiles.Add(bitmapTile); }
                return;
            }

            try
            {
                HttpWebResponse httpWebResponse = (HttpWebResponse)SendWebRequest(request);
                if (httpWebResponse.ContentType.StartsWith("image", StringComparison.OrdinalIgnoreCase))
                {
                    Bitmap bitmap = new Bitmap(httpWebResponse.GetResponseStream());
                    bitmapTile.Bitmap = bitmap;
                }
                else if (httpWebResponse.ContentType.EndsWith("xml", StringComparison.OrdinalIgnoreCase))
                {
                    XmlTextReader respondTextReader = new XmlTextReader(httpWebResponse.GetResponseStream());
                    // DTDs are ignored and no resolver is set, so loading the report fetches
                    // nothing external.
                    respondTextReader.DtdProcessing = DtdProcessing.Ignore;
                    respondTextReader.XmlResolver = null;
                    XmlDocument respondDocument = new XmlDocument();
                    respondDocument.Load(respondTextReader);
                    Bitmap bitmap = new Bitmap(tileWidth, tileHeigth);
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(System.Drawing.Color.Transparent);
                        string exceptionMessage = string.Empty;
                        // An unprefixed path, so it matches only an exception report written
                        // without a namespace. Otherwise the tile is drawn with an empty message.
                        if (respondDocument.SelectSingleNode("ServiceExceptionReport/ServiceException") != null)
                        {
                            // Wraps lines every tileWidth / 10 characters, which is 25 for a
                            // 256-pixel tile.
                            exceptionMessage = GetFormattedErrorMessage(respondDocument.SelectSingleNode("ServiceExceptionReport/ServiceException").InnerText, tileWidth);
                        }
                        // Drawn 8 pixels from the left edge and halfway down the transparent tile.
                        graphics.DrawString(exceptionMessage, new Font("Consolas", 9), new SolidBrush(System.Drawing.Color.Black), 8, tileHeigth / 2);
                        bitmapTile.Bitmap = bitmap;
                    }
                    // Changes how every later tile is encoded in GetScaledImage.
                    isError = true;
                }
                httpWebResponse.Close();
            }
            catch (Exception ex)
            {
                // A failed request is only traced. The finally block then adds the error image,
                // which also sets isTimeout and so stops the workers that start after it.
                Trace.Write("DalreNia WorldMapKitLayer Client Trace(WorldMapKitWmsRasterSource.GetImageCore): " + ex.Message);
            }
            finally
            {
                if (bitmapTile.Bitmap == null)
                {
                    AddServerErrorBackgroundImage(bitmapTile);
                }

                // Several workers add at once, so each Add happens under a lock on the collection.
                lock (tiles) { tiles.Add(bitmapTile); }
            }
        }

        /// <summary>
        /// When server is downstream, adding server error background image to the collection.
        /// </summary>
        /// <param name="tile">input tiles</param>
        private void AddServerErrorBackgroundImage(BitmapTile tile)
        {
            Stream in2 = Assembly.GetExecutingAssembly().GetManifestResourceStream("DalreNia.CalteTo.GeoLayers.WorldMapKitRasterLayer.ServerError.PNG");
            Bitmap bitmap = new Bitmap(in2);
            tile.Bitmap = bitmap;
            isTimeout = true;
            // Marks the minute that GetImageCore compares against before it clears isTimeout.
            currentTime = DateTime.Now;
        }

        /// <summary>
        /// Builds one GetMap URL. A base without '?' gets one; the BBOX order is minx, miny, maxx,
        /// maxy, taken from the upper-left X, lower-right Y, lower-right X and upper-left Y; then
        /// come WIDTH, HEIGHT, LAYERS, FORMAT, CRS or SRS, VERSION, STYLES and MAPUNIT, and finally
        /// the merged Parameters.
        /// </summary>
        private string GetRequestUrl(WmsOnlineResource resource, RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            StringBuilder returnUrl = new StringBuilder(resource.OnlineResource);

            //If the url doesn't end with "?" and doesn't end with "&" and LastindexOf("?") is not equal -1, the "&" at end of the url in the server will occur erro server now. 
            if (!resource.OnlineResource.Contains("?"))
            {
                returnUrl.Append("?");
            }

            // Adds '&' only when the base already had a query that doesn't end in a separator, so
            // no empty parameter is created.
            if (!returnUrl.ToString().EndsWith("&", StringComparison.OrdinalIgnoreCase) && !returnUrl.ToString().EndsWith("?", StringComparison.OrdinalIgnoreCase))
            {
                returnUrl.Append("&");
            }

            returnUrl.AppendFormat(CultureInfo.InvariantCulture, "REQUEST=GetMap&BBOX={0},{1},{2},{3}", worldExtent.UpperLeftPoint.X, worldExtent.LowerRightPoint.Y, worldExtent.LowerRightPoint.X, worldExtent.UpperLeftPoint.Y);
            returnUrl.AppendFormat(CultureInfo.InvariantCulture, "&WIDTH={0}&HEIGHT={1}", canvasWidth, canvasHeight);
            returnUrl.Append("&LAYERS=");

            if (activeLayerNames != null && activeLayerNames.Count > 0)
            {
                foreach (string activeLayerName in activeLayerNames)
                {
                    returnUrl.AppendFormat(CultureInfo.InvariantCulture, "{0},", activeLayerName);
                }
                // Drops the trailing comma left after the last layer name.
                returnUrl.Remove(returnUrl.Length - 1, 1);
            }

            returnUrl.AppendFormat(CultureInfo.InvariantCulture, "&FORMAT={0}", outputFormat);

            // A version containing "1.3." uses the CRS parameter. Every other version uses SRS,
            // with the same value.
            if (version.Contains("1.3."))
            {
                returnUrl.AppendFormat(CultureInfo.InvariantCulture, "&CRS={0}", Crs);
            }
            else
            {
                returnUrl.AppendFormat(CultureInfo.InvariantCulture, "&SRS={0}", crs);
            }
            returnUrl.AppendFormat(CultureInfo.InvariantCulture, "&VERSION={0}", version);

            returnUrl.Append("&STYLES=");
            if (activeStyleNames != null && activeStyleNames.Count > 0)
            {
                foreach (string activeStyleName in activeStyleNames)
                {
                    returnUrl.AppendFormat(CultureInfo.InvariantCulture, "{0},", activeStyleName);
                }
                returnUrl.Remove(returnUrl.Length - 1, 1);
            }

            // Writes the enum member's name, such as DecimalDegree.
            returnUrl.AppendFormat(CultureInfo.InvariantCulture, "&MAPUNIT={0}", MapUnit);
            string strReturnUrl = returnUrl.ToString();
            // With no parameters, the merge step is skipped and the URL is returned as built.
            if (parameters.Count > 0)
            {
                strReturnUrl = ProcessParameters(returnUrl.ToString());
            }

            return strReturnUrl;
        }

        /// <summary>
        /// Inserts a line break at positions width/10, 2·width/10 and so on, as long as the
        /// position is less than the original message length. For example, a width of 256 breaks at
        /// 25, 50, 75 and so on.
        /// </summary>
        private static string GetFormattedErrorMessage(string message, int width)
        {
            StringBuilder builder = new StringBuilder(message);

            for (int i = width / 10; i < message.Length; i += width / 10)
            {
                builder.Insert(i, Environment.NewLine);
            }
            return builder.ToString();
        }

        /// <summary>
        /// For each key, looks for "&amp;KEY=" ignoring case. If it is found, the text up to the
        /// next '&amp;' (or the end of the URL) is replaced with the new value; for example, a
        /// FORMAT entry overrides FORMAT=IMAGE/PNG. Otherwise "&amp;KEY=value" is appended. A key
        /// whose only occurrence follows '?' is not matched and is appended.
        /// </summary>
        private string ProcessParameters(string requestString)
        {
            foreach (string key in parameters.Keys)
            {
                string begin = "&" + key + "=";
                if (requestString.IndexOf(begin, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    int index = requestString.IndexOf(begin, StringComparison.OrdinalIgnoreCase) + begin.Length;
                    string formerRequest = requestString.Substring(0, index);
                    string endRequest = string.Empty;
                    if (requestString.IndexOf("&", index, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        endRequest = requestString.Substring(requestString.IndexOf("&", index, StringComparison.OrdinalIgnoreCase));
                    }
                    requestString = formerRequest + parameters[key] + endRequest;
                }
                else
                {
                    requestString = requestString + begin + parameters[key];
                }
            }
            return requestString;
        }

        /// <summary>
        /// When outputFormat is empty, picks PNG, then JPEG, then GIF if the server offers them.
        /// Failing those, it takes the first local image encoder whose MIME type the server lists.
        /// If none matches, the format stays empty.
        /// </summary>
        private void SetDefaultOutputFormat()
        {
            if (string.IsNullOrEmpty(outputFormat))
            {
                // if no format set at all, look for the three most commonly supported types.
                if (serverOutputFormats.Contains("IMAGE/PNG"))
                {
                    outputFormat = "IMAGE/PNG";
                }
                else if (serverOutputFormats.Contains("IMAGE/JPEG"))
                {
                    outputFormat = "IMAGE/JPEG";
                }
                else if (serverOutputFormats.Contains("IMAGE/GIF"))
                {
                    outputFormat = "IMAGE/GIF";
                }
                else
                {
                    // if no PNG, JPG or GIF is supported, iterate through local image encoders and find first match - if found then break
                    foreach (ImageCodecInfo encoder in ImageCodecInfo.GetImageEncoders())
                    {
                        // The server list is upper-case, so the encoder's MIME type is upper-cased
                        // for the comparison, but it is stored in the encoder's own casing.
                        if (serverOutputFormats.Contains(encoder.MimeType.ToUpperInvariant()))
                        {
                            outputFormat = encoder.MimeType;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the layer tree depth-first and adds each non-empty name the first time it appears.
        /// Layers without a name are skipped, but their children are still visited.
        /// </summary>
        private void SetServerLayerNames(WmsServerLayer serverLayer)
        {
            if (!string.IsNullOrEmpty(serverLayer.Name) && !serverLayerNames.Contains(serverLayer.Name))
            {
                serverLayerNames.Add(serverLayer.Name);
            }

            for (int i = 0; i < (serverLayer.ChildLayers).Length; i++)
            {
                SetServerLayerNames(serverLayer.ChildLayers[i]);
            }
        }

        /// <summary>
        /// Adds every style name that is not null, once, across the whole tree. A child's styles
        /// may be the parent's own array, taken over through SetSubLayersDefaultAttributes.
        /// </summary>
        private void SetServerStyleNames(WmsServerLayer serverLayer)
        {
            for (int i = 0; i < serverLayer.Styles.Length; i++)
            {
                if (serverLayer.Styles[i].Name != null && !serverStyleNames.Contains(serverLayer.Styles[i].Name))
                {
                    serverStyleNames.Add(serverLayer.Styles[i].Name);
                }
            }

            foreach (WmsServerLayer childwmsServerLayer in serverLayer.ChildLayers)
            {
                SetServerStyleNames(childwmsServerLayer);
            }
        }

        /// <summary>
        /// Adds every non-empty CRS code once, for every layer in the tree. ParseLayer has already
        /// upper-cased the codes.
        /// </summary>
        private void SetServerCrsNames(WmsServerLayer serverLayer)
        {
            for (int i = 0; i < serverLayer.Crs.Length; i++)
            {
                if (!string.IsNullOrEmpty(serverLayer.Crs[i]) && !serverCrss.Contains(serverLayer.Crs[i]))
                {
                    serverCrss.Add(serverLayer.Crs[i]);
                }
            }

            foreach (WmsServerLayer childwmsServerLayer in serverLayer.ChildLayers)
            {
                SetServerCrsNames(childwmsServerLayer);
            }
        }

        /// <summary>
        /// A child with no styles receives a reference to its parent's style array rather than a
        /// copy. The walk goes top-down, so a grandchild can take over styles its parent received
        /// from the level above.
        /// </summary>
        private void SetSubLayersDefaultAttributes(WmsServerLayer layer)
        {
            for (int i = 0; i < layer.ChildLayers.Length; i++)
            {
                // if style information not available, revert to parent info.
                if (layer.ChildLayers[i].Styles.Length == 0)
                {
                    layer.ChildLayers[i].Styles = layer.Styles;
                }

                SetSubLayersDefaultAttributes(layer.ChildLayers[i]);
            }
        }

        /// <summary>
        /// Builds the GetCapabilities URL and parses the result. SERVICE=WMS and
        /// REQUEST=GetCapabilities are added only when the URL doesn't already contain them,
        /// ignoring case. For example, a base with no query becomes base plus
        /// "?SERVICE=WMS&amp;REQUEST=GetCapabilities&amp;".
        /// </summary>
        private void ProcessCapabilities(string url)
        {
            StringBuilder requestCapabilities = new StringBuilder(url);

            // format the request with parameter ? or &.

            if (!url.Contains("?"))
            {
                requestCapabilities.Append("?");
            }

            if (!requestCapabilities.ToString().EndsWith("&", StringComparison.OrdinalIgnoreCase) && !requestCapabilities.ToString().EndsWith("?", StringComparison.OrdinalIgnoreCase))
            {
                requestCapabilities.Append("&");
            }

            if (!url.ToUpperInvariant().Contains("SERVICE=WMS"))
            {
                requestCapabilities.AppendFormat(CultureInfo.InvariantCulture, "SERVICE=WMS&");
            }

            if (!url.ToUpperInvariant().Contains("REQUEST=GETCAPABILITIES"))
            {
                requestCapabilities.AppendFormat(CultureInfo.InvariantCulture, "REQUEST=GetCapabilities&");
            }

            XmlDocument xmlDocument = null;
            try
            {
                // Any failure, whether in the network call or in the XML parsing, falls through to
                // the built-in document below.
                xmlDocument = GetRemoteXml(requestCapabilities.ToString(), proxy);
            }
            catch (Exception)
            {
                // A built-in version 1.1.1 capabilities document that lists four GetMap endpoints,
                // PNG, JPEG and GIF formats, and one named layer with two styles. Open can
                // therefore complete when the server can't be reached.
                string xmlText = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><!DOCTYPE WMT_MS_Capabilities SYSTEM \"http://schemas.opengeospatial.net//wms/1.1.1/capabilities_1_1_1.dtd\"[\r\n    <!ELEMENT VendorSpecificCapabilities EMPTY>\r\n]><!--   end   of   DOCTYPE   declaration   --><wmt_ms_capabilities version=\"1.1.1\"><!-- Service Metadata --><Service><!-- The WMT-defined name for this type of service --><Name>OGC:WMS</Name><!-- Human-readable title for pick lists --><Title>DalreNia WMS Plug-in Service</Title><!-- Narrative description providing additional information --><Abstract></Abstract><KeywordList><Keyword>DalreNia</Keyword><Keyword>WMS Plug-in Service</Keyword></KeywordList><OnlineResource xmlns:xlink=\"http://www.w3.org/1999/xlink\" xlink:type=\"simple\" xlink:href=\"http://www.wms.example\" /><!-- Contact information --><ContactInformation><ContactPersonPrimary><ContactPerson></ContactPerson><ContactOrganization></ContactOrganization></ContactPersonPrimary><ContactAddress><AddressType></AddressType><Address>DalreNia 100 Example Street Springfield, KS 00000</Address><City>KS</City><StateOrProvince>State</StateOrProvince><PostCode>00000</PostCode><Country>United States</Country></ContactAddress><ContactVoiceTelephone>\r\n                1-800-555-0100 (Toll-Free)\r\n                1-202-555-0101 (International)\r\n            </ContactVoiceTelephone><ContactFacsimileTelephone>\r\n                1-800-555-0102 (Toll-Free)\r\n                1-202-555-0103 (International)\r\n            </ContactFacsimileTelephone><ContactElectronicMailAddress>sales@wms.example</ContactElectronicMailAddress></ContactInformation><Fees></Fees><AccessConstraints></AccessConstraints></Service><Capability><Request><GetCapabilities><Format>application/vnd.ogc.wms_xml</Format><DCPType><HTTP><Get><OnlineResource xmlns:xlink=\"http://www.w3.org/1999/xlink\" xlink:type=\"simple\" xlink:href=\"http://worldmapkit1.wms.example/cachedwmsserver/wmsserver.axd\" /></Get></HTTP></DCPType></GetCapabilities><GetMap><Format>image/png</Format><Format>image/jpeg</Format><Format>image/gif</Format><DCPType><HTTP><Get><OnlineResource xmlns:xlink=\"http://www.w3.org/1999/xlink\" xlink:type=\"simple\" xlink:href=\"http://worldmapkit1.wms.example/cachedwmsserver/wmsserver.axd\" /></Get><Get><OnlineResource xmlns:xlink=\"http://www.w3.org/1999/xlink\" xlink:type=\"simple\" xlink:href=\"http://worldmapkit2.wms.example/cachedwmsserver/wmsserver.axd\" /></Get><Get><OnlineResource xmlns:xlink=\"http://www.w3.org/1999/xlink\" xlink:type=\"simple\" xlink:href=\"http://worldmapkit3.wms.example/cachedwmsserver/wmsserver.axd\" /></Get><Get><OnlineResource xmlns:xlink=\"http://www.w3.org/1999/xlink\" xlink:type=\"simple\" xlink:href=\"http://worldmapkit4.wms.example/cachedwmsserver/wmsserver.axd\" /></Get></HTTP></DCPType></GetMap></Request><Exception><Format>application/vnd.ogc.se_xml</Format></Exception><Layer><Layer queryable=\"0\"><Name>WorldMapKitLayer</Name><Title>WorldMapKitLayer</Title><SRS>EPSG:4326</SRS><SRS>EPSG:900913</SRS><SRS>CRS:84</SRS><LatLonBoundingBox minx=\"-180\" miny=\"-90\" maxx=\"180\" maxy=\"90\" /><BoundingBox SRS=\"EPSG:4326\" minx=\"-180\" miny=\"-90\" maxx=\"180\" maxy=\"90\" /><BoundingBox SRS=\"EPSG:900913\" minx=\"-20000000\" miny=\"-20000000\" maxx=\"20000000\" maxy=\"20000000\" /><BoundingBox SRS=\"CRS:84\" minx=\"-180\" miny=\"-90\" maxx=\"180\" maxy=\"90\" /><Style><Name>WorldMapKitDefaultStyle</Name><Title>WorldMapKitDefaultStyle</Title></Style><Style><Name>WorldMapKitDefaultStyles</Name><Title>WorldMapKitDefaultStyles</Title></Style></Layer></Layer></Capability></wmt_ms_capabilities>";
                xmlDocument = new XmlDocument();
                // No resolver is set, so the external DTD named in the document is never fetched.
                xmlDocument.XmlResolver = null;

                xmlDocument.LoadXml(xmlText);
            }

            if (xmlDocument != null)
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
                ParseCapabilities(xmlDocument, nsmgr);
            }
        }

        /// <summary>
        /// Sends a plain GET for the capabilities and parses the response with DTD processing
        /// disabled. Errors are passed on to ProcessCapabilities, which falls back to the built-in
        /// document.
        /// </summary>
        private static XmlDocument GetRemoteXml(string requestCapabilities, WebProxy proxy)
        {
            XmlDocument returnXmlDocument = null;
            Stream dataStream = null;
            try
            {
                WebRequest request = WebRequest.Create(requestCapabilities);
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Proxy = proxy;
                WebResponse response = request.GetResponse();
                dataStream = response.GetResponseStream();
                // The request URL is passed as the reader's base URI.
                XmlTextReader reader = new XmlTextReader(requestCapabilities, dataStream);
                reader.DtdProcessing = DtdProcessing.Ignore;
                reader.XmlResolver = null;
                returnXmlDocument = new XmlDocument();
                returnXmlDocument.XmlResolver = null;
                returnXmlDocument.Load(reader);
            }
            finally
            {
                // The response stream is closed even when parsing throws.
                if (dataStream != null)
                {
                    dataStream.Close();
                }
            }
            return returnXmlDocument;
        }

        /// <summary>
        /// Parses the capabilities XML.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="namespaceManager"></param>
        private void ParseCapabilities(XmlDocument xmlDocument, XmlNamespaceManager namespaceManager)
        {
            // Get WMS Version
            if (xmlDocument.DocumentElement.Attributes["version"] != null)
            {
                version = xmlDocument.DocumentElement.Attributes["version"].Value;

                // An empty-prefix entry doesn't affect XPath, where unprefixed names always mean
                // no namespace. This is why every path here uses "sm:".
                namespaceManager.AddNamespace(string.Empty, "http://www.opengis.net/wms");
                if (version.Contains("1.3."))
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

            XmlNode nodeService = xmlDocument.DocumentElement.SelectSingleNode("sm:Service", namespaceManager);
            XmlNode nodeCapability = xmlDocument.DocumentElement.SelectSingleNode("sm:Capability", namespaceManager);

            if (nodeService != null)
                ParseServiceDescription(nodeService, namespaceManager);

            if (nodeCapability != null)
                ParseCapability(nodeCapability, namespaceManager);
        }

        /// <summary>
        /// Copies the title, abstract, fees, access rules, keywords and contact details. Each
        /// element that is missing becomes null.
        /// </summary>
        private void ParseServiceDescription(XmlNode nodeServiceDescription, XmlNamespaceManager namespaceManager)
        {
            serviceDescription.Title = ParseOneNode(nodeServiceDescription, "sm:Title", namespaceManager);
            serviceDescription.OnlineResource = ParseOneNode(nodeServiceDescription, "sm:OnlineResource/@xlink:href", namespaceManager);
            serviceDescription.Abstract = ParseOneNode(nodeServiceDescription, "sm:Abstract", namespaceManager);
            serviceDescription.Fees = ParseOneNode(nodeServiceDescription, "sm:Fees", namespaceManager);
            serviceDescription.AccessConstraints = ParseOneNode(nodeServiceDescription, "sm:AccessConstraints", namespaceManager);

            XmlNodeList xmlKeywordsNode = nodeServiceDescription.SelectNodes("sm:KeywordList/sm:Keyword", namespaceManager);
            if (xmlKeywordsNode != null)
            {
                // The array is sized from the number of matched keyword nodes, so a service
                // without keywords gets an empty array.
                serviceDescription.KeyWords = new string[xmlKeywordsNode.Count];
                for (int i = 0; i <= xmlKeywordsNode.Count - 1; i++)
                {
                    serviceDescription.KeyWords[i] = xmlKeywordsNode[i].InnerText;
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
            serviceDescription.contactInformation.personPrimary.Organization = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactPersonPrimary/sm:ContactOrganization", namespaceManager);
            serviceDescription.contactInformation.personPrimary.Person = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactPersonPrimary/sm:ContactPerson", namespaceManager);
            serviceDescription.contactInformation.VoiceTelephone = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactVoiceTelephone", namespaceManager);
        }

        /// <summary>
        /// Returns the InnerText of the first node that matches, or null when nothing matches.
        /// </summary>
        private static string ParseOneNode(XmlNode node, string nodeName, XmlNamespaceManager namespaceManager)
        {
            XmlNode oneNode = node.SelectSingleNode(nodeName, namespaceManager);
            if (oneNode != null)
            {
                return oneNode.InnerText;
            }

            return null;
        }

        /// <summary>
        /// Reads the request endpoints and formats first. Each top-level layer is then parsed,
        /// stored and given inherited styles before the exception formats are read.
        /// </summary>
        private void ParseCapability(XmlNode nodeCapability, XmlNamespaceManager namespaceManager)
        {
            XmlNode requestNode = nodeCapability.SelectSingleNode("sm:Request", namespaceManager);
            ParseRequest(requestNode, namespaceManager);
            XmlNodeList nodeList = nodeCapability.SelectNodes("sm:Layer", namespaceManager);
            foreach (XmlNode capabilityLayerNode in nodeList)
            {
                WmsServerLayer wmsServerLayer = ParseLayer(capabilityLayerNode, namespaceManager);
                wmsServerLayers.Add(wmsServerLayer);
                SetSubLayersDefaultAttributes(wmsServerLayer);
            }

            XmlNode exceptionNode = nodeCapability.SelectSingleNode("sm:Exception", namespaceManager);
            if (exceptionNode != null)
            {
                ParseExceptions(exceptionNode, namespaceManager);
            }
        }

        /// <summary>
        /// Creates one endpoint for each child element of GetMap/DCPType/HTTP. The element's own
        /// name, such as Get, becomes the method GetImageCore sets on the tile request. The
        /// built-in document gives four Get endpoints.
        /// </summary>
        private void ParseRequest(XmlNode xmlRequestNode, XmlNamespaceManager namespaceManager)
        {
            //GetMapNode is the must exist OperationType.
            XmlNode getMapNode = xmlRequestNode.SelectSingleNode("sm:GetMap", namespaceManager);
            XmlNode httpNode = getMapNode.SelectSingleNode("sm:DCPType/sm:HTTP", namespaceManager);
            if (httpNode != null && httpNode.HasChildNodes)
            {
                wmsRequests = new WmsOnlineResource[httpNode.ChildNodes.Count];

                for (int i = 0; i <= httpNode.ChildNodes.Count - 1; i++)
                {
                    WmsOnlineResource wmsRequest = new WmsOnlineResource();
                    wmsRequest.Type = httpNode.ChildNodes[i].Name;
                    // Finds the attribute by its literal prefixed name, so the document has to use
                    // the prefix xlink.
                    wmsRequest.OnlineResource = httpNode.ChildNodes[i].SelectSingleNode("sm:OnlineResource", namespaceManager).Attributes["xlink:href"].InnerText;
                    wmsRequests[i] = wmsRequest;
                }
            }

            // Formats are upper-cased so that SetDefaultOutputFormat can compare them with
            // upper-case MIME strings.
            XmlNodeList outputFormatList = getMapNode.SelectNodes("sm:Format", namespaceManager);
            for (int i = 0; i <= outputFormatList.Count - 1; i++)
            {
                serverOutputFormats.Add(outputFormatList[i].InnerText.ToUpperInvariant());
            }
        }

        /// <summary>
        /// Builds one layer and recurses into its child Layer elements. Only queryable="1" counts
        /// as queryable. CRS entries are used when present, otherwise SRS entries, all upper-cased.
        /// The box is taken from LatLonBoundingBox, or else from the first BoundingBox.
        /// </summary>
        private WmsServerLayer ParseLayer(XmlNode xmlLayer, XmlNamespaceManager namespaceManager)
        {
            WmsServerLayer wmsServerLayer = new WmsServerLayer();
            wmsServerLayer.Name = ParseOneNode(xmlLayer, "sm:Name", namespaceManager);
            wmsServerLayer.Title = ParseOneNode(xmlLayer, "sm:Title", namespaceManager);
            wmsServerLayer.Abstract = ParseOneNode(xmlLayer, "sm:Abstract", namespaceManager);
            XmlAttribute queryableAttribute = xmlLayer.Attributes["queryable"];
            wmsServerLayer.Queryable = queryableAttribute != null && queryableAttribute.InnerText == "1";

            XmlNodeList keyWordList = xmlLayer.SelectNodes("sm:KeywordList/sm:Keyword", namespaceManager);
            if (keyWordList != null)
            {
                wmsServerLayer.KeyWords = new string[keyWordList.Count];
                for (int i = 0; i <= keyWordList.Count - 1; i++)
                {
                    wmsServerLayer.KeyWords[i] = keyWordList[i].InnerText;
                }
            }

            XmlNodeList crsList = xmlLayer.SelectNodes("sm:CRS", namespaceManager);
            XmlNodeList srsList = xmlLayer.SelectNodes("sm:SRS", namespaceManager);
            if (crsList != null && crsList.Count > 0)
            {
                wmsServerLayer.Crs = new string[crsList.Count];
                for (int i = 0; i <= crsList.Count - 1; i++)
                {
                    wmsServerLayer.Crs[i] = crsList[i].InnerText.ToUpperInvariant();
                }
            }
            else
            {
                wmsServerLayer.Crs = new string[srsList.Count];
                for (int i = 0; i <= srsList.Count - 1; i++)
                {
                    wmsServerLayer.Crs[i] = srsList[i].InnerText.ToUpperInvariant();
                }
            }
            XmlNode legendNode;
            XmlNodeList wmsLayerStyleList = xmlLayer.SelectNodes("sm:Style", namespaceManager);
            if (wmsLayerStyleList != null)
            {
                wmsServerLayer.Styles = new WmsLayerStyle[wmsLayerStyleList.Count];
                for (int i = 0; i <= wmsLayerStyleList.Count - 1; i++)
                {
                    wmsServerLayer.Styles[i].Name = ParseOneNode(wmsLayerStyleList[i], "sm:Name", namespaceManager);
                    wmsServerLayer.Styles[i].Title = ParseOneNode(wmsLayerStyleList[i], "sm:Title", namespaceManager);
                    wmsServerLayer.Styles[i].Abstract = ParseOneNode(wmsLayerStyleList[i], "sm:Abstract", namespaceManager);

                    legendNode = wmsLayerStyleList[i].SelectSingleNode("sm:LegendUrl", namespaceManager);

                    if (legendNode != null)
                    {
                        wmsServerLayer.Styles[i].lengendUrl = new WmsStyleLegend();
                        // The legend width and height are parsed with the invariant culture. A
                        // missing attribute makes these lines throw, which stops parsing of this
                        // layer.
                        int width = int.Parse(legendNode.Attributes["width"].InnerText, CultureInfo.InvariantCulture);
                        int height = int.Parse(legendNode.Attributes["height"].InnerText, CultureInfo.InvariantCulture);
                        wmsServerLayer.Styles[i].lengendUrl.Width = width;
                        wmsServerLayer.Styles[i].lengendUrl.Height = height;
                        wmsServerLayer.Styles[i].lengendUrl.OnLineResource.OnlineResource = legendNode.SelectSingleNode("sm:OnlineResource", namespaceManager).Attributes["xlink:href"].InnerText;
                        wmsServerLayer.Styles[i].lengendUrl.OnLineResource.Type = legendNode.SelectSingleNode("sm:Format", namespaceManager).InnerText;
                    }

                    legendNode = wmsLayerStyleList[i].SelectSingleNode("sm:StyleSheetURL", namespaceManager);
                    if (legendNode != null)
                    {
                        wmsServerLayer.Styles[i].styleSheetUrl = new WmsOnlineResource();
                        wmsServerLayer.Styles[i].styleSheetUrl.OnlineResource = legendNode.SelectSingleNode("sm:OnlineResource", namespaceManager).Attributes["xlink:href"].InnerText;
                    }
                }
            }

            // Child Layer elements are parsed recursively, so the tree is as deep as the XML
            // nesting.
            XmlNodeList childLayerList = xmlLayer.SelectNodes("sm:Layer", namespaceManager);
            if (childLayerList != null)
            {
                wmsServerLayer.ChildLayers = new WmsServerLayer[childLayerList.Count];
                for (int i = 0; i <= childLayerList.Count - 1; i++)
                {
                    wmsServerLayer.ChildLayers[i] = ParseLayer(childLayerList[i], namespaceManager);
                }
            }
            // The variable is reused for the layer's bounding box node.
            legendNode = xmlLayer.SelectSingleNode("sm:LatLonBoundingBox", namespaceManager);
            if (legendNode == null)
            {
                legendNode = xmlLayer.SelectSingleNode("sm:BoundingBox", namespaceManager);
            }

            if (legendNode != null)
            {
                double minx = double.Parse(legendNode.Attributes["minx"].Value, CultureInfo.InvariantCulture);
                double miny = double.Parse(legendNode.Attributes["miny"].Value, CultureInfo.InvariantCulture);
                double maxx = double.Parse(legendNode.Attributes["maxx"].Value, CultureInfo.InvariantCulture);
                double maxy = double.Parse(legendNode.Attributes["maxy"].Value, CultureInfo.InvariantCulture);
                // Converted from min/max form to upper-left and lower-right corners. For example,
                // minx -180, miny -90, maxx 180, maxy 90 becomes (-180, 90) to (180, -90).
                wmsServerLayer.BoudingBox = new RectangleShape(minx, maxy, maxx, miny);
            }
            return wmsServerLayer;
        }

        /// <summary>
        /// Stores every Format text under the Exception node, keeping the server's casing.
        /// </summary>
        private void ParseExceptions(XmlNode xnException, XmlNamespaceManager namespaceManager)
        {
            XmlNodeList exceptionFormatNodeList = xnException.SelectNodes("sm:Format", namespaceManager);
            if (exceptionFormatNodeList != null)
            {
                exceptionFormats = new string[exceptionFormatNodeList.Count];
                for (int i = 0; i <= exceptionFormatNodeList.Count - 1; i++)
                {
                    exceptionFormats[i] = exceptionFormatNodeList[i].InnerText;
                }
            }
        }

        /// <summary>
        /// Copies each string into a new collection, so later changes to either collection don't
        /// affect the other.
        /// </summary>
        private static Collection<string> CloneCollection(IEnumerable<string> collection)
        {
            Collection<string> returnString = new Collection<string>();
            foreach (string name in collection) returnString.Add(name);
            return returnString;
        }

        #endregion Other Protected Methods

        #region Serialization

        /// <summary>
        /// Runs after the serialized fields have been restored, before the object is handed back.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // wmsServerLayers is not serialized, so it is recreated empty after deserialization.
            // hasParsedCapabilities is cleared, so the next OpenCore refills the list.
            if (wmsServerLayers == null) wmsServerLayers = new Collection<WmsServerLayer>();
            hasParsedCapabilities = false;
        }

        #endregion
    }
}
