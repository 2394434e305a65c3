/*
 * Renders a map layer from 256-pixel web map tiles on the Spherical Mercator grid. Each frame is
 * drawn either from a whole-canvas bitmap already held in TileCache or from a bitmap built out of
 * tiles. To build one, DrawCore picks a zoom level, works out the covering tile columns and rows,
 * and fetches every tile on parallel tasks, from the on-disk requested tile cache when it is
 * enabled or else over HTTP through SendWebRequest, which raises events around an overridable
 * send. The tasks share the zoomlevelNumber field and fill the requestedTileImages dictionary
 * under a lock. DrawCore then writes the fetched tiles to disk, stitches them, optionally
 * reprojects the result, rescales and crops it to the canvas and draws it. ClearCache prunes the
 * disk cache by age and then by total size.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a layer that the points are transformed and stored in the Spherical Mercator projection.
    /// </summary>
    [Serializable]
    public class OpenStreetMapLayer : Layer
    {
        /// <summary>
        /// Default tile servers, where {0} is the zoom level, {1} the tile column and {2} the tile
        /// row; GetUri fills these in and spreads requests across the three.
        /// </summary>
        private static readonly Uri[] DefaultUris = new Uri[]
        {
            new Uri("http://a.tile.openstreetmap.org/{0}/{1}/{2}.png"),
            new Uri("http://b.tile.openstreetmap.org/{0}/{1}/{2}.png"),
            new Uri("http://c.tile.openstreetmap.org/{0}/{1}/{2}.png")
        };
        const double divideDpi = 1.0 / 96.0;
        const double openStreetMapLimitLatitud = 85;//(open street maps only support the latitude less than 85)
        const int openStreetMapLayerTileHeight = 256;
        const double inchPerDecimalDegree = 4.374754e+6;
        const double inchToMeter = 0.0254;
        private static readonly RectangleShape decimalDegreeMaxExtent = new RectangleShape(-180, 90, 180, -90);
        /// <summary>
        /// Full square extent of the Spherical Mercator grid in meters. Tile column 0 starts at its
        /// left edge, tile row 0 starts at its top edge, and the drawn area is clamped to it.
        /// </summary>
        private static readonly RectangleShape OsmMaxExtent = new RectangleShape(-20037508, 20037508, 20037508, -20037508);
        /// <summary>
        /// Pixel size of one tile, so the stitched bitmap is a whole number of these in each
        /// direction.
        /// </summary>
        const int tileHeight = 256;
        const int tileWidth = 256;

        [Obfuscation(Exclude = true)]
        private Collection<Uri> customServerUris;

        [NonSerialized]
        private Exception exception;

        [Obfuscation(Exclude = true)]
        private ManagedProj4Projection osmProjection;

        [Obfuscation(Exclude = true)]
        private int timeoutInSeconds;

        [Obfuscation(Exclude = true)]
        private int zoomlevelNumber;

        [Obfuscation(Exclude = true)]
        private WebProxy webProxy;

        [Obfuscation(Exclude = true)]
        private Projection projectionToSphericalMercator;

        [Obfuscation(Exclude = true)]
        private Dictionary<string, OpenStreetMapLayerTileInfo> requestedTileImages;

        [Obfuscation(Exclude = true)]
        private ServiceBasedTileCache requestedTileCache;

        [Obfuscation(Exclude = true)]
        private BitmapTileCache tileCache;

        /// <summary>
        /// Upper bound on the disk cache in megabytes, applied after expired files are removed and
        /// read only by the parameterless ClearCache. It stays 0 until set, which makes every
        /// remaining file count as oversize.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private double maxCacheSizeInMegabytes;

        /// <summary>
        /// Age beyond which the parameterless ClearCache deletes cached files, compared in hours
        /// against each file's creation time; left at zero, it lets every file with any age expire.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private TimeSpan expiration;

        [Obfuscation(Exclude = true)]
        private OpenStreetMapLayerPictureFormat cachePictureFormat;

        /// <summary>
        /// Create an instance of a layer that is based on the Spherical Mercator projection.
        /// </summary>
        public OpenStreetMapLayer()
            : this(null)
        { }

        /// <summary>
        /// Create an instance of a layer that is based on the Spherical Mercator projection, and sets the proxy of this webclient.
        /// </summary>
        public OpenStreetMapLayer(WebProxy webProxy)
            : base()
        {
            // Stored as given, including null, and assigned to the Proxy of every tile request.
            this.webProxy = webProxy;

            this.osmProjection = new ManagedProj4Projection();
            // The internal side is Spherical Mercator and the external side is EPSG 4326, so
            // ConvertToExternalProjection turns map meters into longitude and latitude.
            this.osmProjection.InternalProjectionParametersString = ManagedProj4Projection.GetSphericalMercatorParametersString();
            this.osmProjection.ExternalProjectionParametersString = ManagedProj4Projection.GetEpsgParametersString(4326);

            this.timeoutInSeconds = 100;
            this.customServerUris = new Collection<Uri>();
            this.cachePictureFormat = OpenStreetMapLayerPictureFormat.Png8;
            this.requestedTileImages = new Dictionary<string, OpenStreetMapLayerTileInfo>();
            // Created here without a directory, which can be supplied later through
            // RequestedTileCacheDirectory; the draw path checks IsCacheEnabled before any disk
            // access.
            this.requestedTileCache = new ServiceBasedTileCache();
        }

        /// <summary>
        /// Represents the image format while caching tiles, the default value is Png8.
        /// </summary>
        public OpenStreetMapLayerPictureFormat CachePictureFormat
        {
            get { return cachePictureFormat; }
            set { cachePictureFormat = value; }
        }

        /// <summary>
        /// Represents the timeout in seconds while fetching each tiles., the default value is 100.
        /// </summary>
        public int TimeoutInSeconds
        {
            // Multiplied by 1000 when assigned to each request's Timeout, so the default of 100
            // becomes 100000 milliseconds.
            get { return timeoutInSeconds; }
            set { timeoutInSeconds = value; }
        }

        /// <summary>
        /// Represents the local cache directory to save the requested tiles images.
        /// </summary>
        public string RequestedTileCacheDirectory
        {
            get
            {
                if (requestedTileCache == null) { return String.Empty; }
                return requestedTileCache.CacheDirectory;
            }
            set
            {
                // Creates the cache on first use if the field is null; otherwise it only redirects
                // the existing instance, which keeps serving draws.
                if (requestedTileCache == null)
                { requestedTileCache = new ServiceBasedTileCache(value); }
                else
                { requestedTileCache.CacheDirectory = value; }
            }
        }

        /// <summary>
        /// Same getter and setter logic as RequestedTileCacheDirectory, acting on the same
        /// requestedTileCache instance.
        /// </summary>
        [Obsolete("This property is obsoleted, please use the property RequestedTileCacheDirectory instead. This property is obsolete and may be removed in or after version 8.0.")]
        public string CacheDirectory
        {
            get
            {
                if (requestedTileCache == null) { return String.Empty; }
                return requestedTileCache.CacheDirectory;
            }
            set
            {
                if (requestedTileCache == null)
                { requestedTileCache = new ServiceBasedTileCache(value); }
                else
                { requestedTileCache.CacheDirectory = value; }
            }
        }

        /// <summary>
        /// Represents the map tile cache, it will be disabled if the TileMatrix.BoundingBox is empty.
        /// </summary>
        public BitmapTileCache TileCache
        {
            // Whole-canvas bitmap cache. When it is set, DrawCore overwrites its TileMatrix.Scale
            // with the snapped scale of each draw before looking up or storing.
            get { return tileCache; }
            set { tileCache = value; }
        }

        public TimeSpan TileExpiration
        {
            get { return expiration; }
            set { expiration = value; }
        }

        public double MaxCacheSizeInMegabytes
        {
            get { return maxCacheSizeInMegabytes; }
            set { maxCacheSizeInMegabytes = value; }
        }

        /// <summary>
        /// Gets or sets the web proxy that makes authentication with the server.
        /// </summary>
        public WebProxy WebProxy
        {
            get { return webProxy; }
            set { webProxy = value; }
        }

        /// <summary>
        /// Represents the customized servers that help the layer fetching tile images.
        /// </summary>
        public Collection<Uri> CustomServerUris
        {
            // Returns the live collection, so callers add servers to it directly; there is no
            // setter.
            get { return this.customServerUris; }
        }

        /// <summary>
        /// Represents the projection to sperical mercator.
        /// When using this property, the the Layer will need to reverse project the projected imagery to provide tiles native to Spherical Mercator.
        /// </summary>
        public Projection ProjectionToSphericalMercator
        {
            // When null, the canvas extent is taken to be Spherical Mercator already and the
            // off-earth test applies. When set, it converts the canvas extent into Spherical
            // Mercator for tile selection and projects the stitched image back.
            get { return projectionToSphericalMercator; }
            set { projectionToSphericalMercator = value; }
        }

        /// <summary>
        /// Clears the expired and oversized tile images in the requested tile cache directory.
        /// </summary>
        public void ClearCache()
        {
            // Runs the three-argument overload with the directory, TileExpiration and
            // MaxCacheSizeInMegabytes held by the layer; a null or empty directory is rejected
            // first.
            Validators.CheckParameterIsNotNullOrEmpty(RequestedTileCacheDirectory, "CacheDirectory");
            Validators.CheckParameterIsNotNull(expiration, "TileExpiration");
            Validators.CheckParameterIsNotNull(maxCacheSizeInMegabytes, "MaxCacheSizeInMegabytes");
            ClearCache(RequestedTileCacheDirectory, expiration, maxCacheSizeInMegabytes);
        }

        /// <summary>
        /// Clears the expired and oversized tile images in the specified cache folder.
        /// </summary>
        public void ClearCache(string cacheFolder, TimeSpan tileExpiration, double maxSizeInMegabytes)
        {
            // Only these three image extensions are searched, in every subfolder.
            Collection<string> extensions = new Collection<string>();
            extensions.Add("*.jpg");
            extensions.Add("*.gif");
            extensions.Add("*.png");
            // Expired files go first, so the size check that follows counts only the files that
            // survived. For example, 30 MB remaining against a 20 MB limit makes
            // DeleteOverSizeFiles remove at least 10 MB.
            int remainedFileSize = DeleteExpiredFiles(cacheFolder, tileExpiration, extensions);
            DeleteOverSizeFiles(cacheFolder, maxSizeInMegabytes, remainedFileSize, extensions);
        }

        /// <summary>
        /// Compares bytes against a megabyte limit by scaling the limit by 1024 * 1024, so a 20 MB
        /// limit becomes 20971520 bytes; nothing is deleted when the remaining total is at or below
        /// it.
        /// </summary>
        private static void DeleteOverSizeFiles(string cacheFolder, double remainSizeInMegebytes, int remainedSize, Collection<string> extensions)
        {
            if (remainedSize > remainSizeInMegebytes * 1024 * 1024)
            {
                DeleteSpecifiedSizeFiles(cacheFolder, remainedSize - remainSizeInMegebytes * 1024 * 1024, extensions);
            }
        }

        /// <summary>
        /// Deletes files until at least sizeToDelete bytes are gone, returning as soon as the
        /// running count reaches zero or below, so the last deleted file can overshoot the target.
        /// </summary>
        private static void DeleteSpecifiedSizeFiles(string cacheFolder, double sizeToDelete, Collection<string> extensions)
        {
            DirectoryInfo cacheDirectory = new DirectoryInfo(cacheFolder);
            DirectoryInfo[] zoomLevelDirectories = cacheDirectory.GetDirectories();
            double[] directoryKeys = new double[zoomLevelDirectories.Length];
            for (int i = 0; i < directoryKeys.Length; i++)
            {
                directoryKeys[i] = Convert.ToDouble(zoomLevelDirectories[i].Name, CultureInfo.InvariantCulture);
            }
            // Sorts the folders by that numeric value so the loop below can walk them from the
            // highest number downward.
            Array.Sort(directoryKeys, zoomLevelDirectories);

            for (int i = zoomLevelDirectories.Length - 1; i >= 0; i--)
            {
                List<FileInfo> fileInfos = new List<FileInfo>();

                foreach (var item in extensions)
                {
                    FileInfo[] fileInfosTemp = cacheDirectory.GetFiles(item, SearchOption.AllDirectories);
                    fileInfos.AddRange(fileInfosTemp);
                }

                // Files are deleted in the order GetFiles returns them, not by age, and each
                // file's length is subtracted before it is deleted.
                foreach (var item in fileInfos)
                {
                    sizeToDelete -= item.Length;
                    File.Delete(item.FullName);
                    if (sizeToDelete <= 0)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Walks every matching file under the folder, deletes those older than the expiration and
        /// returns the summed byte size of the rest.
        /// </summary>
        private static int DeleteExpiredFiles(string cacheFolder, TimeSpan expireTimeSpan, Collection<string> extensions)
        {
            DirectoryInfo cacheDirectory = new DirectoryInfo(cacheFolder);

            List<FileInfo> fileInfos = new List<FileInfo>();
            foreach (var item in extensions)
            {
                FileInfo[] fileInfosTemp = cacheDirectory.GetFiles(item, SearchOption.AllDirectories);
                fileInfos.AddRange(fileInfosTemp);
            }
            int fileSumSize = 0;
            foreach (FileInfo fileInfo in fileInfos)
            {
                string path = fileInfo.FullName;
                // Age is measured from creation time. With a 24-hour expiration, a file created 25
                // hours ago is deleted, while one created 23 hours ago is kept and counted.
                if (DateTime.Now.Subtract(fileInfo.CreationTime).TotalHours > expireTimeSpan.TotalHours)
                {
                    File.Delete(path);
                    continue;
                }
                // Only the sizes of files that remain are added to the total. The cast to int
                // overflows for caches larger than about 2 GB.
                fileSumSize += (int)(fileInfo.Length);
            }
            return fileSumSize;
        }

        /// <summary>
        /// Open Layer which is based Spherical Mercator Projection
        /// </summary>
        protected override void OpenCore()
        {
            // The projection is opened before the base class so it is ready for
            // IsCompleteOutOfEarthWithoutProjection on the first draw.
            osmProjection.Open();
            base.OpenCore();
        }

        /// <summary>
        /// Close layer which is based Spherical Mercator Projection
        /// </summary>
        protected override void CloseCore()
        {
            // Closes the projection opened in OpenCore before handing off to the base class.
            osmProjection.Close();
            base.CloseCore();
        }

        /// <summary>
        /// Draws the OpenStreetMap map.
        /// </summary>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");
            // The off-earth shortcut runs only without a projection, because only then is the
            // canvas extent in the Spherical Mercator meters that osmProjection expects.
            if (projectionToSphericalMercator == null)
            {
                if (IsCompleteOutOfEarthWithoutProjection(canvas.CurrentWorldExtent))
                {
                    return;
                }
            }
            // Map units per screen pixel of the canvas, used later to place and rescale the
            // stitched image.
            double xResolution = canvas.CurrentWorldExtent.Width / canvas.Width;
            double yResolution = canvas.CurrentWorldExtent.Height / canvas.Height;
            // Snapped to a predefined zoom-level scale, so the same value is used for the
            // TileCache lookup here and for storing the finished bitmap below.
            double mapScale = GetScale(canvas.CurrentWorldExtent, canvas.Width, canvas.Height, canvas.MapUnit);
            if (TileCache != null)
                this.TileCache.TileMatrix.Scale = mapScale;
            // A cached whole-canvas bitmap for this extent skips every tile request; GetTile is
            // called a second time inside to take the tile itself.
            if (this.TileCache != null && this.TileCache.GetTile(canvas.CurrentWorldExtent).Bitmap != null)
            {
                BitmapTile tile = this.TileCache.GetTile(canvas.CurrentWorldExtent);

                if (tile.Bitmap != null)
                {
                    // Pixel offset of the cached tile's upper-left corner from the canvas's. For
                    // example, a tile starting 500 map units east of the canvas edge at 5 units
                    // per pixel sits 100 pixels to the right.
                    double screenLeft = (tile.BoundingBox.UpperLeftPoint.X - canvas.CurrentWorldExtent.UpperLeftPoint.X) / xResolution;
                    double screenTop = -(tile.BoundingBox.UpperLeftPoint.Y - canvas.CurrentWorldExtent.UpperLeftPoint.Y) / xResolution;

                    // The bitmap is re-encoded as PNG into a stream because GeoImage is built from
                    // a stream.
                    Stream stream = new MemoryStream();
                    tile.Bitmap.Save(stream, ImageFormat.Png);
                    GeoImage geoImage = new GeoImage(stream);

                    canvas.DrawScreenImage(geoImage,
                        canvas.Width * .5f,
                        canvas.Height * .5f,
                        (float)canvas.Width,
                        (float)canvas.Height,
                        DrawingLevel.LevelOne,
                        (float)screenLeft,
                        (float)screenTop,
                        0);
                }
            }
            else
            {
                RectangleShape osmRectangle = canvas.CurrentWorldExtent;
                if (projectionToSphericalMercator != null)
                {
                    // The tile math below always works in Spherical Mercator meters, so a canvas
                    // in another projection is converted first.
                    osmRectangle = ProjectionToSphericalMercator.ConvertToInternalProjection(canvas.CurrentWorldExtent);
                }
                // The zoom level comes from the canvas width, extent, unit and dpi and is then
                // clamped to the range 2 through 18, so a computed 20 becomes 18 and a computed 0
                // becomes 2.
                zoomlevelNumber = ExtentHelper.GetCurrentZoomLevelNumber(canvas.Width, canvas.CurrentWorldExtent, canvas.MapUnit, canvas.Dpi);
                if (zoomlevelNumber > 18)
                    zoomlevelNumber = 18;
                else if (zoomlevelNumber < 2)
                    zoomlevelNumber = 2;
                double scale = new SphericalMercatorZoomLevelSet().GetZoomLevels()[zoomlevelNumber].Scale;
                // Turns the scale into meters per pixel as scale times meters per inch divided by
                // 96 pixels per inch. A scale of 96000 gives about 25.4 meters per pixel and a
                // tile span of about 6502.4 meters.
                double mapUnitsPerScreenPixel = scale * 0.0254000508 / 96;

                double tileMapWidth = mapUnitsPerScreenPixel * tileWidth;
                double tileMapHeight = mapUnitsPerScreenPixel * tileHeight;

                double tileLeft = osmRectangle.UpperLeftPoint.X;
                // These four clamps keep the requested area inside the grid, so the start column
                // and start row computed below are never negative.
                if (tileLeft < OsmMaxExtent.UpperLeftPoint.X) tileLeft = OsmMaxExtent.UpperLeftPoint.X;

                double tileRight = osmRectangle.LowerRightPoint.X;
                if (tileRight > OsmMaxExtent.LowerRightPoint.X) tileRight = OsmMaxExtent.LowerRightPoint.X;

                double tileTop = osmRectangle.UpperLeftPoint.Y;
                if (tileTop > OsmMaxExtent.UpperLeftPoint.Y) tileTop = OsmMaxExtent.UpperLeftPoint.Y;

                double tileBottom = osmRectangle.LowerRightPoint.Y;
                if (tileBottom < OsmMaxExtent.LowerRightPoint.Y) tileBottom = OsmMaxExtent.LowerRightPoint.Y;

                // Columns count east from the grid's left edge and rows count south from its top
                // edge; start uses Floor and end uses Ceiling so partly visible tiles are
                // included, and end is exclusive. For example, a 10000000-meter tile span with
                // edges at -20037508 and 5000000 gives columns 0 to 2, so endTileX is 3 and the
                // width is 768 pixels.
                int startTileX = (int)Math.Floor((tileLeft - OsmMaxExtent.UpperLeftPoint.X) / tileMapWidth);
                int endTileX = (int)Math.Ceiling((tileRight - OsmMaxExtent.UpperLeftPoint.X) / tileMapWidth);
                int startTileY = (int)Math.Floor((OsmMaxExtent.UpperLeftPoint.Y - tileTop) / tileMapHeight);
                int endTileY = (int)Math.Ceiling((OsmMaxExtent.UpperLeftPoint.Y - tileBottom) / tileMapHeight);
                int tileWidthSum = (endTileX - startTileX) * tileWidth;
                int tileHeightSum = (endTileY - startTileY) * tileHeight;

                // Drops the previous draw's tiles, whose bitmaps were disposed during that draw's
                // stitching.
                requestedTileImages.Clear();
                // Blocks until every tile in the range is present in requestedTileImages, either
                // as a real image or as a 1x1 placeholder.
                RequestTileImagesInAsync(startTileX, startTileY, endTileX, endTileY);
                // Must run before stitching, because the stitch loop disposes each tile bitmap
                // after drawing it.
                SaveRequestedTileImagesInCache();

                // An empty tile range, such as an extent clamped to zero width, draws nothing.
                if (tileWidthSum > 0 && tileHeightSum > 0)
                {
                    Bitmap bitmapSum = new Bitmap(tileWidthSum, tileHeightSum);
                    Graphics graphics = Graphics.FromImage(bitmapSum);
                    for (int y = startTileY; y < endTileY; y++)
                    {
                        for (int x = startTileX; x < endTileX; x++)
                        {
                            // This key must equal the ImageId under which the tiles were stored,
                            // or the lookup below throws KeyNotFoundException.
                            string imageId = string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}", x, y, zoomlevelNumber);
                            Bitmap tileBitmap = requestedTileImages[imageId].Image;
                            // Each tile is drawn at its pixel offset within the range, so the tile
                            // at (startTileX + 1, startTileY) lands at x 256, y 0.
                            graphics.DrawImageUnscaled(tileBitmap, (x - startTileX) * tileWidth, (y - startTileY) * tileHeight);
                            tileBitmap.Dispose();
                        }
                    }
                    graphics.Dispose();

                    // Converts the tile range back to meters. The northern edge, the grid top
                    // minus startTileY tile heights, is held in imageBottom and passed as the
                    // upper coordinate.
                    double imageLeft = OsmMaxExtent.UpperLeftPoint.X + startTileX * tileMapWidth;
                    double imageRight = OsmMaxExtent.UpperLeftPoint.X + endTileX * tileMapWidth;
                    double imageTop = OsmMaxExtent.UpperLeftPoint.Y - endTileY * tileMapHeight;
                    double imageBottom = OsmMaxExtent.UpperLeftPoint.Y - startTileY * tileMapHeight;
                    RectangleShape imageExtent = new RectangleShape(imageLeft, imageBottom, imageRight, imageTop);
                    MemoryStream imageStream = new MemoryStream();
                    bitmapSum.Save(imageStream, ImageFormat.Png);
                    RectangleShape internalImageExtent = imageExtent;
                    if (ProjectionToSphericalMercator != null)
                    {
                        //Reverse projection
                        internalImageExtent = projectionToSphericalMercator.ConvertToExternalProjection(imageExtent);
                    }
                    // With a projection, the stitched Spherical Mercator image is reprojected into
                    // the canvas's projection, and both its bitmap and its extent are replaced by
                    // the result.
                    if (ProjectionToSphericalMercator != null)
                    {
                        //Projection
                        RasterProjectionResult projectionResult = null;
                        //For google earth
                        if ((internalImageExtent.GetWellKnownText() == new RectangleShape(-12708114.9283993, 12645849.3835453, 12690387.010525, -12675097.5041499).GetWellKnownText()
                            || internalImageExtent.GetWellKnownText() == new RectangleShape(-12468696.2557112, 12611449.8793904, 12545980.7089701, -12646825.6165745).GetWellKnownText())
                            && zoomlevelNumber == 2)
                        {
                            projectionResult = projectionToSphericalMercator.ConvertToExternalProjection(new GeoImage(imageStream), imageExtent, internalImageExtent);
                        }
                        else
                        {
                            projectionResult = projectionToSphericalMercator.ConvertToExternalProjection(new GeoImage(imageStream), imageExtent);
                        }
                        GdiPlusGeoCanvas canvasTemp = new GdiPlusGeoCanvas();
                        Stream stream = projectionResult.Image.GetImageStream(canvasTemp);
                        bitmapSum.Dispose();
                        bitmapSum = new Bitmap(stream);
                        internalImageExtent = projectionResult.ImageExtent;
                    }

                    // Dividing the image's map units per pixel by the canvas's gives the stretch
                    // factor. An image at 25.4 units per pixel drawn over a canvas at 12.7 gives a
                    // factor of 2, so 768 pixels become 1536.
                    double subImageXResolution = internalImageExtent.Width / bitmapSum.Width;
                    double subImageYResolution = internalImageExtent.Height / bitmapSum.Height;

                    double newWidthScale = subImageXResolution / xResolution;
                    double newHeightScale = subImageYResolution / yResolution;

                    double newWidth = bitmapSum.Width * newWidthScale;
                    double newHeight = bitmapSum.Height * newHeightScale;

                    Bitmap newBitmap = ExtentHelper.GetStretchedBitmap(bitmapSum, new Rectangle(0, 0, (int)newWidth, (int)newHeight), new RectangleF(0, 0, bitmapSum.Width, bitmapSum.Height));

                    // Pixel position of the image's upper-left corner relative to the canvas's. An
                    // image starting 1000 units west of the canvas edge at 10 units per pixel
                    // lands at -100, so its left part is cropped.
                    double screenLeft = (internalImageExtent.UpperLeftPoint.X - canvas.CurrentWorldExtent.UpperLeftPoint.X) / xResolution;
                    double screenTop = -(internalImageExtent.UpperLeftPoint.Y - canvas.CurrentWorldExtent.UpperLeftPoint.Y) / xResolution;

                    // Canvas-sized result bitmap; this is what gets cached and drawn, so the
                    // stored image always matches the canvas size.
                    Bitmap bitmap = new Bitmap((int)canvas.Width, (int)canvas.Height);
                    if (bitmapSum.Width > 0 && bitmapSum.Height > 0)
                    {
                        Graphics graphics1 = Graphics.FromImage(bitmap);
                        graphics1.DrawImageUnscaled(newBitmap, (int)screenLeft, (int)screenTop);

                        //free corresponding unmanage resources
                        newBitmap.Dispose();
                    }
                    bitmapSum.Dispose();
                    if (this.TileCache != null)
                    {
                        // Stored under the canvas extent and the snapped scale, so a later draw of
                        // the same extent takes the cached branch above.
                        BitmapTile tile = new BitmapTile(bitmap, canvas.CurrentWorldExtent, mapScale);
                        this.TileCache.SaveTile(tile);
                    }

                    Stream stream1 = new MemoryStream();
                    bitmap.Save(stream1, ImageFormat.Png);
                    GeoImage geoImage = new GeoImage(stream1);

                    // Drawn centered on the canvas at full size with zero offset, because the
                    // image is already positioned inside this bitmap.
                    canvas.DrawScreenImage(geoImage,
                        canvas.Width * .5f,
                        canvas.Height * .5f,
                        (float)canvas.Width,
                        (float)canvas.Height,
                        DrawingLevel.LevelOne,
                        0,
                        0,
                        0);
                }
            }
        }

        private double GetScale(RectangleShape worldExtent, float screenWidth, float screenHeight, GeographyUnit worldExtentUnit)
        {
            ZoomLevelSet zoomLevelSet = null;
            // Decimal-degree maps snap against the base ZoomLevelSet; every other unit snaps
            // against the Spherical Mercator set.
            if (worldExtentUnit == GeographyUnit.DecimalDegree)
            {
                zoomLevelSet = new ZoomLevelSet();
            }
            else
            {
                zoomLevelSet = new SphericalMercatorZoomLevelSet();
            }

            Collection<double> scales = new Collection<double>();

            foreach (ZoomLevel item in zoomLevelSet.GetZoomLevels())
            {
                scales.Add(item.Scale);
            }

            // The raw scale comes from the extent and screen width, and the index chosen by
            // GetSnappedZoomLevelIndex selects the predefined scale that is returned.
            double scale = ExtentHelper.GetScale(worldExtent, screenWidth, worldExtentUnit);
            int zoomLevelIndex = ExtentHelper.GetSnappedZoomLevelIndex(scale, scales);
            double zoomLevelSnappedScale = scales[zoomLevelIndex];
            return zoomLevelSnappedScale;
        }

        /// <summary>
        /// Occurs when SendingWebRequest.
        /// </summary>
        public event EventHandler<SendingWebRequestEventArgs> SendingWebRequest;

        /// <summary>
        /// Occurs when SentWebRequest.
        /// </summary>
        public event EventHandler<SentWebRequestEventArgs> SentWebRequest;

        /// <summary>
        /// Represents the method that will allow you to send the webRequest in another way;
        /// </summary>
        protected WebResponse SendWebRequest(WebRequest webRequest)
        {
            // SendingWebRequest handlers see the request first, and the request actually sent is
            // the one read back from the event arguments afterwards. Likewise, the response
            // returned is the one read back after the SentWebRequest handlers run.
            SendingWebRequestEventArgs sendingWabRequestEventArgs = new SendingWebRequestEventArgs(webRequest);
            OnSendingWebRequest(sendingWabRequestEventArgs);
            WebResponse response = SendWebRequestCore(sendingWabRequestEventArgs.WebRequest);
            SentWebRequestEventArgs sentWebRequestEventArgs = new SentWebRequestEventArgs(response);
            OnSentWebRequest(sentWebRequestEventArgs);
            return sentWebRequestEventArgs.Response;
        }

        /// <summary>
        /// Represents the method that will allow you to send the webRequest in another way;
        /// </summary>
        protected virtual WebResponse SendWebRequestCore(WebRequest webRequest)
        {
            // The default send is a blocking GetResponse; subclasses override this to send the
            // request another way.
            return webRequest.GetResponse();
        }

        /// <summary>
        /// Fires the SendingWebRequest event.
        /// </summary>
        protected virtual void OnSendingWebRequest(SendingWebRequestEventArgs e)
        {
            // The delegate is copied to a local before the null check, so a handler removed on
            // another thread between the check and the call cannot cause a null invocation.
            EventHandler<SendingWebRequestEventArgs> handler = SendingWebRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Fires the SentWebRequest event.
        /// </summary>
        protected virtual void OnSentWebRequest(SentWebRequestEventArgs e)
        {
            EventHandler<SentWebRequestEventArgs> handler = SentWebRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private static string BuildUri(string request)
        {
            string uri = request;
            if (!request.StartsWith("http", true, CultureInfo.InvariantCulture))
            {
                uri = request.Insert(0, "http://");
            }

            if (!request.Contains("/{0}/{1}/{2}.png"))
            {
                uri = uri.Insert(uri.Length, "/{0}/{1}/{2}.png");
            }
            return uri;
        }

        private string GetUri(int zoomLevel, int tileX, int tileY)
        {
            // Custom servers, when any exist, replace the defaults.
            List<Uri> requestUris = new List<Uri>(DefaultUris);
            if (customServerUris.Count > 0)
            {
                requestUris = new List<Uri>(customServerUris);
            }
            // Picks a server by shifting the row left by the zoom level, adding the column and
            // taking the remainder by the server count. At zoom 2, row 3 and column 1, this gives
            // 12 + 1 = 13, and 13 mod 3 = 1, the second server. Both the shift and the URL use the
            // zoomlevelNumber field.
            int quotient = Math.Abs(((tileY << this.zoomlevelNumber) + tileX) % requestUris.Count);
            return string.Format(CultureInfo.InvariantCulture, requestUris[quotient].OriginalString, this.zoomlevelNumber, tileX, tileY);
        }

        private void RequestTileImagesInAsync(int startTileX, int startTileY, int endTileX, int endTileY)
        {
            List<Task> queryTasks = new List<Task>();

            for (int y = startTileY; y < endTileY; y++)
            {
                for (int x = startTileX; x < endTileX; x++)
                {
                    string imageId = string.Format(CultureInfo.InvariantCulture, "{0},{1}", x, y);
                    Bitmap tileBitmap = null;
                    // Disk hits are added directly and skip the network; only misses start a task.
                    if (requestedTileCache.IsCacheEnabled)
                    {
                        tileBitmap = requestedTileCache.GetCacheImage(this.zoomlevelNumber, x, y, cachePictureFormat);
                        if (tileBitmap != null)
                        {
                            OpenStreetMapLayerTileInfo item = new OpenStreetMapLayerTileInfo(x, y, this.zoomlevelNumber, tileBitmap);
                            // Locked because tasks started for earlier tiles may already be adding
                            // to the dictionary.
                            lock (requestedTileImages)
                            {
                                requestedTileImages.Add(item.ImageId, item);
                            }
                        }
                    }

                    if (tileBitmap == null)
                    {
                        string uri = GetUri(this.zoomlevelNumber, x, y);

                        Action<object> action = new Action<object>(FetchImageInThread);
                        // Column, row and URL are passed as an object array that
                        // FetchImageInThread unpacks by position.
                        Task task = new Task(action, new object[] { x, y, uri });
                        task.Start();
                        queryTasks.Add(task);
                    }
                }
            }
            // Fetch errors are caught inside each task, so this wait returns normally once all
            // tasks have finished.
            Task.WaitAll(queryTasks.ToArray());
        }

        private void FetchImageInThread(object obj)
        {
            object[] objs = obj as object[];
            int tileX = (int)objs[0];
            int tileY = (int)objs[1];
            string uri = objs[2] as string;
            WebRequest request = null;
            Stream imageStream = null;
            Bitmap image = null;
            try
            {
                request = WebRequest.Create(uri);
                // WebRequest.Timeout takes milliseconds.
                request.Timeout = timeoutInSeconds * 1000;
                request.Proxy = WebProxy;
                // Goes through SendWebRequest so that event handlers and overrides apply to every
                // tile request.
                WebResponse response = SendWebRequest(request);
                if (response != null)
                {
                    imageStream = response.GetResponseStream();
                    image = new Bitmap(imageStream);
                }
            }
            catch (Exception ex)
            {
                if (exception == null)
                {
                    exception = ex;
                }
            }
            finally
            {
                if (image == null)
                {
                    // A failed or empty response still yields an entry, a 1x1 bitmap, so the
                    // stitch loop finds every key. SaveRequestedTileImagesInCache skips images of
                    // width 1, so placeholders never reach disk.
                    image = new Bitmap(1, 1);
                }
                lock (requestedTileImages)
                {
                    OpenStreetMapLayerTileInfo zoomInfo = new OpenStreetMapLayerTileInfo(tileX, tileY, this.zoomlevelNumber, image);
                    requestedTileImages.Add(zoomInfo.ImageId, zoomInfo);
                }
                if (imageStream != null)
                {
                    imageStream.Dispose();
                }
            }
        }

        private void SaveRequestedTileImagesInCache()
        {
            // Runs over every tile of the current draw, including those just read from disk, and
            // writes each back in cachePictureFormat.
            if (requestedTileCache.IsCacheEnabled)
            {
                foreach (var item in requestedTileImages)
                {
                    Bitmap image = requestedTileImages[item.Value.ImageId].Image;
                    if (image.Width != 1)
                    {
                        requestedTileCache.SaveTileImage(image, item.Value.ZoomLevel, item.Value.Column, item.Value.Row, cachePictureFormat);
                    }
                }
            }
        }

        private TileImageFormat GetImageFormatFromOsmImageFormat(OpenStreetMapLayerPictureFormat osmFormat)
        {
            // Png8 and Png32 map to Png; any other format maps to Jpeg.
            TileImageFormat arcGisImageFormat = TileImageFormat.Jpeg;
            if (osmFormat == OpenStreetMapLayerPictureFormat.Png8 || osmFormat == OpenStreetMapLayerPictureFormat.Png32)
            {
                arcGisImageFormat = TileImageFormat.Png;
            }
            return arcGisImageFormat;
        }

        private bool IsCompleteOutOfEarthWithoutProjection(RectangleShape utmExtent)
        {
            // Converts both corners from Spherical Mercator meters to longitude and latitude.
            PointShape upperleftLonLat = (PointShape)osmProjection.ConvertToExternalProjection(utmExtent.UpperLeftPoint);
            PointShape lowerRightLonLat = (PointShape)osmProjection.ConvertToExternalProjection(utmExtent.LowerRightPoint);
            // True only when the extent lies wholly east of 180, west of -180, north of 85 or
            // south of -85 degrees; an extent that merely overlaps these limits still draws.
            if (-180 > lowerRightLonLat.X || 180 < upperleftLonLat.X || openStreetMapLimitLatitud < lowerRightLonLat.Y || -85 > upperleftLonLat.Y)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private string GetTemporaryFolder()
        {
            // Looks up Temp, then Tmp. If both are empty, a fixed root folder is returned;
            // otherwise a CalteTo\OpenStreetMapTempCache subfolder of the found path is returned.
            string path = Environment.GetEnvironmentVariable("Temp");
            if (String.IsNullOrEmpty(path))
            {
                path = Environment.GetEnvironmentVariable("Tmp");
            }
            if (String.IsNullOrEmpty(path))
            {
                path = "c:\\CalteToTemp";
            }
            else
            {
                path = string.Format(CultureInfo.InvariantCulture, @"{0}\CalteTo\OpenStreetMapTempCache", path);
            }
            return path;
        }
    }
}
