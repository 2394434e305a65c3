#region Using Directives
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Permissions;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Threading.Tasks;
using System.Management;
#endregion Using Directives

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A tile-based layer that draws tiles from Bing Maps. All tiles are requested in Spherical Mercator projection; to display them in another projection,
    /// set the <see cref="ProjectionToSphericalMercator"/> property.
    /// </summary>
    /// <remarks>
    /// A <see cref="BingMapsLayer"/> knows how to get and display a map from Bing Maps.
    /// <para>Each layer uses the Bing Maps application id together with the current extent to download the appropriate set of images and metadata. The metadata is saved in the directory specified in the <see cref="RequestedTileCacheDirectory"/> property, or in the user's temp directory when none is specified, and is reused when there is no network connection.
    /// </para>	
    /// <para>
    /// <b>ATTENTION:</b>If you are going to display your maps in production environment, please follow all Bing Maps' policies closely.
    /// <br/>
    /// - <see cref="BingMapsLayer.ApplicationId"/>
    /// </para>
    /// To find and checkout all Bing Map policies, please visit http://www.bing.com/maps/product/deal.htm#spec1
    /// </remarks>
    [Serializable]
    public class BingMapsLayer : Layer
    {
        /// <summary>
        /// Namespace of the metadata XML; the XPath queries in Validate depend on it.
        /// </summary>
        private const string schema = "http://schemas.microsoft.com/search/local/ws/rest/v1";

        [Obfuscation(Exclude = true)]
        private string applicationId;
        [Obfuscation(Exclude = true)]
        private BingMapsMapType mapType;
        [Obfuscation(Exclude = true)]
        private string requestedTileCacheDirectory;
        [Obfuscation(Exclude = true)]
        private BingMapsPictureFormat cachePictureFormat;
        [Obfuscation(Exclude = true)]
        private System.Net.WebProxy proxy;
        [Obfuscation(Exclude = true)]
        private int timeoutInSeconds;
        [Obfuscation(Exclude = true)]
        private int tileWidth = 256;
        [Obfuscation(Exclude = true)]
        private int tileHeight = 256;
        [Obfuscation(Exclude = true)]
        private static object savingXmlLocker = new object();
        [Obfuscation(Exclude = true)]
        private string imageUriTemplate;
        [Obfuscation(Exclude = true)]
        private Collection<string> subDomains;
        [Obfuscation(Exclude = true)]
        private GeoImage logo;
        [Obfuscation(Exclude = true)]
        private Projection projectionToSphericalMercator;
        [Obfuscation(Exclude = true)]
        private int zoomlevelNumber;
        [Obfuscation(Exclude = true)]
        private double bingResolution;
        [Obfuscation(Exclude = true)]
        private BitmapTileCache tileCache;
        /// <summary>
        /// Occurs when the engine sends a web request to get Bing map images.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<SendingWebRequestEventArgs> SendingWebRequest;

        /// <summary>
        /// Occurs when the engine sent a web request to get Bing map images.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<SentWebRequestEventArgs> SentWebRequest;

        /// <summary>
        /// The Application level of Spherical Mercator projection "MaxExtent" property.
        /// </summary>
        private static readonly RectangleShape maxExtentInMeter = new RectangleShape(-20037508.3519999980926514, 20037508.3519999980926514, 20037508.3519999980926514, -20037508.3519999980926514);

        /// <summary>
        /// {0} is the map type name and {1} the application id. o=xml requests XML so Validate can
        /// parse it.
        /// </summary>
        private static readonly string loginServiceTemplate = "http://dev.virtualearth.net/REST/v1/Imagery/Metadata/{0}?&incl=ImageryProviders&o=xml&key={1}";
        [Obfuscation(Exclude = true)]
        private bool isDirty = true;

        private static readonly double[] levelOfDetail = new double[] { 78271.5170, 39135.7585, 19567.8792, 9783.9396, 4891.9698, 2445.9849, 1222.9925, 611.4962, 305.7481, 152.8741, 76.437, 38.2185, 19.1093, 9.5546, 4.7773, 2.3887, 1.1943, 0.5972, 0.2986, 0.1493, 0.0746, 0.0373, 0.0187 };

        /// <summary>
        /// Initializes a new instance of the <see cref="BingMapsLayer"/> class.
        /// </summary>
        /// <remarks>The layer will cache the tile files into CalteTo's temp folder by default.</remarks>
        public BingMapsLayer()
            : this(string.Empty, BingMapsMapType.Road, GetTemporaryFolder() + @"\BingMapsTileCache")
        {
        }

        /// <summary>
        /// Uses Road imagery and the temp-folder cache, like the parameterless constructor.
        /// </summary>
        public BingMapsLayer(string applicationId)
            : this(applicationId, BingMapsMapType.Road, GetTemporaryFolder() + @"\BingMapsTileCache")
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="BingMapsLayer"/> class with the specified application id, map type.
        /// </summary>
        /// <param name="applicationId">The specified application id.</param>
        /// <param name="mapType">The map type that is going to request from Bing Map service.</param>
        /// <remarks>The layer will cache the tile files into CalteTo's temp folder by default.</remarks>
        public BingMapsLayer(string applicationId, BingMapsMapType mapType) : this(applicationId, mapType, GetTemporaryFolder() + @"\BingMapsTileCache")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BingMapsLayer"/> class with the specified application id, map type and tile cache directory.
        /// </summary>
        /// <param name="applicationId">The specified application id.</param>
        /// <param name="mapType">The map type that is going to request from Bing Map service.</param>
        public BingMapsLayer(string applicationId, BingMapsMapType mapType, string cacheDirectory)
        {
            // Empty until Validate fills it. GetImageryUri returns null while it is empty.
            this.subDomains = new Collection<string>();
            // Make sure the cachDirectory has been closed with "\".
            if (!string.IsNullOrEmpty(cacheDirectory) && cacheDirectory[cacheDirectory.Length - 1] != '\\')
            {
                cacheDirectory += "\\";
            }
            ApplicationId = applicationId;
            MapType = mapType;
            // A null or empty directory is kept as is; Validate then falls back to the temp
            // folder.
            CacheDirectory = cacheDirectory;            
     
            MemoryStream stream = new MemoryStream();
            // The embedded logo is converted to a PNG stream so it can be wrapped as a GeoImage.
            Resources.BingMapsLogo.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            logo = new GeoImage(stream);
      }

        #region Public Properties
        private int TileWidth
        {
            get { return tileWidth; }
        }
        /// <summary>
        /// Gets or sets a value that provides an bridge to convert a target projection to a spherical mercator. 
        /// </summary>
        public Projection ProjectionToSphericalMercator
        {
            get
            {
                return projectionToSphericalMercator;
            }
            set { projectionToSphericalMercator = value; }
        }
        private int TileHeight
        {
            get { return tileHeight; }
        }

        /// <summary>
        /// Gets or sets the application id for the Bing map.
        /// </summary>
        public string ApplicationId
        {
            get { return applicationId; }
            set
            {
                // An empty or null current id is always replaced, even by an equal value. Any
                // change marks the metadata for reloading.
                if (string.IsNullOrEmpty(applicationId) || !applicationId.Equals(value, StringComparison.Ordinal))
                {
                    applicationId = value;
                    // The next OpenCore, DrawCore or GetImageryUri call refetches the metadata
                    // with the new id.
                    isDirty = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the map type of Bing to be requested from Bing web.
        /// </summary>
        public BingMapsMapType MapType
        {
            get { return mapType; }
            set
            {
                // Each map type has its own image template, so a change forces Validate to run
                // again.
                if (mapType != value)
                {
                    mapType = value;
                    isDirty = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the directory to which the tiles are to be downloaded.
        /// </summary>
        public string RequestedTileCacheDirectory
        {
            get { return requestedTileCacheDirectory; }
            set { requestedTileCacheDirectory = value; }
        }

        /// <summary>
        /// Alias of RequestedTileCacheDirectory; both read and write the same field.
        /// </summary>
        [Obsolete("This property is obsoleted, please use the property RequestedTileCacheDirectory instead. This property is obsolete and may be removed in or after version 8.0.")]
        public string CacheDirectory
        {
            get { return requestedTileCacheDirectory; }
            set { requestedTileCacheDirectory = value; }
        }
        /// <summary>
        /// Gets or sets the tile cache in which the drawn images are kept.
        /// </summary>
        public BitmapTileCache TileCache
        {
            get { return tileCache; }
            set { tileCache = value; }
        }
        public BingMapsPictureFormat CachePictureFormat
        {
            get { return cachePictureFormat; }
            set { cachePictureFormat = value; }
        }
        /// <summary>
        /// Gets or sets a Web proxy for the Bing request.
        /// </summary>
        public WebProxy Proxy
        {
            get { return proxy; }
            set { proxy = value; }
        }

        /// <summary>
        /// Gets or set the values that is going to be passed to the request object for the layer.
        /// </summary>
        public int TimeoutInSeconds
        {
            get { return timeoutInSeconds; }
            set { timeoutInSeconds = value; }
        }

        /// <summary>
        /// Gets or sets the logo image of Bing MAp.
        /// </summary>
        public GeoImage Logo
        {
            get { return logo; }
            set { logo = value; }
        }
        #endregion

        #region Protected Method
        /// <summary>
        /// Fine tunes the records of the BingMapsLayer on open.
        /// </summary>
        protected override void OpenCore()
        {
            // The base class opens first. Metadata is fetched only when the key or map type
            // changed or has never been loaded.
            base.OpenCore();
            if (isDirty)
            {
                Validate();
            }
        }

        /// <summary>
        /// Draws the images or features based on the spatital extent in the current view port.
        /// </summary>
        /// <param name="canvas">The canvas used to get the images requested from the Bing Map.</param>
        /// <param name="labelsInAllLayers">The labels that might be drew during the process.</param>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            // Opened before DrawCore converts extents with it below.
            if (projectionToSphericalMercator != null)
            {
                //If the bing map should be displayed in the other projection we need to make sure it is openned before the user used displayextent to set the current extent as Projection's Methods.
                if (!projectionToSphericalMercator.IsOpen)
                {
                    projectionToSphericalMercator.Open();
                }
            }
            // Metadata must be loaded before any tile URI can be built.
            if (isDirty)
            {
                Validate();
            }

            // A view outside the world extent draws nothing and sends no tile requests.
            if (canvas.CurrentWorldExtent.IsDisjointed(maxExtentInMeter))
            {
                return;
            }

            RectangleShape drawnExtent = canvas.CurrentWorldExtent;
            if (projectionToSphericalMercator != null)
            {
                // Tile math runs in Spherical Mercator meters. The view is converted first when it
                // uses another projection.
                drawnExtent = ProjectionToSphericalMercator.ConvertToInternalProjection(canvas.CurrentWorldExtent);
            }

            // The level comes from the canvas extent in its own map unit, not from drawnExtent.
            zoomlevelNumber = ExtentHelper.GetCurrentZoomLevelNumber(canvas.Width, canvas.CurrentWorldExtent, canvas.MapUnit, canvas.Dpi);
            // Keeps the level between 1 and 19 before it indexes the zoom level set and sets
            // 2^level as the number of tiles per side.
            if (zoomlevelNumber >= 20)
            {
                zoomlevelNumber = 19;
            }
            if (zoomlevelNumber == 0)
            {
                zoomlevelNumber = 1;
            }
            Collection<ZoomLevel> zoomLevels = new BingMapsZoomLevelSet().GetZoomLevels();
            double currentScale = zoomLevels[zoomlevelNumber].Scale;

            // Map units per pixel at the snapped Bing level. Multiplying by the 256-pixel tile
            // size gives the world size of one tile at this level.
            bingResolution = currentScale * 0.0254000508 / 96.00;
            //Bing maps tile: 256 * 256 
            double tileWidthAtCurrentScaleLevel = bingResolution * tileWidth;
            double tileHeightAtCurrentScaleLevel = bingResolution * tileHeight;

            double upperLeftX = drawnExtent.UpperLeftPoint.X;
            // The view is clamped to the world extent so tile indices start at the world edge. Y
            // grows upward, so the upper-left Y is the maximum.
            if (upperLeftX < maxExtentInMeter.UpperLeftPoint.X) upperLeftX = maxExtentInMeter.UpperLeftPoint.X;

            double lowerRightX = drawnExtent.LowerRightPoint.X;
            if (lowerRightX > maxExtentInMeter.LowerRightPoint.X) lowerRightX = maxExtentInMeter.LowerRightPoint.X;

            double upperLeftY = drawnExtent.UpperLeftPoint.Y;
            if (upperLeftY > maxExtentInMeter.UpperLeftPoint.Y) upperLeftY = maxExtentInMeter.UpperLeftPoint.Y;

            double lowerRightY = drawnExtent.LowerRightPoint.Y;
            if (lowerRightY < maxExtentInMeter.LowerRightPoint.Y) lowerRightY = maxExtentInMeter.LowerRightPoint.Y;

            // Tile indices count from the world's left edge and downward from its top edge, so row
            // 0 is the northern edge. Floor on the start and Ceiling on the end also include
            // partly visible tiles. Example: tiles 1000 m wide, left edge 2500 m in and right edge
            // 4100 m in give columns 2 to 5, which is three tiles.
            int startTileX = (int)Math.Floor((upperLeftX - maxExtentInMeter.UpperLeftPoint.X) / tileWidthAtCurrentScaleLevel);
            int endTileX = (int)Math.Ceiling((lowerRightX - maxExtentInMeter.UpperLeftPoint.X) / tileWidthAtCurrentScaleLevel);
            int startTileY = (int)Math.Floor((maxExtentInMeter.UpperLeftPoint.Y - upperLeftY) / tileHeightAtCurrentScaleLevel);
            int endTileY = (int)Math.Ceiling((maxExtentInMeter.UpperLeftPoint.Y - lowerRightY) / tileHeightAtCurrentScaleLevel);

            int totalWidth = (endTileX - startTileX) * tileWidth;
            int totalHeight = (endTileY - startTileY) * tileWidth;

            Bitmap bitmap = RequestTileImagesInAsync(startTileX, startTileY, endTileX, endTileY);
            double tileExtentUpperLeftX = maxExtentInMeter.UpperLeftPoint.X + startTileX * tileWidthAtCurrentScaleLevel;
            double tileExtentLowerRightX = maxExtentInMeter.UpperLeftPoint.X + endTileX * tileWidthAtCurrentScaleLevel;
            double tileExtentUpperLeftY = maxExtentInMeter.UpperLeftPoint.Y - endTileY * tileHeightAtCurrentScaleLevel;
            double tileExtentLowerRightY = maxExtentInMeter.UpperLeftPoint.Y - startTileY * tileHeightAtCurrentScaleLevel;
            // Snapped to whole tiles, so this extent usually covers more than the view. The
            // arguments are left, top, right and bottom; the top comes from startTileY and the
            // bottom from endTileY.
            RectangleShape tileExtent = new RectangleShape(tileExtentUpperLeftX, tileExtentLowerRightY, tileExtentLowerRightX, tileExtentUpperLeftY);

            MemoryStream memoryStream = new MemoryStream();
            // PNG stream of the mosaic, needed as a GeoImage for raster reprojection.
            bitmap.Save(memoryStream, ImageFormat.Png);
            //Num of pixel per map unit.

            double worldExtentPerPixelX = canvas.CurrentWorldExtent.Width / canvas.Width;
            double worldExtentPerPixelY = canvas.CurrentWorldExtent.Height / canvas.Height;
            // The scale is snapped to a zoom level so the cache sees a stable scale for nearby
            // views.
            double currentMapScale = GetScale(canvas.CurrentWorldExtent, canvas.Width, canvas.Height, canvas.MapUnit);
            if (this.TileCache != null)
            {
                // Set before GetTile and SaveTile so both look up and store tiles at the snapped
                // scale.
                this.TileCache.TileMatrix.Scale = currentMapScale;
            }
            RectangleShape resultExtent = tileExtent;
            if (ProjectionToSphericalMercator != null)
            {
                resultExtent = projectionToSphericalMercator.ConvertToExternalProjection(tileExtent);
            }

            // Cache entries are keyed by the exact current world extent, so a hit needs the same
            // view as an earlier draw.
            if (this.TileCache != null && this.TileCache.GetTile(canvas.CurrentWorldExtent).Bitmap != null)
            {
                BitmapTile cachedBitmapTile = this.TileCache.GetTile(canvas.CurrentWorldExtent);
                // Pixel offsets of the cached image's upper-left corner from the view's upper-left
                // corner. The y value is negated because map Y grows upward while screen y grows
                // downward.
                double cachedBitmapTileWidthRatio = (cachedBitmapTile.BoundingBox.UpperLeftPoint.X - canvas.CurrentWorldExtent.UpperLeftPoint.X) / worldExtentPerPixelX;
                double cachedBitmapTileHeightRatio = -(cachedBitmapTile.BoundingBox.UpperLeftPoint.Y - canvas.CurrentWorldExtent.UpperLeftPoint.Y) / worldExtentPerPixelX;
                MemoryStream cachedBitmapTileMemoryStream = new MemoryStream();
                cachedBitmapTile.Bitmap.Save(cachedBitmapTileMemoryStream, System.Drawing.Imaging.ImageFormat.Png);
                GeoImage cachedBitmapTileGeoImage = new GeoImage(cachedBitmapTileMemoryStream);
                canvas.DrawScreenImage(cachedBitmapTileGeoImage, canvas.Width * 0.5f, canvas.Height * 0.5f, canvas.Width, canvas.Height, DrawingLevel.LevelOne, (float)cachedBitmapTileWidthRatio, (float)cachedBitmapTileHeightRatio, 0);
            }
            else
            {
                if (ProjectionToSphericalMercator != null)
                {
                    // Reprojection returns a new image together with its own bounds. Those bounds
                    // replace resultExtent so placement uses the reprojected footprint.
                    RasterProjectionResult result = projectionToSphericalMercator.ConvertToExternalProjection(new GeoImage(memoryStream), tileExtent);
                    GdiPlusGeoCanvas gdiCanvas = new GdiPlusGeoCanvas();
                    Stream imageStream = result.Image.GetImageStream(gdiCanvas);
                    bitmap.Dispose();
                    bitmap = new Bitmap(imageStream);
                    resultExtent = result.ImageExtent;
                }

                // Example: a result extent 2048 m wide over 1024 pixels is 2 m per pixel. With a
                // view at 1 m per pixel the ratio is 2, so the image is stretched to 2048 pixels.
                double resultExtentPixelWidth = resultExtent.Width / bitmap.Width;
                double resultExtentPixelHeight = resultExtent.Height / bitmap.Height;
                //**The numbers multiplied is the zoom ratio that is used in image resizing.
                double imageWidthRatio = (resultExtentPixelWidth / worldExtentPerPixelX);
                double imageHeightRatio = (resultExtentPixelHeight / worldExtentPerPixelY);

                double resultWidth = bitmap.Width * imageWidthRatio;
                double resultHeight = bitmap.Height * imageHeightRatio;


                // Stretches the mosaic to screen-pixel size. The int casts truncate, so the result
                // can be up to one pixel short.
                Bitmap resizedBitmap = ExtentHelper.GetStretchedBitmap(bitmap, new Rectangle(0, 0, (int)resultWidth, (int)resultHeight), new RectangleF(0, 0, bitmap.Width, bitmap.Height));

                //Num of pixels from the left to the tileExtentUpperLeftPointX.
                double xOffsetOfTileExtentAtCurrentScaleLevel = (resultExtent.UpperLeftPoint.X - canvas.CurrentWorldExtent.UpperLeftPoint.X) / worldExtentPerPixelX;
                //Num of pixels from the top to the tileExtentUpperLeftPointY.
                double yOffsetOfTileExtentAtCurrentScaleLevel = -(resultExtent.UpperLeftPoint.Y - canvas.CurrentWorldExtent.UpperLeftPoint.Y) / worldExtentPerPixelX;

                // Canvas-sized and initially transparent. Any part of the view not covered by
                // tiles stays clear.
                Bitmap newBitmap = new Bitmap((int)canvas.Width, (int)canvas.Height);
                if (bitmap.Width > 0 && bitmap.Height > 0)
                {
                    System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(newBitmap);
                    // Negative offsets are allowed; the part of the mosaic left of or above the
                    // view is clipped.
                    graphics.DrawImageUnscaled(resizedBitmap, (int)xOffsetOfTileExtentAtCurrentScaleLevel, (int)yOffsetOfTileExtentAtCurrentScaleLevel);
                    resizedBitmap.Dispose();
                    graphics.Dispose();
                }
                //Manually save the image into the tile cache.
                if (this.TileCache != null)
                {
                    // Stores the composed view image rather than the raw tiles, keyed by this
                    // extent and scale.
                    BitmapTile tile = new BitmapTile(newBitmap, canvas.CurrentWorldExtent, currentMapScale);
                    this.TileCache.SaveTile(tile);
                }
                MemoryStream newMemoryStream = new MemoryStream();
                newBitmap.Save(newMemoryStream, System.Drawing.Imaging.ImageFormat.Png);
                GeoImage geoImage = new GeoImage(newMemoryStream);
                // Centred on the canvas at full canvas size with no offset, because the offsets
                // are already baked into newBitmap.
                canvas.DrawScreenImage(geoImage, canvas.Width * 0.5f, canvas.Height * 0.5f, canvas.Width, canvas.Height, DrawingLevel.LevelOne, 0, 0, 0);
                bitmap.Dispose();
                newBitmap.Dispose();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Handles the outgoing Bing tile requests.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnSendingWebRequest(SendingWebRequestEventArgs e)
        {
            // Copying the delegate first means an unsubscribe between the check and the call
            // cannot leave a null handler.
            EventHandler<SendingWebRequestEventArgs> handler = SendingWebRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="SentWebRequest"/> event after a tile request has been sent.
        /// </summary>
        /// <param name="e">The <see cref="SentWebRequestEventArgs"/> instance containing the event data.</param>
        protected virtual void OnSentWebRequest(SentWebRequestEventArgs e)
        {
            EventHandler<SentWebRequestEventArgs> handler = SentWebRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Meter units use the Spherical Mercator levels; any other unit uses the default level
        /// set.
        /// </summary>
        private double GetScale(RectangleShape worldExtent, float screenWidth, float screenHeight, GeographyUnit worldExtentUnit)
        {
            ZoomLevelSet zoomLevelSet = null;
            if (worldExtentUnit == GeographyUnit.Meter)
            {
                zoomLevelSet = new SphericalMercatorZoomLevelSet();
            }
            else
            {
                zoomLevelSet = new ZoomLevelSet();
            }
            Collection<double> zoomLevels = new Collection<double>();
            foreach (ZoomLevel zoomLevel in zoomLevelSet.GetZoomLevels())
            {
                zoomLevels.Add(zoomLevel.Scale);
            }

            double scale = ExtentHelper.GetScale(worldExtent, screenWidth, worldExtentUnit);
            // Returns the scale of the snapped level rather than the raw scale.
            int currentScaleIndex = ExtentHelper.GetSnappedZoomLevelIndex(scale, zoomLevels);
            double currentScale = zoomLevels[currentScaleIndex];
            return currentScale;
        }

        private Bitmap RequestTileImagesInAsync(int startTileX, int startTileY, int endTileX, int endTileY)
        {
            int totalWidth = (endTileX - startTileX) * tileWidth;
            int totalHeight = (endTileY - startTileY) * tileHeight;
            var bitmap = new Bitmap(totalWidth, totalHeight);
            var graphics = System.Drawing.Graphics.FromImage(bitmap);

            Collection<BingMapsTile> tiles = new Collection<BingMapsTile>();
            List<System.Threading.Tasks.Task> allDownloadTasks = new List<System.Threading.Tasks.Task>();

            // Tiles per side at this level. Level 19 gives 524288, which still fits in an int.
            int tileCountInOneDirectionPerLevel = (int)Math.Pow(2, zoomlevelNumber);
            int tilesPerRow = tileCountInOneDirectionPerLevel;
            for (var i = startTileY; i < endTileY; i++)
            {
                // Rows above or below the world are skipped rather than wrapped, so those strips
                // stay transparent.
                if (i < 0 || i >= tileCountInOneDirectionPerLevel)
                    continue;
                for (var j = startTileX; j < endTileX; j++)
                {
                    var x = j;
                    if (j < 0 || j >= tilesPerRow)
                    {
                        double widthAtCurrentScale = (TileWidth * bingResolution);
                        int numX = (int)Math.Floor(maxExtentInMeter.Width / widthAtCurrentScale);
                        // Wraps the column into 0..numX-1, so views past the antimeridian repeat
                        // the world. Example with numX 4: j = -1 gives 3 and j = 5 gives 1. The
                        // extra "+ numX" keeps C#'s negative remainder from going below zero.
                        x = ((x % numX) + numX) % numX;
                    }

                    // Pixel near the tile's centre, in global pixel space, from which the tile's
                    // latitude and longitude are derived.
                    var pixelX = (double)tileWidth * (((double)j) + 0.5) - 1;
                    var pixelY = (double)tileHeight * (((double)i) + 0.5) - 1;

                    double latitude;
                    double longitude;
                    BingMapsTileSystem.PixelXYToLatLong((int)pixelX, (int)pixelY, zoomlevelNumber, out latitude, out longitude);
                    BingMapsTile tile = new BingMapsTile(ApplicationId, latitude, longitude, zoomlevelNumber);

                    tile.ImageUri = GetImageryUri(i, x, zoomlevelNumber);
                    tile.TileWidth = tileWidth;
                    tile.TileHeight = tileHeight;
                    // PositionX uses the unwrapped j, so a wrapped tile is drawn in its own slot
                    // of the mosaic while x only picks which image to fetch.
                    tile.PositionX = (j - startTileX) * tileWidth;
                    tile.PositionY = (i - startTileY) * tileHeight;
                    tile.Column = x;
                    tile.Row = i;
                    tile.CacheDirectory = RequestedTileCacheDirectory;
                    if (this.TileCache != null)
                    {
                        tile.PictureFormat = this.TileCache.ImageFormat;    //Image format must be matched between the BingMapsLayer and BitmapTileCache.
                    }
                    else
                    {
                        tile.PictureFormat = TileImageFormat.Png;
                    }
                    tile.MapType = MapType;
                    tile.Proxy = Proxy;
                    tile.TimeoutInSeconds = TimeoutInSeconds;
                    tile.SendingWebRequest += new EventHandler<SendingWebRequestEventArgs>(tile_SendingWebRequest);
                    tile.SentWebRequest += new EventHandler<SentWebRequestEventArgs>(tile_SentWebRequest);
                    tiles.Add(tile);

                    // Each tile paints through the same Graphics, passed as task state, at its
                    // PositionX/PositionY. The task starts immediately on the default scheduler.
                    var drawingTask = new System.Threading.Tasks.Task(tile.Draw, graphics);
                    drawingTask.Start();
                    allDownloadTasks.Add(drawingTask);
                }
            }

            double extentX1 = maxExtentInMeter.UpperLeftPoint.X + startTileX * TileWidth * bingResolution;
            double extentY1 = maxExtentInMeter.UpperLeftPoint.Y - startTileY * TileHeight * bingResolution;
            double extentX2 = maxExtentInMeter.UpperLeftPoint.X + endTileX * TileWidth * bingResolution;
            double extentY2 = maxExtentInMeter.UpperLeftPoint.Y - endTileY * TileHeight * bingResolution;

            // Blocks the drawing thread until every tile task ends. An exception thrown inside a
            // task would surface here as an AggregateException rather than through the check
            // below.
            System.Threading.Tasks.Task.WaitAll(allDownloadTasks.ToArray());


            // Tile errors are rethrown only after WaitAll, so no task is still painting into the
            // shared bitmap when the exception leaves. Only the first failing tile, in
            // row-then-column order, is reported.
            foreach (BingMapsTile tile in tiles)
            {
                if (tile.BingMapsInnerException != null)
                {
                    throw tile.BingMapsInnerException;
                }
            }

            return bitmap;
        }

        private void DrawTiles(GeoCanvas canvas, int startTileCol, int endTileCol, int startTileRow, int endTileRow, int zoomLevel)
        {
            Bitmap bitmap = null;
            Graphics graphics = null;
            MemoryStream resultStream = null;
            MemoryStream stream = null;
            try
            {
                Collection<ZoomLevel> zoomLevels = new BingMapsZoomLevelSet().GetZoomLevels();
                double currentScale = zoomLevels[zoomLevel].Scale;
                double ratio = currentScale / canvas.CurrentScale;
                double resolution = GetResolutionFromScale(canvas.CurrentScale) * ratio;

                int totalWidth = (endTileCol - startTileCol) * tileWidth;
                int totalHeight = (endTileRow - startTileRow) * tileHeight;
                bitmap = new Bitmap(totalWidth, totalHeight);
                graphics = System.Drawing.Graphics.FromImage(bitmap);

                Collection<BingMapsTile> tiles = new Collection<BingMapsTile>();
                List<System.Threading.Tasks.Task> allDownloadTasks = new List<System.Threading.Tasks.Task>();

                int tileCountInOneDirectionPerLevel = (int)Math.Pow(2, zoomLevel);
                int tilesPerRow = tileCountInOneDirectionPerLevel;
                for (var i = startTileRow; i < endTileRow; i++)
                {
                    if (i < 0 || i >= tileCountInOneDirectionPerLevel)
                        continue;
                    for (var j = startTileCol; j < endTileCol; j++)
                    {
                        var x = j;
                        if (j < 0 || j >= tilesPerRow)
                        {
                            double widthAtCurrentScale = (TileWidth * resolution);
                            int numX = (int)Math.Floor(maxExtentInMeter.Width / widthAtCurrentScale);
                            x = ((x % numX) + numX) % numX;
                        }

                        var pixelX = (double)tileWidth * (((double)j) + 0.5) - 1;
                        var pixelY = (double)tileHeight * (((double)i) + 0.5) - 1;

                        double latitude;
                        double longitude;
                        BingMapsTileSystem.PixelXYToLatLong((int)pixelX, (int)pixelY, zoomLevel, out latitude, out longitude);
                        BingMapsTile tile = new BingMapsTile(ApplicationId, latitude, longitude, zoomLevel);

                        tile.ImageUri = GetImageryUri(i, x, zoomLevel);
                        tile.TileWidth = tileWidth;
                        tile.TileHeight = tileHeight;
                        tile.PositionX = (j - startTileCol) * tileWidth;
                        tile.PositionY = (i - startTileRow) * tileHeight;
                        tile.Column = x;
                        tile.Row = i;
                        tile.CacheDirectory = RequestedTileCacheDirectory;
                        tile.PictureFormat = this.TileCache.ImageFormat;    //Image format must be matched between the BingMapsLayer and BitmapTileCache.
                        tile.MapType = MapType;
                        tile.Proxy = Proxy;
                        tile.TimeoutInSeconds = TimeoutInSeconds;
                        tile.SendingWebRequest += new EventHandler<SendingWebRequestEventArgs>(tile_SendingWebRequest);
                        tile.SentWebRequest += new EventHandler<SentWebRequestEventArgs>(tile_SentWebRequest);
                        tiles.Add(tile);

                        var drawingTask = new System.Threading.Tasks.Task(tile.Draw, graphics);
                        drawingTask.Start();
                        allDownloadTasks.Add(drawingTask);
                    }
                }

                double extentX1 = maxExtentInMeter.UpperLeftPoint.X + startTileCol * TileWidth * resolution;
                double extentY1 = maxExtentInMeter.UpperLeftPoint.Y - startTileRow * TileHeight * resolution;
                double extentX2 = maxExtentInMeter.UpperLeftPoint.X + endTileCol * TileWidth * resolution;
                double extentY2 = maxExtentInMeter.UpperLeftPoint.Y - endTileRow * TileHeight * resolution;

                System.Threading.Tasks.Task.WaitAll(allDownloadTasks.ToArray());


                foreach (BingMapsTile tile in tiles)
                {
                    if (tile.BingMapsInnerException != null)
                    {
                        throw tile.BingMapsInnerException;
                    }
                }

                int startX = (int)((canvas.CurrentWorldExtent.UpperLeftPoint.X - extentX1) / resolution);
                int startY = (int)((extentY1 - canvas.CurrentWorldExtent.UpperLeftPoint.Y) / resolution);
                double xRatio = canvas.CurrentWorldExtent.Width / (extentX2 - extentX1) * bitmap.Width;
                double yRatio = canvas.CurrentWorldExtent.Height / (extentY1 - extentY2) * bitmap.Height;
                stream = new MemoryStream();
                Bitmap cropedBitmap = ExtentHelper.GetStretchedBitmap(bitmap, new Rectangle(0, 0, (int)canvas.Width, (int)canvas.Height), new RectangleF(startX, startY, (float)xRatio, (float)yRatio));
                cropedBitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);

                canvas.DrawScreenImageWithoutScaling(new GeoImage(stream), canvas.Width * 0.5f, canvas.Height * 0.5f, DrawingLevel.LevelOne, 0, 0, 0);
                //After regular map is drawn on, draw Logo image in question.
                if (logo != null)
                {
                    canvas.DrawScreenImageWithoutScaling(logo, logo.GetWidth() * 0.5f, logo.GetHeight() * 0.5f, DrawingLevel.LevelOne, 0, canvas.Height - logo.GetHeight(), 0);
                }
            }
            finally
            {
                if (resultStream != null)
                {
                    resultStream.Dispose();
                }
                if (stream != null)
                {
                    stream.Dispose();
                }
                if (graphics != null)
                {
                    graphics.Dispose();
                }
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes the row first, then the column. It may call Validate and therefore reach the
        /// network. It returns null while no subdomains are known.
        /// </summary>
        public Uri GetImageryUri(int rowIndex, int columnIndex, int zoomLevelIndex)
        {
            if (isDirty) Validate();
            if (subDomains.Count == 0) return null;

            string quadKey = TileXYToQuadKey(columnIndex, rowIndex, zoomLevelIndex);
            string result = imageUriTemplate;
            // The same column always uses the same subdomain, which spreads requests across hosts.
            // Example: with 4 subdomains, column 6 uses index 2. columnIndex must not be negative,
            // or the remainder gives an out-of-range index.
            result = result.Replace("{subdomain}", subDomains[columnIndex % subDomains.Count]);
            result = result.Replace("{quadkey}", quadKey);
            // The culture placeholder is always filled with en-US, whatever the thread culture.
            result = result.Replace("{culture}", "en-US");
            result += "&n=z"; // No caption.
            return new Uri(result);
        }

        private void tile_SentWebRequest(object sender, SentWebRequestEventArgs e)
        {
            OnSentWebRequest(e);
        }

        /// <summary>
        /// Re-raises each tile's request event from the layer, so subscribers only need to attach
        /// to the layer.
        /// </summary>
        private void tile_SendingWebRequest(object sender, SendingWebRequestEventArgs e)
        {
            OnSendingWebRequest(e);
        }

        /// <summary>
        /// Builds the quadkey one digit per level, most significant bit first; a set column bit
        /// adds 1 and a set row bit adds 2. Example: column 3, row 5, level 3 gives "213". Level 0
        /// gives an empty string, and bits above the level are ignored.
        /// </summary>
        private static string TileXYToQuadKey(int tileX, int tileY, int levelOfDetail)
        {
            StringBuilder quadKey = new StringBuilder();
            for (int i = levelOfDetail; i > 0; i--)
            {
                char digit = '0';
                int mask = 1 << (i - 1);
                if ((tileX & mask) != 0)
                {
                    digit++;
                }
                if ((tileY & mask) != 0)
                {
                    digit++;
                    digit++;
                }
                quadKey.Append(digit);
            }
            return quadKey.ToString();
        }

        private static int GetCurrentZoomLevel(GeoCanvas canvas)
        {
            double actualResolution = Math.Max(canvas.CurrentWorldExtent.Width / canvas.Width, canvas.CurrentWorldExtent.Height / canvas.Height);
            int snappedZoomLevelIndex = 0;
            if (actualResolution >= levelOfDetail[0])
            {
                return 1;
            }

            if (actualResolution <= levelOfDetail[22])
            {
                return 23;
            }
            else
            {
                for (int i = 1; i < levelOfDetail.Length; i++)
                {
                    if (actualResolution > levelOfDetail[i] && actualResolution < levelOfDetail[i - 1])
                    {
                        snappedZoomLevelIndex = (actualResolution - levelOfDetail[i]) > (levelOfDetail[i - 1] - actualResolution) ? (i - 1) : i;
                        return snappedZoomLevelIndex + 1;
                    }
                }
            }
            return snappedZoomLevelIndex;
        }

        private void Validate()
        {
            //Configure Bing Map MetaData directory and file name.
            string cacheDirectory = string.IsNullOrEmpty(CacheDirectory) ? GetTemporaryFolder() : CacheDirectory;
            // The metadata file sits directly in the cache directory, so its parent is that
            // directory.
            string metaDataPath = Path.Combine(cacheDirectory, @"BingMapsMetadata.xml");

            //Make sure the metadata directory exists.
            DirectoryInfo metaDataDirectory = Directory.GetParent(metaDataPath);
            if (!metaDataDirectory.Exists)
            {
                metaDataDirectory.Create();
            }

            //Here we need to  build / update the metadata to see the imagery template.
            System.Xml.XmlDocument xmlDocument = null;
            // A connected adapter does not prove the service is reachable, so RequestXml can still
            // throw. Offline, the last saved metadata is the only source of the image template.
            if (IsNetworkAlive())
            {
                xmlDocument = RequestXml(metaDataPath);
            }
            else
            {
                //Without a network connection the saved metadata is loaded as it is.
                xmlDocument = new XmlDocument();
                // A null resolver keeps the loader from fetching external DTDs or entities
                // referenced by the file.
                xmlDocument.XmlResolver = null;
                // Throws if no metadata was ever saved to this path, for example on the first run
                // without a network connection.
                xmlDocument.Load(metaDataPath);
            }
            
            if (xmlDocument != null)
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
                nsmgr.AddNamespace("bing", schema);
                // The metadata elements live in the schema namespace, so every XPath step needs
                // the "bing" prefix bound above.
                XmlNode responseNode = xmlDocument.SelectSingleNode("bing:Response", nsmgr);

                XmlNode imageUrlNode = responseNode.SelectSingleNode("bing:ResourceSets/bing:ResourceSet/bing:Resources/bing:ImageryMetadata/bing:ImageUrl", nsmgr);
                XmlNodeList subDomainNodes = responseNode.SelectNodes("bing:ResourceSets/bing:ResourceSet/bing:Resources/bing:ImageryMetadata/bing:ImageUrlSubdomains/bing:string", nsmgr);
                // Both nodes are needed to rebuild the template. An empty subdomain list leaves
                // subDomains empty, after which GetImageryUri returns null.
                if (imageUrlNode != null && subDomainNodes != null)
                {
                    imageUriTemplate = imageUrlNode.InnerText;
                    subDomains.Clear();
                    foreach (XmlNode node in subDomainNodes)
                    {
                        subDomains.Add(node.InnerText);
                    }
                }
                // Cleared whenever a document was loaded, even if the expected nodes were missing.
                // In that case the previous template and subdomains stay in use until
                // ApplicationId or MapType marks the layer dirty again.
                isDirty = false;
            }
        }

        /// <summary>
        /// Requests the Bing Maps and saves(rebuild) the parameters on local directory.
        /// </summary>
        /// <param name="xmlPath">The XML path.</param>
        /// <returns>XmlDocument.</returns>
        private XmlDocument RequestXml(string xmlPath)
        {
            // The map type's name is part of the URL, so changing MapType must refetch the
            // metadata. InvariantCulture keeps the formatting independent of the thread culture.
            string loginString = string.Format(CultureInfo.InvariantCulture, loginServiceTemplate, MapType.ToString(), ApplicationId);
            WebRequest request = WebRequest.Create(loginString);
            WebResponse response = request.GetResponse();
            Stream stream = response.GetResponseStream();
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(stream);

            // Only the requested tile directory is created here. The metadata directory was
            // already ensured in Validate.
            if (!Directory.Exists(RequestedTileCacheDirectory) && !String.IsNullOrEmpty(RequestedTileCacheDirectory))
            {
                Directory.CreateDirectory(RequestedTileCacheDirectory);
            }

            // The lock is static, so layers that share one metadata path never write the file at
            // the same time.
            lock (savingXmlLocker)
            {
                xmlDocument.Save(xmlPath);
                return xmlDocument;
            }
        }
        /// <summary>
        /// Gets the temporary folder.
        /// </summary>
        /// <returns></returns>
        private static string GetTemporaryFolder()
        {
            //Get temp folder
            string temporaryFolder = string.Empty;
            //try to get temp folder from environment variable
            if (string.IsNullOrEmpty(temporaryFolder))
            {
                // "Temp" is checked first, then "Tmp".
                temporaryFolder = System.Environment.GetEnvironmentVariable("Temp");
            }
            //try to get temp folder from environment variable
            if (string.IsNullOrEmpty(temporaryFolder))
            {
                temporaryFolder = System.Environment.GetEnvironmentVariable("Tmp");
            }
            //if temp folder is still empty, just use a hardcore temp folder
            if (string.IsNullOrEmpty(temporaryFolder))
            {
                // The fixed fallback does not get the \CalteTo suffix.
                temporaryFolder = @"c:\CalteToTemp";
            }
            else//All of the paths above should all under CalteTo folder
            {
                // Example: a Temp value of C:\Temp becomes C:\Temp\CalteTo.
                temporaryFolder += "\\CalteTo";
            }
            return temporaryFolder;
        }
        /// <summary>
        /// A helper method to convert the scale for the BingMapsLayer 
        /// </summary>
        /// <param name="scale">The given scale.</param>
        /// <returns>The converted resolution the Bing Maps Layer uses.</returns>
        private static double GetResolutionFromScale(double scale)
        {
            return scale / 3779.5296;
        }
        /// <summary>
        /// Determines whether the network connection is alive.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the network connection is alive; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsNetworkAlive()
        {
            // Any connected adapter other than loopback or tunnel counts as online. (WMI's
            // Win32_NetworkAdapter query is not implemented on Mono.)
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }
        #endregion
    }
}
