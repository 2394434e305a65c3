/*
 * Draws Google Static Maps imagery as a map layer, either as one image sized around the view
 * center or as a mosaic of fixed-size tiles fetched in parallel. Each draw picks a zoom level from
 * the canvas, turns spherical mercator positions into latitude/longitude for the request's center
 * parameter, builds and optionally signs the request URL, and fetches through SendWebRequest so
 * the CreatingRequest, SendingWebRequest and SentWebRequest events can inspect the request on its
 * way out. Fetched imagery is reprojected when ProjectionToSphericalMercator is set, stretched to
 * the canvas resolution, offset to the view and drawn. The multi-tile path shares per-draw state
 * (zoom number, resolution, the buffer dictionary and tile list) between the drawing thread and
 * its tile tasks, so those fields are set before any task starts. Composed views can go to a
 * BitmapTileCache and single tiles to a directory cache, which ClearCache trims by age and total
 * size.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a layer that displays raster data of Google Maps.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Layer")]
    public class GoogleMapsLayer : Layer
    {
        /// <summary>
        /// Build a default instance.
        /// </summary>
        public GoogleMapsLayer() : this(null, string.Empty, new WebProxy())
        { }

        /// <summary>
        /// Build a instance with the given cache directory and ApiKey.
        /// </summary>
        /// <param name="cacheDirectory">The directory will cache image of query tiles. If null, the layer doesn't cache query tiles.</param>
        /// <param name="apiKey">The ApiKey of Google API. For more details,see: http://code.google.com/apis/maps/signup.html? </param>
        public GoogleMapsLayer(string cacheDirectory, string apiKey) : this(cacheDirectory, apiKey, new WebProxy())
        { }

        /// <summary>
        /// Build a instance with the given cache directory, clientId and privateKey.
        /// </summary>
        /// <param name="cacheDirectory">The directory will cache image of query tiles. If null, the layer doesn't cache query tiles.</param>
        /// <param name="clientId">The clientId of Google API.</param>
        /// <param name="privateKey">The privateKey of Google API.</param>
        public GoogleMapsLayer(string cacheDirectory, string clientId, string privateKey) : this(cacheDirectory, clientId, privateKey, null)
        { }

        /// <summary>
        /// Build a instance with the given cache directory, ApiKey and web proxy.
        /// </summary>
        /// <param name="cacheDirectory">The directory will cache image of query tiles. If null, the layer doesn't cache query tiles.</param>
        /// <param name="apiKey">The ApiKey of Google API. For more details,see: http://code.google.com/apis/maps/signup.html? </param>
        /// <param name="webProxy">The web proxy when fetching images from Google.</param>
        public GoogleMapsLayer(string cacheDirectory, string apiKey, WebProxy webProxy)
        {
            // A null directory leaves caching of requested tiles off.
            requestedTileCache = new GoogleMapsLayerImageCache();
            // The cache object is created in every constructor, and its directory is what
            // CacheDirectory returns and what the parameterless ClearCache works on.
            requestedTileCache.CacheDirectory = cacheDirectory;
            this.apiKey = apiKey;

            // Converts between Google's spherical mercator metres (internal side) and EPSG:4326
            // longitude/latitude (external side); draws call ConvertToExternalProjection on it to
            // get the center parameter, so OpenCore must have opened it before any draw.
            googleWgs84Projection = new ManagedProj4Projection();
            googleWgs84Projection.InternalProjectionParametersString = ManagedProj4Projection.GetGoogleMapParametersString();
            googleWgs84Projection.ExternalProjectionParametersString = ManagedProj4Projection.GetEpsgParametersString(4326);

            // The proxy is kept only when it has a non-empty address; otherwise the field stays
            // null. The default constructor passes a new WebProxy with no address, so it ends with
            // no proxy stored. The argument itself must be non-null because its Address is read
            // here.
            if ((webProxy.Address != null) && (webProxy.Address.OriginalString.Length > 0))
            {
                this.webProxy = webProxy;
            }

            // Requests multiply this by 1000 for WebRequest.Timeout in milliseconds, so the
            // default of 20 gives 20000 ms.
            timeoutInSeconds = 20;
        }

        /// <summary>
        /// Build a instance with the given cache directory, clientId, privateKey and web proxy.
        /// </summary>
        /// <param name="cacheDirectory">The directory will cache image of query tiles. If null, the layer doesn't cache query tiles.</param>
        /// <param name="clientId">The clientId of Google API.</param>
        /// <param name="privateKey">The privateKey of Google API.</param>
        /// <param name="webProxy">The web proxy when fetching images from Google.</param>
        public GoogleMapsLayer(string cacheDirectory, string clientId, string privateKey, WebProxy webProxy)
        {
            // A null directory leaves caching of requested tiles off.
            requestedTileCache = new GoogleMapsLayerImageCache();
            requestedTileCache.CacheDirectory = cacheDirectory;
            // With no API key, request URLs carry a client parameter and a signature when both of
            // these are non-empty; GetSignature decodes privateKey as URL-safe base64.
            this.clientId = clientId;
            this.privateKey = privateKey;

            googleWgs84Projection = new ManagedProj4Projection();
            googleWgs84Projection.InternalProjectionParametersString = ManagedProj4Projection.GetGoogleMapParametersString();
            googleWgs84Projection.ExternalProjectionParametersString = ManagedProj4Projection.GetEpsgParametersString(4326);

            // Stored without any address check, so the null passed by the three-argument
            // constructor is kept; ProcessSingleTileMode and DrawTile then skip the proxy
            // assignment and leave each request with its default proxy.
            this.webProxy = webProxy;
            timeoutInSeconds = 20;
        }

        /// <summary>
        /// Gets and sets the tile mode this layer uses to display.
        /// </summary>
        public GoogleMapsTileMode TileMode
        {
            // Read by DrawCore on every draw: MultiTile and SingleTile choose the path, and any
            // other value draws nothing.
            get { return tileMode; }
            set { tileMode = value; }
        }

        /// <summary>
        /// Gets and sets the width of the tile this layer uses to display.
        /// </summary>
        public int TileWidth
        {
            // Pixel width of each requested tile and of each grid cell in
            // GetRequestedImageForDrawing; a new value applies from the next draw, but a no-data
            // image that has already been built keeps its old size.
            get { return tileWidth; }
            set { tileWidth = value; }
        }

        /// <summary>
        /// Gets and sets the height of the tile this layer uses to display.
        /// </summary>
        public int TileHeight
        {
            // Pixel height counterpart of TileWidth, used the same way for rows of the tile grid
            // and the mosaic height.
            get { return tileHeight; }
            set { tileHeight = value; }
        }

        /// <summary>
        /// Gets and sets the format of the tile this layer uses to display.
        /// </summary>
        public GoogleMapsPictureFormat PictureFormat
        {
            // Sent as the format parameter through GetPictureFormat, chooses the encoding when the
            // multi-tile mosaic is saved for reprojection, and is passed along when tiles are
            // saved to the directory cache.
            get { return pictureFormat; }
            set { pictureFormat = value; }
        }

        /// <summary>
        /// Gets and sets the map type of the tile this layer uses to display.
        /// </summary>
        public GoogleMapsMapType MapType
        {
            // Turned into the maptype parameter by GetMapType and passed along when tiles are
            // saved to the directory cache.
            get { return mapType; }
            set { mapType = value; }
        }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        public int TimeoutInSeconds
        {
            // Whole seconds; each request gets this value times 1000 as its Timeout.
            get { return timeoutInSeconds; }
            set { timeoutInSeconds = value; }
        }

        /// <summary>
        /// Gets or sets the Google Maps API key.
        /// </summary>
        public string ApiKey
        {
            // When non-empty this takes precedence over ClientId and PrivateKey: URLs get a key
            // parameter and no signature.
            get { return apiKey; }
            set { apiKey = value; }
        }

        /// <summary>
        /// Gets or sets the Google Maps Client ID.
        /// </summary>
        public string ClientId
        {
            // Used only when ApiKey is empty and PrivateKey is non-empty; it is appended as the
            // client parameter before the signature is computed.
            get { return clientId; }
            set { clientId = value; }
        }

        /// <summary>
        /// Gets or sets the Google Maps Private Key.
        /// </summary>
        public string PrivateKey
        {
            // Must be URL-safe base64 using '-' and '_', since GetSignature swaps these for '+'
            // and '/' before decoding; a string that is still not valid base64 makes
            // Convert.FromBase64String throw FormatException while the URL is built.
            get { return privateKey; }
            set { privateKey = value; }
        }

        /// <summary>
        /// Gets and sets the cache directory of the requested image.
        /// </summary>
        /// <value>The cache directory of the requested image.</value>
        public string CacheDirectory
        {
            get
            {
                // Unlike RequestedTileCacheDirectory this does not check for a null cache object;
                // the constructors always create one.
                return requestedTileCache.CacheDirectory;
            }
            set
            {
                requestedTileCache.CacheDirectory = value;
            }
        }

        /// <summary>
        /// Gets and sets the cache directory of the requested image.
        /// </summary>
        /// <value>The cache directory of the requested image.</value>
        public string RequestedTileCacheDirectory
        {
            get
            {
                // Reports an empty string rather than null when no cache object exists.
                if (requestedTileCache == null)
                {
                    return string.Empty;
                }
                else
                {
                    return requestedTileCache.CacheDirectory;
                }
            }
            set
            {
                if (requestedTileCache == null)
                {
                    // Creates the cache object on demand, so after any set a cache object is in
                    // place holding the given directory.
                    requestedTileCache = new GoogleMapsLayerImageCache();
                    requestedTileCache.CacheDirectory = value;
                }
                else
                {
                    requestedTileCache.CacheDirectory = value;
                }
            }
        }

        /// <summary>
        /// Gets and sets the projection of the super map data.
        /// </summary>
        public Projection ProjectionToSphericalMercator
        {
            get { return projectionToSphericalMercator; }
            set
            {
                // Setting this also prepares displayWgs84Projection, which maps from the same
                // internal projection to WGS84 longitude/latitude.
                projectionToSphericalMercator = value;

                // The display projection is created once with WGS84 as its external side; later
                // sets only replace its internal side.
                if (displayWgs84Projection == null)
                {
                    displayWgs84Projection = new ManagedProj4Projection();
                    displayWgs84Projection.ExternalProjectionParametersString = ManagedProj4Projection.GetWgs84ParametersString();
                }

                // Only Proj4Projection and ManagedProj4Projection expose the parameter string
                // copied here; a value of another type, or null, leaves the previous internal
                // string in place, and the check below requires that string to be set.
                if (projectionToSphericalMercator is Proj4Projection)
                {
                    displayWgs84Projection.InternalProjectionParametersString = ((Proj4Projection)projectionToSphericalMercator).InternalProjectionParametersString;
                }
                else if (projectionToSphericalMercator is ManagedProj4Projection)
                {
                    displayWgs84Projection.InternalProjectionParametersString = ((ManagedProj4Projection)projectionToSphericalMercator).InternalProjectionParametersString;
                }

                Validator.CheckParameterIsNotNull(displayWgs84Projection.ExternalProjectionParametersString, "ProjectionToSphericalMercator.ExternalProjectionParametersString");
                Validator.CheckParameterIsNotNull(displayWgs84Projection.InternalProjectionParametersString, "ProjectionToSphericalMercator.InternalProjectionParametersString");

                // Opened here, so IsCompleteOutOfEarthWithoutProjection can convert through it
                // without a separate open step.
                displayWgs84Projection.Open();
            }
        }

        /// <summary>
        /// Gets or sets the BitmapTileCache.
        /// </summary>
        public BitmapTileCache TileCache
        {
            // When set, each freshly composed view is saved here, and the multi-tile path draws
            // straight from it when a tile for the current extent and snapped scale is found.
            get { return tileCache; }
            set { tileCache = value; }
        }

        /// <summary>
        /// Gets or sets the tile expiration in a time span.
        /// </summary>
        public TimeSpan TileExpiration
        {
            // ClearCache deletes cached files whose age since creation, compared in hours, exceeds
            // this span.
            get { return expiration; }
            set { expiration = value; }
        }

        /// <summary>
        /// Gets or sets the max total size(in MB) of existing cache.
        /// </summary>
        public double MaxCacheSizeInMegabytes
        {
            // Megabytes; DeleteOverSizeFiles converts it to bytes as value × 1024 × 1024.
            get { return maxCacheSizeInMegabytes; }
            set { maxCacheSizeInMegabytes = value; }
        }

        /// <summary>
        /// Gets or sets the default tile image when this layer do not get tile.
        /// </summary>
        public Bitmap NoDataTileImage
        {
            get
            {
                // Built on first read at the tile size current at that moment; changing TileWidth
                // or TileHeight afterward does not rebuild it.
                if (noDataTileImage == null)
                {
                    noDataTileImage = GetCompressedOrStretchedImage(Resources.NoImageTile, tileWidth, tileHeight);
                }

                // Returns a clone so a caller may dispose the returned bitmap while the stored one
                // stays usable.
                return (Bitmap)noDataTileImage.Clone();
            }
            // GetCompressedOrStretchedImage disposes the image it is given, so a bitmap passed in
            // here cannot be used afterward; a null value stores null, and the next read rebuilds
            // the default image.
            set { noDataTileImage = GetCompressedOrStretchedImage(value, tileWidth, tileHeight); }
        }

        /// <summary>
        /// Gets or sets the web proxy which is used when fetching the Google map images
        /// </summary>
        public WebProxy WebProxy
        {
            // ProcessSingleTileMode and DrawTile skip the assignment when this is null;
            // GetGoogleMapsImageCore assigns it as it stands.
            get { return webProxy; }
            set { webProxy = value; }
        }

        /// <summary>
        /// Gets the buffer images that cache tile images.
        /// </summary>
        /// <value>The buffer images.</value>
        protected virtual Dictionary<int, Bitmap> BufferImages { get { return bufferImages; } }

        /// <summary>
        /// Gets and sets the EventHandler which will be executed before a new WebRequest is created.
        /// </summary>
        public event EventHandler<CreatingRequestGoogleMapsLayerEventArgs> CreatingRequest;

        /// <summary>
        /// Gets and sets the EventHandler which will be executed before a new WebRequest is sent.
        /// </summary>
        public event EventHandler<SendingWebRequestEventArgs> SendingWebRequest;

        /// <summary>
        /// Gets and sets the EventHandler which will be executed after a new WebRequest is sent.
        /// </summary>
        public event EventHandler<SentWebRequestEventArgs> SentWebRequest;

        /// <summary>
        /// Sends a web request and raises the related events.
        /// </summary>
        /// <param name="webRequest">The web request which will be sent.</param>
        /// <returns>The response sent by the server.</returns>
        protected WebResponse SendWebRequest(WebRequest webRequest)
        {
            // Sending handlers run first, and the request actually sent is e.WebRequest as it
            // stands after those handlers return.
            SendingWebRequestEventArgs e = new SendingWebRequestEventArgs(webRequest);
            OnSendingWebRequest(e);
            WebResponse response = SendWebRequestCore(e.WebRequest);
            SentWebRequestEventArgs sentWebRequestEventArgs = new SentWebRequestEventArgs(response);
            OnSentWebRequest(sentWebRequestEventArgs);
            // Returns the Response read from the sent-event args after its handlers have run.
            return sentWebRequestEventArgs.Response;
        }

        /// <summary>
        /// Implements the logic when sends a web request.
        /// </summary>
        /// <param name="webRequest">The web request which will be sent.</param>
        /// <returns>The response sent by the server.</returns>
        protected virtual WebResponse SendWebRequestCore(WebRequest webRequest)
        {
            // Override point for how the request is sent; the default blocks on GetResponse, which
            // throws WebException for transport errors and error status codes.
            return webRequest.GetResponse();
        }

        /// <summary>
        /// Clears the cache of this layer.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "by design"), SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public void ClearCache()
        {
            // The parameterless form uses the layer's own directory, expiration and size limit,
            // and refuses a null or empty directory before touching the file system.
            Validators.CheckParameterIsNotNullOrEmpty(CacheDirectory, "CacheDirectory");
            Validators.CheckParameterIsNotNull(expiration, "TileExpiration");
            Validators.CheckParameterIsNotNull(maxCacheSizeInMegabytes, "MaxCacheSizeInMegabytes");

            ClearCache(CacheDirectory, expiration, maxCacheSizeInMegabytes);
        }

        /// <summary>
        /// Clears the cache of this layer.
        /// </summary>
        /// <param name="cacheFolder">The cache folder.</param>
        /// <param name="tileExpiration">The tile expiration.</param>
        /// <param name="maxSizeInMegabytes">The max size(in Megabytes) of the cache.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "by design"), SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public void ClearCache(string cacheFolder, TimeSpan tileExpiration, double maxSizeInMegabytes)
        {
            // Only files matching these four patterns are considered; anything else in the cache
            // tree is neither deleted nor counted toward the size.
            Collection<string> extensions = new Collection<string>();
            extensions.Add("*.jpg");
            extensions.Add("*.gif");
            extensions.Add("*.png");
            extensions.Add("*.tile");

            // Expired files are removed first; the byte total returned then decides whether
            // DeleteOverSizeFiles must remove more, and how much.
            int usedSize = DeleteExpiredFiles(cacheFolder, tileExpiration, extensions);
            DeleteOverSizeFiles(cacheFolder, maxSizeInMegabytes, usedSize, extensions);
        }

        /// <summary>
        /// Queries the layer for the specified point location, scale, tile width, and tile height and synchronously returns the bitmap requested.
        /// </summary>
        /// <param name="longitude">The longitude of the tile requested.</param>
        /// <param name="latitude">The latitude of the tile requested.</param>
        /// <param name="zoomLevelNumber">The zoom level of the tile requested.</param>
        /// <param name="tileWidth">The width of the tile requested.</param>
        /// <param name="tileHeight">The height of the tile requested.</param>
        /// <returns>The requested bitmap.</returns>
        public Bitmap GetGoogleMapsImage(double longitude, double latitude, int zoomLevelNumber, double tileWidth, double tileHeight)
        {
            // Delegates to the overridable core, so a subclass can supply imagery another way
            // while callers keep this entry point.
            return GetGoogleMapsImageCore(longitude, latitude, zoomLevelNumber, tileWidth, tileHeight);
        }

        /// <summary>
        /// Implements the logic to query the bitmap of the given extent.
        /// </summary>
        /// <param name="longitude">The longitude of the tile requested.</param>
        /// <param name="latitude">The latitude of the tile requested.</param>
        /// <param name="zoomLevelNumber">The zoom level of the extent requested.</param>
        /// <param name="tileWidth">The width of the tile requested.</param>
        /// <param name="tileHeight">The height of the tile requested.</param>
        /// <returns>The requested bitmap.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "By Design"), SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        protected virtual Bitmap GetGoogleMapsImageCore(double longitude, double latitude, int zoomLevelNumber, double tileWidth, double tileHeight)
        {
            // The URL is built from the center, zoom and size given here, plus the layer's map
            // type, picture format and credentials.
            string requestImageUrl = GetRequestImageUrl(longitude, latitude, zoomLevelNumber, tileWidth, tileHeight);
            WebRequest request = null;
            Stream stream = null;
            Bitmap bitmap = null;

            try
            {
                // CreatingRequest handlers receive the URI before any WebRequest exists, and the
                // request is created from e.RequestUri afterward, so what a handler leaves there
                // is what gets requested.
                CreatingRequestGoogleMapsLayerEventArgs e = new CreatingRequestGoogleMapsLayerEventArgs(new Uri(requestImageUrl));
                OnCreatingRequest(e);
                request = WebRequest.Create(e.RequestUri);
                request.Timeout = timeoutInSeconds * 1000;
                request.Proxy = webProxy;
                WebResponse response = SendWebRequest(request);
                stream = response.GetResponseStream();
                bitmap = new Bitmap(stream);
            }
            catch (Exception ex)
            {
                // Only the first failure is kept in the field; later failures are dropped and
                // nothing is rethrown to the caller.
                if (exception == null)
                {
                    exception = ex;
                }
            }
            finally
            {
                if (bitmap == null)
                {
                    // On any failure the caller still receives a bitmap, a 1×1 placeholder; a
                    // width of 1 is exactly what SaveRequestedTileImagesInCache skips.
                    bitmap = new Bitmap(1, 1);
                }

                if (stream != null)
                {
                    stream.Dispose();
                }
            }

            return bitmap;
        }

        private string GetRequestImageUrl(double lon, double lat)
        {
            // Takes the zoom chosen by the latest draw and the layer's tile size, so the result
            // depends on a draw having set zoomLevelsNumber first.
            return GetRequestImageUrl(lon, lat, zoomLevelsNumber, tileWidth, tileHeight);
        }

        private string GetRequestImageUrl(double lon, double lat, int zoomLevelNumber, double tileWidth, double tileHeight)
        {
            // Longitude and latitude arrive in that order here, but GetRegionInfoParameters writes
            // them into the center parameter as latitude,longitude.
            string regionInfoParameters = GetRegionInfoParameters(tileWidth, tileHeight, zoomLevelNumber, lon, lat);

            string requestUrlFormat = "http://maps.googleapis.com/maps/api/staticmap?";
            requestUrlFormat += regionInfoParameters + "&";
            requestUrlFormat += "maptype=" + GetMapType() + "&";
            requestUrlFormat += "format=" + GetPictureFormat() + "&";
            requestUrlFormat += "sensor=false";

            // Credential precedence: a non-empty API key wins; otherwise a client ID with a
            // private key appends client and then a signature computed over everything before it,
            // so the signature has to stay the last parameter; with neither, an empty key
            // parameter is sent.
            if (!string.IsNullOrEmpty(apiKey))
            {
                requestUrlFormat += "&key=" + apiKey;
            }
            else if (!string.IsNullOrEmpty(clientId) && !string.IsNullOrEmpty(privateKey))
            {
                requestUrlFormat += "&client=" + clientId;
                requestUrlFormat += "&signature=" + GetSignature(requestUrlFormat);
            }
            else
            {
                requestUrlFormat += "&key=";
            }

            return requestUrlFormat;
        }

        private string GetSignature(string url)
        {
            // The private key is required here even though the caller has already checked it is
            // non-empty.
            Validators.CheckParameterIsNotNull(PrivateKey, "PrivateKey");

            // Convert the encoded private key to a valid base64 encoded string
            string s = PrivateKey.Replace("-", "+").Replace("_", "/");
            // Decoding throws FormatException when the key is not valid base64 after the character
            // swap.
            byte[] key = Convert.FromBase64String(s);

            Uri uri = new Uri(url);
            // Only the path and query are signed; the scheme and host are left out of the signed
            // bytes, which GetAsciiBytes turns into one byte per character.
            byte[] path = GetAsciiBytes(uri.LocalPath + uri.Query);

            HMACSHA1 sha1 = new HMACSHA1(key);
            byte[] pathHash = sha1.ComputeHash(path);
            // The HMAC-SHA1 digest is re-encoded as URL-safe base64 ('+' to '-', '/' to '_') so it
            // can sit in the query string; any '=' padding is kept.
            string signature = Convert.ToBase64String(pathHash).Replace("+", "-").Replace("/", "_");

            return signature;
        }

        /// <summary>
        /// Initialize tile image.
        /// </summary>
        /// <param name="obj">The input data for thread. Dataset is: Images Id, its center longitude and latitude.</param>
        private void FetchImageInThread(object obj)
        {
            // Expects an object[] of {int image id, double longitude, double latitude}; any other
            // shape fails on the casts.
            object[] inputs = obj as object[];
            int imageId = (int)inputs[0];
            double longitude = (double)inputs[1];
            double latitude = (double)inputs[2];

            // Fetches with the zoom and tile size of the current draw; a failed fetch yields the
            // 1×1 placeholder instead of an exception.
            Bitmap bitmap = GetGoogleMapsImage(longitude, latitude, zoomLevelsNumber, tileWidth, tileHeight);
            // Dictionary.Add throws ArgumentException when the id is already present, so each
            // image id may be used only once per draw.
            bufferImages.Add(imageId, bitmap);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope"), SuppressMessage("Microsoft.Usage", "CA1808:AvoidCallsThatBoxValueTypes")]
        private static void DeleteOverSizeFiles(string cacheFolder, double remainSizeInMegebytes, int remainedSize, Collection<string> extensions)
        {
            // Compares bytes against the megabyte limit converted to bytes: with a 10 MB limit
            // (10485760 bytes) and 12000000 bytes in use, 1514240 bytes are passed on for
            // deletion; at or under the limit nothing happens.
            if (remainedSize > remainSizeInMegebytes * 1024 * 1024)
            {
                DeleteSpecifiedSizeFiles(cacheFolder, remainedSize - remainSizeInMegebytes * 1024 * 1024, extensions);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope"), SuppressMessage("Microsoft.Usage", "CA1806")]
        private static void DeleteSpecifiedSizeFiles(string cacheFolder, double sizeToDelete, Collection<string> extensions)
        {
            DirectoryInfo tileDirectory = new DirectoryInfo(cacheFolder);
            DirectoryInfo[] scaleDirs = tileDirectory.GetDirectories();

            double[] scales = new double[scaleDirs.Length];
            for (int i = 0; i < scales.Length; i++)
            {
                scales[i] = Convert.ToDouble(scaleDirs[i].Name, CultureInfo.InvariantCulture);
            }
            Array.Sort(scales, scaleDirs);

            // Walks from the largest parsed value down to the smallest.
            for (int j = scaleDirs.Length - 1; j >= 0; j--)
            {
                List<FileInfo> fileInfos = new List<FileInfo>();

                foreach (string extension in extensions)
                {
                    FileInfo[] tempFileInfos = tileDirectory.GetFiles(extension, SearchOption.AllDirectories);
                    fileInfos.AddRange(tempFileInfos);
                }

                foreach (FileInfo fileInfo in fileInfos)
                {
                    // Each deleted file's length is subtracted from the remaining amount: needing
                    // 1514240 bytes with files of 600000, 600000 and 400000 bytes, the third
                    // deletion leaves −85760 and the method returns.
                    sizeToDelete -= fileInfo.Length;
                    File.Delete(fileInfo.FullName);
                    if (sizeToDelete <= 0)
                    {
                        // Returning as soon as the target is met keeps the remaining files in
                        // place.
                        return;
                    }
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope"), SuppressMessage("Microsoft.Usage", "CA1806")]
        private static int DeleteExpiredFiles(string cacheFolder, TimeSpan expireTimeSpan, Collection<string> extensions)
        {
            // Each pattern is searched recursively under the cache folder, so files in scale
            // subdirectories are found too.
            DirectoryInfo tileDirectory = new DirectoryInfo(cacheFolder);
            List<FileInfo> fileInfos = new List<FileInfo>();

            foreach (string extension in extensions)
            {
                FileInfo[] tempFileInfos = tileDirectory.GetFiles(extension, SearchOption.AllDirectories);
                fileInfos.AddRange(tempFileInfos);
            }

            int usedSize = 0;
            foreach (FileInfo fileInfo in fileInfos)
            {
                string fileFullName = fileInfo.FullName;
                // Age is measured from CreationTime in local time and compared in hours: with a
                // 48-hour expiration, a file created 49 hours ago is deleted and one created 47
                // hours ago stays.
                if (DateTime.Now.Subtract(fileInfo.CreationTime).TotalHours > expireTimeSpan.TotalHours)
                {
                    File.Delete(fileFullName);
                }

                usedSize += (int)fileInfo.Length;
            }

            return usedSize;
        }

        /// <summary>
        /// Raises the <see cref="E:CreatingRequest"/> event.
        /// </summary>
        /// <param name="e">The e.</param>
        protected virtual void OnCreatingRequest(CreatingRequestGoogleMapsLayerEventArgs e)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            EventHandler<CreatingRequestGoogleMapsLayerEventArgs> handler = CreatingRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:SendingWebRequest" /> event.
        /// </summary>
        /// <param name="e">The <see cref="SendingWebRequestEventArgs" /> instance containing the event data.</param>
        protected virtual void OnSendingWebRequest(SendingWebRequestEventArgs e)
        {
            // Same local-copy pattern as OnCreatingRequest, for handlers that see the request just
            // before it is sent.
            EventHandler<SendingWebRequestEventArgs> handler = SendingWebRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:SentWebRequest" /> event.
        /// </summary>
        /// <param name="e">The <see cref="SentWebRequestEventArgs" /> instance containing the event data.</param>
        protected virtual void OnSentWebRequest(SentWebRequestEventArgs e)
        {
            // Same local-copy pattern, for handlers that see the response right after it arrives.
            EventHandler<SentWebRequestEventArgs> handler = SentWebRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Open the layer.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "By Design"), SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        protected override void OpenCore()
        {
            // The Google-to-WGS84 projection must be open before any draw converts a center point,
            // so it is opened ahead of the base open logic.
            googleWgs84Projection.Open();
            base.OpenCore();
        }

        /// <summary>
        /// Close the layer.
        /// </summary>
        protected override void CloseCore()
        {
            // Closes the projection opened in OpenCore before the base close logic runs.
            googleWgs84Projection.Close();
            base.CloseCore();
        }

        /// <summary>
        /// Draw the map.
        /// </summary>
        /// <param name="canvas">The GeoCanvas of this render engine.</param>
        /// <param name="labelsInAllLayers">The label in all layers.</param>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            // One whole draw per call; both paths end by drawing a canvas-sized image, and neither
            // catches request failures from their own fetching.
            switch (tileMode)
            {
                case GoogleMapsTileMode.MultiTile:
                    ProcessMultiTileMode(canvas);
                    break;
                case GoogleMapsTileMode.SingleTile:
                    ProcessSingleTileMode(canvas);
                    break;
                default:
                    break;
            }
        }

        private double GetScale(RectangleShape worldExtent, float screenWidth, float screenHeight, GeographyUnit worldExtentUnit)
        {
            ZoomLevelSet zoomlevelSet = null;
            // Metre maps snap to the spherical mercator zoom scales; every other unit uses the
            // default ZoomLevelSet.
            if (worldExtentUnit == GeographyUnit.Meter)
            {
                zoomlevelSet = new SphericalMercatorZoomLevelSet();
            }
            else
            {
                zoomlevelSet = new ZoomLevelSet();
            }

            Collection<double> scales = new Collection<double>();

#pragma warning disable 612, 618
            foreach (var zoomLevel in zoomlevelSet.GetZoomLevels())
            {
                scales.Add(zoomLevel.Scale);
            }
#pragma warning restore 612, 618

            // The raw scale comes from the extent and screen width only; snapping it to the chosen
            // set's levels gives the scale that composed views are cached and looked up under.
            double nonSnappedScale = ExtentHelper.GetScale(worldExtent, screenWidth, worldExtentUnit);

            int snappedZoomLevelIndex = ExtentHelper.GetSnappedZoomLevelIndex(nonSnappedScale, scales);

            double finalScalerRatio = scales[snappedZoomLevelIndex];
            return finalScalerRatio;
        }

        private int GetZoomLevelNumber(GeoCanvas canvas)
        {
            int zoomLevelNumber = 0;

            // Clamped to the range 1–19: a computed 22 becomes 19, 0 becomes 1, and values from 1
            // to 19 pass through unchanged.
            zoomLevelNumber = ExtentHelper.GetCurrentZoomLevelNumber(canvas.Width, canvas.CurrentWorldExtent, canvas.MapUnit, canvas.Dpi);
            if (zoomLevelNumber >= 20)
            {
                zoomLevelNumber = 19;
            }

            if (zoomLevelNumber == 0)
            {
                zoomLevelNumber = 1;
            }

            return zoomLevelNumber;
        }

        private double GetSphereResolution(int zoomLevelNumber, GeoCanvas canvas)
        {
            double sphereResolution = 0;
#pragma warning disable 612, 618
            var sphericalMercatorZoomLevelSet = new SphericalMercatorZoomLevelSet();
            // The zoom level list is indexed directly by zoom number, so number n reads the n-th
            // entry of the spherical mercator list.
            double mapScale = sphericalMercatorZoomLevelSet.GetZoomLevels()[zoomLevelNumber].Scale;
#pragma warning restore 612, 618
            // Scale times metres per inch divided by dots per inch gives metres per pixel: a scale
            // of 1000000 at 96 dpi gives 1000000 × 0.0254000508 / 96 ≈ 264.58 m per pixel.
            sphereResolution = mapScale * 0.0254000508 / canvas.Dpi;
            return sphereResolution;
        }

        private RectangleShape GetDrawingExtentForGoogle(GeoCanvas canvas, double currentSphereResolution)
        {
            RectangleShape drawingExtentForGoogle = null;
            // With a projection, the canvas extent is converted into spherical mercator; without
            // one, the canvas must already be in a unit accepted by CheckGoogleMapUnit, and the
            // extent is clipped to the mercator world bounds.
            if (projectionToSphericalMercator != null)
            {
                drawingExtentForGoogle = projectionToSphericalMercator.ConvertToInternalProjection(canvas.CurrentWorldExtent);
            }
            else
            {
                Validators.CheckGoogleMapUnit(canvas.MapUnit, "canvas.MapUnit");
                drawingExtentForGoogle = canvas.CurrentWorldExtent.GetIntersection(maxExtentInMeter);
            }
            return drawingExtentForGoogle;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "By Design"), SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Drawing.Bitmap.#ctor(System.Int32,System.Int32)"), SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Drawing.Bitmap.#ctor(System.Int32,System.Int32)")]
        private void ProcessSingleTileMode(GeoCanvas canvas)
        {
            // Requests one image centered on the view, sized so it reaches the edges of the
            // tile-aligned extent, then fits it onto the canvas.
            Validators.CheckParameterIsNotNull(canvas, "canvas");

            // Calculate the ZoomLevel
            zoomLevelsNumber = GetZoomLevelNumber(canvas);
            // The snapped zoom level's scale, used below to compare against the canvas's actual
            // scale.
            double mapScale = new SphericalMercatorZoomLevelSet().GetZoomLevels()[zoomLevelsNumber].Scale;
            currentSphereResolution = GetSphereResolution(zoomLevelsNumber, canvas);

            // Get the center of the mapwindow in web mercator
            PointShape curCenterPointInLatLong = canvas.CurrentWorldExtent.GetCenterPoint();
            // Without a projection the map is already in spherical mercator metres.
            PointShape curCenterPoint = projectionToSphericalMercator != null ? projectionToSphericalMercator.ConvertToInternalProjection(curCenterPointInLatLong) as PointShape : curCenterPointInLatLong;
            // The center parameter needs latitude/longitude, so the mercator center is converted
            // through the Google-to-WGS84 projection.
            PointShape googleWgs84CenterPoint = googleWgs84Projection.ConvertToExternalProjection(curCenterPoint) as PointShape;

            RectangleShape drawingExtentForGoogle = GetDrawingExtentForGoogle(canvas, currentSphereResolution);

            int requestedLongitudeStart = 0;
            int requestedLatitudeStart = 0;

            // Ratio of the snapped zoom scale to the canvas's actual scale; it is 1 when the view
            // sits exactly on a zoom level and is used below to shrink or grow the requested pixel
            // size.
            float dpiScale = (float)(mapScale / canvas.CurrentScale);

            // Determine the drawing extent for google by screen width and requested width.
            double requestedTileWidthInMap = tileWidth * currentSphereResolution;
            double requestedTileHeightInMap = tileHeight * currentSphereResolution;
            // Tile columns count from the world's left edge and rows from its top: at 1000 m/px
            // with 512 px tiles (512000 m), a left edge at X = 0 gives floor(20037508.352 /
            // 512000) = 39, and a right edge at X = 1000000 gives ceil(21037508.352 / 512000) =
            // 42.
            int xTileNumberStart = (int)Math.Floor((drawingExtentForGoogle.UpperLeftPoint.X - maxExtentInMeter.UpperLeftPoint.X) / requestedTileWidthInMap);
            int xTileNumberEnd = (int)Math.Ceiling((drawingExtentForGoogle.LowerRightPoint.X - maxExtentInMeter.UpperLeftPoint.X) / requestedTileWidthInMap);
            int yTileNumberStart = (int)Math.Floor((maxExtentInMeter.UpperLeftPoint.Y - drawingExtentForGoogle.UpperLeftPoint.Y) / requestedTileHeightInMap);
            int yTileNumberEnd = (int)Math.Ceiling((maxExtentInMeter.UpperLeftPoint.Y - drawingExtentForGoogle.LowerRightPoint.Y) / requestedTileHeightInMap);

            drawingExtentForGoogle = new RectangleShape(
                maxExtentInMeter.UpperLeftPoint.X + xTileNumberStart * requestedTileWidthInMap,
                maxExtentInMeter.UpperLeftPoint.Y - yTileNumberStart * requestedTileHeightInMap,
                maxExtentInMeter.UpperLeftPoint.X + xTileNumberEnd * requestedTileWidthInMap,
                maxExtentInMeter.UpperLeftPoint.Y - yTileNumberEnd * requestedTileHeightInMap);

            // Snapping can push the extent past the world's edge, so it is clipped back to the
            // mercator world bounds.
            drawingExtentForGoogle = drawingExtentForGoogle.GetIntersection(maxExtentInMeter);

            // Get the zero point of requested extent in pixel
            requestedLongitudeStart = (int)((curCenterPoint.X - drawingExtentForGoogle.UpperLeftPoint.X) / currentSphereResolution * 2);
            requestedLatitudeStart = (int)((drawingExtentForGoogle.UpperLeftPoint.Y - curCenterPoint.Y) / currentSphereResolution * 2);

            // Each size is twice the pixel distance from the snapped extent's left (or top) edge
            // to the center, so an image centered on the view reaches back to that edge: a center
            // 300 px right of the edge asks for 600 px.
            int requestedTileWidth = requestedLongitudeStart;
            int requestedTileHeight = requestedLatitudeStart;

            // Dividing by dpiScale adjusts for a canvas scale off the zoom level: with dpiScale
            // 1.5, 600 px becomes 400 px.
            requestedTileWidth = (int)(requestedTileWidth / dpiScale);
            requestedTileHeight = (int)(requestedTileHeight / dpiScale);

            string google = string.Empty;
            // Latitude comes first in the center parameter; both values are rounded to six
            // decimals and formatted with the invariant culture so the decimal separator is always
            // '.'.
            google += "center=" + Math.Round(googleWgs84CenterPoint.Y, 6).ToString(CultureInfo.InvariantCulture) + "," + Math.Round(googleWgs84CenterPoint.X, 6).ToString(CultureInfo.InvariantCulture) + "&";
            google += "zoom=" + zoomLevelsNumber + "&";
            google += "size=" + requestedTileWidth + "x" + requestedTileHeight;

            string requestImageUrl = "http://maps.googleapis.com/maps/api/staticmap?";
            requestImageUrl += google + "&";
            requestImageUrl += "maptype=" + GetMapType() + "&";
            requestImageUrl += "format=" + GetPictureFormat() + "&";
            requestImageUrl += "sensor=false";
            // Same credential order as GetRequestImageUrl, except that with no credentials no key
            // parameter is added at all.
            if (!string.IsNullOrEmpty(apiKey))
            {
                requestImageUrl += "&key=" + apiKey;
            }
            else if (!string.IsNullOrEmpty(clientId) && !string.IsNullOrEmpty(privateKey))
            {
                requestImageUrl += "&client=" + clientId;
                requestImageUrl += "&signature=" + GetSignature(requestImageUrl);
            }

            WebRequest request = null;
            Stream stream = null;
            Bitmap requestedBitmap = null;

            try
            {
                CreatingRequestGoogleMapsLayerEventArgs e = new CreatingRequestGoogleMapsLayerEventArgs(new Uri(requestImageUrl));
                OnCreatingRequest(e);
                request = WebRequest.Create(e.RequestUri);
                request.Timeout = timeoutInSeconds * 1000;
                // A null proxy is skipped, leaving the request with its default proxy.
                if (webProxy != null)
                {
                    request.Proxy = webProxy;
                }
                WebResponse response = SendWebRequest(request);
                stream = response.GetResponseStream();
                // There is no catch here: a failed request or a response that does not decode as
                // an image propagates out of DrawCore, and only the stream is disposed.
                requestedBitmap = new Bitmap(stream);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }

            // Note: We compute our own tile extent rather then use the extent returned by Google
            // since there is a bug in google's center calculation.
            drawingExtentForGoogle = new RectangleShape(
                curCenterPoint.X - (requestedBitmap.Width / 2) * currentSphereResolution,
                curCenterPoint.Y + (requestedBitmap.Height / 2) * currentSphereResolution,
                curCenterPoint.X + (requestedBitmap.Width / 2) * currentSphereResolution,
                curCenterPoint.Y - (requestedBitmap.Height / 2) * currentSphereResolution);

            // World units per screen pixel on each axis; for example a 100000 m wide extent on a
            // 1000 px canvas gives 100.
            double worldWidthInPixel = canvas.CurrentWorldExtent.Width / canvas.Width;
            double worldHeightInPixel = canvas.CurrentWorldExtent.Height / canvas.Height;

            MemoryStream stream2 = new MemoryStream();
            // Encoded as PNG so the raster can be handed to reprojection as a GeoImage.
            requestedBitmap.Save(stream2, ImageFormat.Png);

            RectangleShape orientExtent = drawingExtentForGoogle;

            // The snapped scale labels the tile saved to TileCache below.
            double scale = GetScale(canvas.CurrentWorldExtent, canvas.Width, canvas.Height, canvas.MapUnit);

            if (ProjectionToSphericalMercator != null)
            {
                // Reprojection returns a new image together with its extent in the display
                // projection; both replace the mercator versions for the stretch below.
                RasterProjectionResult rasterProjectionResult = projectionToSphericalMercator.ConvertToExternalProjection(new GeoImage(stream2), orientExtent);
                GdiPlusGeoCanvas gdiPlusGeoCanvas = new GdiPlusGeoCanvas();
                Stream geoImageStream = rasterProjectionResult.Image.GetImageStream(gdiPlusGeoCanvas);
                requestedBitmap = new Bitmap(geoImageStream);

                orientExtent = rasterProjectionResult.ImageExtent;
            }

            // Image units per image pixel, then divided by canvas units per screen pixel to get
            // screen pixels per image pixel: 600000 m over 600 px is 1000 per pixel, and against
            // 500 per screen pixel the ratio is 2, so the 600 px image is stretched to 1200 px.
            double widthScale = orientExtent.Width / requestedBitmap.Width;
            double heightScale = orientExtent.Height / requestedBitmap.Height;

            double widthScaleRatio = widthScale / worldWidthInPixel;
            double heightScaleRatio = heightScale / worldHeightInPixel;

            double scaledWidthInPixel = ((double)requestedBitmap.Width) * widthScaleRatio;
            double scaledHeightInPixel = ((double)requestedBitmap.Height) * heightScaleRatio;

            // The whole source image is stretched into a rectangle of the scaled size, truncated
            // to whole pixels.
            Bitmap strechedBitmap = ExtentHelper.GetStretchedBitmap(requestedBitmap, new Rectangle(0, 0, (int)scaledWidthInPixel, (int)scaledHeightInPixel), new RectangleF(0, 0, requestedBitmap.Width, requestedBitmap.Height));

            // Offset of the image's upper-left corner from the view's upper-left corner, in screen
            // pixels; Y is negated because world Y grows upward while screen Y grows downward.
            double translationX = (orientExtent.UpperLeftPoint.X - canvas.CurrentWorldExtent.UpperLeftPoint.X) / worldWidthInPixel;
            double translationY = -(orientExtent.UpperLeftPoint.Y - canvas.CurrentWorldExtent.UpperLeftPoint.Y) / worldWidthInPixel;

            // A transparent canvas-sized bitmap; the stretched image is drawn into it at the
            // offset and clipped to its bounds.
            Bitmap layerBitmap = new Bitmap((int)canvas.Width, (int)canvas.Height);

            if (requestedBitmap.Width > 0 && requestedBitmap.Height > 0)
            {
                Graphics g = Graphics.FromImage(layerBitmap);
                g.DrawImageUnscaled(strechedBitmap, (int)translationX, (int)translationY);
                strechedBitmap.Dispose();
            }

            // Save in the cache
            if (this.TileCache != null)
            {
                // The composed view is cached under the whole canvas extent and the snapped scale.
                var tile = new BitmapTile(layerBitmap, canvas.CurrentWorldExtent, scale);
                this.TileCache.SaveTile(tile);
            }

            // Finally draw on to the canvas.
            var stream3 = new MemoryStream();
            layerBitmap.Save(stream3, ImageFormat.Png);
            GeoImage image = new GeoImage(stream3);
            // Drawn centered on the canvas at full canvas size with zero offset, since the offset
            // is already part of layerBitmap.
            canvas.DrawScreenImage(image, canvas.Width * .5f, canvas.Height * .5f, (float)canvas.Width, (float)canvas.Height, DrawingLevel.LevelOne, 0, 0, 0);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "By Design"), SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Drawing.Bitmap.#ctor(System.Int32,System.Int32)"), SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Drawing.Bitmap.#ctor(System.Int32,System.Int32)")]
        private void ProcessMultiTileMode(GeoCanvas canvas)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");

            // Both collections are created fresh on every multi-tile draw and are shared with the
            // tile tasks started later.
            bufferImages = new Dictionary<int, Bitmap>();
            imageInfoUncached = new Collection<GoogleMapsLayerTileInfo>();

            // Calculate the ZoomLevel
            zoomLevelsNumber = GetZoomLevelNumber(canvas);
            double mapScale = new SphericalMercatorZoomLevelSet().GetZoomLevels()[zoomLevelsNumber].Scale;
            currentSphereResolution = GetSphereResolution(zoomLevelsNumber, canvas);

            RectangleShape drawingExtentForGoogle = GetDrawingExtentForGoogle(canvas, currentSphereResolution);

            double worldWidthInPixel = canvas.CurrentWorldExtent.Width / canvas.Width;
            double worldHeightInPixel = canvas.CurrentWorldExtent.Height / canvas.Height;

            double scale = GetScale(canvas.CurrentWorldExtent, canvas.Width, canvas.Height, canvas.MapUnit);

            if (this.TileCache != null)
            {
                // The cache matrix must carry the snapped scale before GetTile, so the lookup uses
                // the same scale that tiles were saved under.
                this.TileCache.TileMatrix.Scale = scale;
            }

            // Check to see if the image is in cache. If so, retrieve it. Otherwise, query for a new image
            if (this.TileCache != null && this.TileCache.GetTile(canvas.CurrentWorldExtent).Bitmap != null)
            {
                // A cache hit is drawn directly, offset by its bounding box's distance from the
                // view, and no request is made.
                BitmapTile currentTile = this.TileCache.GetTile(canvas.CurrentWorldExtent);
                if (currentTile.Bitmap != null)
                {
                    double translationX = (currentTile.BoundingBox.UpperLeftPoint.X - canvas.CurrentWorldExtent.UpperLeftPoint.X) / worldWidthInPixel;
                    double translationY = -(currentTile.BoundingBox.UpperLeftPoint.Y - canvas.CurrentWorldExtent.UpperLeftPoint.Y) / worldWidthInPixel;

                    MemoryStream stream3 = new MemoryStream();
                    currentTile.Bitmap.Save(stream3, ImageFormat.Png);
                    GeoImage tileImage = new GeoImage(stream3);

                    canvas.DrawScreenImage(tileImage, canvas.Width * .5f, canvas.Height * .5f, (float)canvas.Width, (float)canvas.Height, DrawingLevel.LevelOne, (float)translationX, (float)translationY, 0);
                }
            }
            else
            {
                // This call also rewrites drawingExtentForGoogle in place to the extent of the
                // whole tile mosaic, which orientExtent relies on below.
                Bitmap requestedBitmap = GetRequestedImageForDrawing(drawingExtentForGoogle);
                // Must follow the mosaic build, since it reads the bitmaps that the tile tasks
                // stored by image id.
                SaveRequestedTileImagesInCache();

                RectangleShape orientExtent = drawingExtentForGoogle;

                if (projectionToSphericalMercator != null)
                {
                    // Save the image to a stream so we can easily re-project.
                    MemoryStream stream2 = new MemoryStream();
                    // The encoding follows the requested picture format, with both PNG variants
                    // saved as PNG.
                    switch (pictureFormat)
                    {
                        case GoogleMapsPictureFormat.Gif:
                            requestedBitmap.Save(stream2, ImageFormat.Gif);
                            break;

                        case GoogleMapsPictureFormat.Jpeg:
                            requestedBitmap.Save(stream2, ImageFormat.Jpeg);
                            break;

                        case GoogleMapsPictureFormat.Png8:
                        case GoogleMapsPictureFormat.Png32:
                            requestedBitmap.Save(stream2, ImageFormat.Png);
                            break;
                    }

                    RectangleShape drawingExtentForGoogleInExternalProjection = projectionToSphericalMercator.ConvertToExternalProjection(drawingExtentForGoogle);

                    GeoImage geoImage = new GeoImage(stream2);
                    // Reprojects the mosaic from spherical mercator and returns the new image with
                    // its extent in the display projection.
                    RasterProjectionResult rasterProjectionResult = projectionToSphericalMercator.ConvertToExternalProjection(geoImage, drawingExtentForGoogle);
                    GdiPlusGeoCanvas gdiPlusGeoCanvas = new GdiPlusGeoCanvas();
                    Stream geoImageStream = rasterProjectionResult.Image.GetImageStream(gdiPlusGeoCanvas);
                    requestedBitmap = new Bitmap(geoImageStream);

                    orientExtent = rasterProjectionResult.ImageExtent;
                }

                // Same stretch and offset arithmetic as the single-tile path, applied to the
                // mosaic or its reprojected version.
                double widthScale = orientExtent.Width / requestedBitmap.Width;
                double heightScale = orientExtent.Height / requestedBitmap.Height;

                double widthScaleRatio = widthScale / worldWidthInPixel;
                double heightScaleRatio = heightScale / worldHeightInPixel;

                double scaledWidthInPixel = ((double)requestedBitmap.Width) * widthScaleRatio;
                double scaledHeightInPixel = ((double)requestedBitmap.Height) * heightScaleRatio;

                Bitmap strechedBitmap = ExtentHelper.GetStretchedBitmap(requestedBitmap, new Rectangle(0, 0, (int)scaledWidthInPixel, (int)scaledHeightInPixel), new RectangleF(0, 0, requestedBitmap.Width, requestedBitmap.Height));

                double translationX = (orientExtent.UpperLeftPoint.X - canvas.CurrentWorldExtent.UpperLeftPoint.X) / worldWidthInPixel;
                double translationY = -(orientExtent.UpperLeftPoint.Y - canvas.CurrentWorldExtent.UpperLeftPoint.Y) / worldWidthInPixel;

                // A transparent canvas-sized bitmap that receives the stretched mosaic at its
                // offset, clipped to the canvas.
                Bitmap layerBitmap = new Bitmap((int)canvas.Width, (int)canvas.Height);

                if (requestedBitmap.Width > 0 && requestedBitmap.Height > 0)
                {
                    Graphics g = Graphics.FromImage(layerBitmap);
                    g.DrawImageUnscaled(strechedBitmap, (int)translationX, (int)translationY);
                    strechedBitmap.Dispose();
                }

                // The composed view is cached under the canvas extent and snapped scale, so the
                // next draw of the same view takes the cache-hit branch.
                if (this.TileCache != null)
                {
                    var tile = new BitmapTile(layerBitmap, canvas.CurrentWorldExtent, scale);
                    this.TileCache.SaveTile(tile);
                }

                // Finally draw on to the canvas.
                var stream3 = new MemoryStream();
                layerBitmap.Save(stream3, ImageFormat.Png);
                GeoImage image = new GeoImage(stream3);
                // Drawn at full canvas size with zero offset, because the offset is already part
                // of layerBitmap.
                canvas.DrawScreenImage(image, canvas.Width * .5f, canvas.Height * .5f, (float)canvas.Width, (float)canvas.Height, DrawingLevel.LevelOne, 0, 0, 0);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "By design")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        private void SaveRequestedTileImagesInCache()
        {
            // Runs only when the directory cache is enabled; each tile is saved with the map type,
            // zoom, tile column and row, and picture format.
            if (requestedTileCache.IsCacheEnabled)
            {
                foreach (GoogleMapsLayerTileInfo imageInfo in imageInfoUncached)
                {
                    Bitmap bitmap = bufferImages[imageInfo.ImageId];
                    // A width of 1 marks the placeholder that GetGoogleMapsImageCore returns after
                    // a failed fetch, and such a bitmap is not cached.
                    if (bitmap.Width != 1)
                    {
                        requestedTileCache.SaveCacheImage(bitmap, mapType, zoomLevelsNumber, imageInfo.TileX, imageInfo.TileY, pictureFormat);
                    }
                }
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope"), SuppressMessage("Microsoft.Security", "CA2111:PointersShouldNotBeVisible", Justification = "")]
        [SuppressMessage("Microsoft.Usage", "CA1806")]
        private Bitmap GetRequestedImageForDrawing(RectangleShape canvasExtentForGoogleDrawing)
        {
            int index = 0;
            // Cleared because both collections are shared with the tile tasks and rebuilt for
            // every mosaic.
            bufferImages.Clear();
            imageInfoUncached.Clear();
            Bitmap bitmap = null;

            // Determine the drawing extent for google by screen width and requested width.
            double requestedTileWidth = tileWidth * currentSphereResolution;
            double requestedTileHeight = tileHeight * currentSphereResolution;
            int xTileNumberStart = (int)Math.Floor((canvasExtentForGoogleDrawing.UpperLeftPoint.X - maxExtentInMeter.UpperLeftPoint.X) / requestedTileWidth);
            int xTileNumberEnd = (int)Math.Ceiling((canvasExtentForGoogleDrawing.LowerRightPoint.X - maxExtentInMeter.UpperLeftPoint.X) / requestedTileWidth);
            int yTileNumberStart = (int)Math.Floor((maxExtentInMeter.UpperLeftPoint.Y - canvasExtentForGoogleDrawing.UpperLeftPoint.Y) / requestedTileHeight);
            int yTileNumberEnd = (int)Math.Ceiling((maxExtentInMeter.UpperLeftPoint.Y - canvasExtentForGoogleDrawing.LowerRightPoint.Y) / requestedTileHeight);

            // Start a task that requests each tile.
            List<Task> taskList = new List<Task>();
            // Both loops stop before the end column and row, which lie outside the mosaic (and,
            // at the world's edge, outside the world). The image id is assigned in creation
            // order, and that order is what links each task's bitmap to its
            // GoogleMapsLayerTileInfo.
            for (int lonTileNum = xTileNumberStart; lonTileNum < xTileNumberEnd; lonTileNum++)
            {
                for (int latTileNum = yTileNumberStart; latTileNum < yTileNumberEnd; latTileNum++)
                {
                    // Each tile's info carries its image id, column and row; the id ties the info
                    // to the bitmap its task stores.
                    var tileInfo = new GoogleMapsLayerTileInfo(index, lonTileNum, latTileNum);
                    imageInfoUncached.Add(tileInfo);
                    // Each task runs DrawTile on a thread-pool thread and reads
                    // currentSphereResolution, zoomLevelsNumber and the tile size, which must stay
                    // unchanged until every task has finished.
                    Task task = new Task(DrawTile, tileInfo);
                    taskList.Add(task);
                    // Started immediately; Task.WaitAll below rethrows any tile failure as an
                    // AggregateException, so the mosaic is built only when every tile has arrived.
                    task.Start();
                    index++;
                }
            }

            // Force all tasks to be completed
            Task.WaitAll(taskList.ToArray());

            // Combine requested tile images into a single one
            bitmap = new Bitmap(tileWidth * (xTileNumberEnd - xTileNumberStart), tileHeight * (yTileNumberEnd - yTileNumberStart));
#pragma warning disable 0612, 0618
            // The mosaic is tile size times cell count: 3 columns and 2 rows of 512 px cells give
            // 1536 × 1024 pixels.
            Graphics graphics = Graphics.FromImage(bitmap);
#pragma warning restore 0612, 0618
            foreach (var tileInfo in imageInfoUncached)
            {
                var imageInfo = tileInfo;
                // Each tile is placed by its grid offset from the first cell: column 40 with start
                // column 39 lands at x = 512.
                graphics.DrawImageUnscaled(bufferImages[imageInfo.ImageId], (imageInfo.TileX - xTileNumberStart) * tileWidth, (imageInfo.TileY - yTileNumberStart) * tileHeight);
            }

            graphics.Dispose();

            // Update the info of the final extent.
            canvasExtentForGoogleDrawing.UpperLeftPoint.X = maxExtentInMeter.UpperLeftPoint.X + xTileNumberStart * tileWidth * currentSphereResolution;
            // The caller's rectangle is changed in place, through its point objects, to the
            // snapped mosaic extent: with start column 39, 512 px tiles and 1000 m/px, its left
            // edge becomes −20037508.352 + 39 × 512000 = −69508.352.
            canvasExtentForGoogleDrawing.UpperLeftPoint.Y = maxExtentInMeter.UpperLeftPoint.Y - yTileNumberStart * tileHeight * currentSphereResolution;
            canvasExtentForGoogleDrawing.LowerRightPoint.X = maxExtentInMeter.UpperLeftPoint.X + xTileNumberEnd * tileWidth * currentSphereResolution;
            canvasExtentForGoogleDrawing.LowerRightPoint.Y = maxExtentInMeter.UpperLeftPoint.Y - yTileNumberEnd * tileHeight * currentSphereResolution;
            return bitmap;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope"), SuppressMessage("Microsoft.Usage", "CA1806")]
        private Bitmap AdjustRequestedBitmap(Bitmap requestedBitmap, RectangleShape orientExtent, RectangleShape canvasExtentForGoogleDrawing)
        {
            // Pixel offset of the target extent inside the source image; drawing the source at the
            // negated offset crops it. For example, a target left edge 5000 m right of the
            // source's at 1000 m/px gives xStart 5, so source column 5 lands at column 0.
            int xStart = (int)((canvasExtentForGoogleDrawing.UpperLeftPoint.X - orientExtent.UpperLeftPoint.X) / currentSphereResolution);
            int yStart = (int)((orientExtent.UpperLeftPoint.Y - canvasExtentForGoogleDrawing.UpperLeftPoint.Y) / currentSphereResolution);
            int adjustWidth = (int)(canvasExtentForGoogleDrawing.Width / currentSphereResolution);
            int adjustHeight = (int)(canvasExtentForGoogleDrawing.Height / currentSphereResolution);
            // The result's size is the target extent expressed in pixels at the current
            // resolution, truncated to whole pixels.
            Bitmap adjustedBitmap = new Bitmap(adjustWidth, adjustHeight);
#pragma warning disable 0612, 0618
            Graphics g = Graphics.FromImage(adjustedBitmap);
#pragma warning restore 0612, 0618
            g.DrawImageUnscaled(requestedBitmap, -xStart, -yStart);
            g.Dispose();

            return adjustedBitmap;
        }

        /// <summary>
        /// Draw the tile.
        /// </summary>
        /// <param name="tileInfo">The tile Info.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "By Design"), SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Drawing.Bitmap.#ctor(System.Int32,System.Int32)")]
        private void DrawTile(object tileInfo)
        {
            // Cell (TileX, TileY) spans tile size × resolution metres from the world's upper-left
            // corner, with X increasing rightward and Y downward.
            var imageInfo = tileInfo as GoogleMapsLayerTileInfo;

            double requestedTileWidth = tileWidth * currentSphereResolution;
            double requestedTileHeight = tileHeight * currentSphereResolution;
            double upperLeftPointX = maxExtentInMeter.UpperLeftPoint.X + imageInfo.TileX * requestedTileWidth;
            double upperLeftPointY = maxExtentInMeter.UpperLeftPoint.Y - imageInfo.TileY * requestedTileHeight;
            double lowerRightPointX = upperLeftPointX + requestedTileWidth;
            double lowerRightPointY = upperLeftPointY - requestedTileHeight;
            RectangleShape tileExtent = new RectangleShape(upperLeftPointX, upperLeftPointY, lowerRightPointX, lowerRightPointY);
            // Clipping to the world keeps the center inside it for edge cells, which can move the
            // center away from the cell's geometric middle.
            tileExtent = tileExtent.GetIntersection(maxExtentInMeter);
            PointShape curCenterPoint = tileExtent.GetCenterPoint();
            // The cell center is converted to latitude/longitude because the center parameter is
            // expressed in degrees.
            PointShape googleWgs84CenterPoint = googleWgs84Projection.ConvertToExternalProjection(curCenterPoint) as PointShape;

            string google = string.Empty;
            google += "center=" + Math.Round(googleWgs84CenterPoint.Y, 6).ToString(CultureInfo.InvariantCulture) + "," + Math.Round(googleWgs84CenterPoint.X, 6).ToString(CultureInfo.InvariantCulture) + "&";
            google += "zoom=" + zoomLevelsNumber + "&";
            // Each tile is requested at exactly the cell's pixel size, so the returned image
            // matches the mosaic cell it is placed into.
            google += "size=" + tileWidth + "x" + tileHeight;

            string requestImageUrlWithCenterAndZoom = "http://maps.googleapis.com/maps/api/staticmap?";
            requestImageUrlWithCenterAndZoom += google + "&";
            requestImageUrlWithCenterAndZoom += "maptype=" + GetMapType() + "&";
            requestImageUrlWithCenterAndZoom += "format=" + GetPictureFormat() + "&";
            requestImageUrlWithCenterAndZoom += "sensor=false";

            // Same credential order as the single-tile request: API key, then client with
            // signature, else no key parameter.
            if (!string.IsNullOrEmpty(apiKey))
            {
                requestImageUrlWithCenterAndZoom += "&key=" + apiKey;
            }
            else if (!string.IsNullOrEmpty(clientId) && !string.IsNullOrEmpty(privateKey))
            {
                requestImageUrlWithCenterAndZoom += "&client=" + clientId;
                requestImageUrlWithCenterAndZoom += "&signature=" + GetSignature(requestImageUrlWithCenterAndZoom);
            }

            WebRequest request = null;
            Stream stream = null;
            Bitmap requestedBitmap = null;

            try
            {
                CreatingRequestGoogleMapsLayerEventArgs e = new CreatingRequestGoogleMapsLayerEventArgs(new Uri(requestImageUrlWithCenterAndZoom));
                OnCreatingRequest(e);
                request = WebRequest.Create(e.RequestUri);
                request.Timeout = timeoutInSeconds * 1000;
                // A null proxy is skipped, leaving the request with its default proxy.
                if (webProxy != null)
                {
                    request.Proxy = webProxy;
                }
                WebResponse response = SendWebRequest(request);
                stream = response.GetResponseStream();
                // There is no catch: a failed request or undecodable response ends the task with
                // that exception, and only the stream is disposed.
                requestedBitmap = new Bitmap(stream);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }

            // The bitmap is keyed by the ImageId assigned in GetRequestedImageForDrawing. If the
            // request throws, nothing is added and the exception surfaces through the task. The
            // tiles' tasks add at the same time, and Dictionary is not thread-safe.
            lock (bufferImages)
            {
                bufferImages.Add(imageInfo.ImageId, requestedBitmap);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope"), SuppressMessage("Microsoft.Usage", "CA1806")]
        private static byte[] GetAsciiBytes(string value)
        {
            // Encoding.Unicode is UTF-16 little-endian, so the even-indexed bytes are each
            // character's low byte; those are kept and any value above 127 becomes '?' (63). For
            // example 'é' (U+00E9) gives 233, which becomes 63.
            byte[] unicodeBytes = Encoding.Unicode.GetBytes(value);
            byte[] unicodeBytesToAsciiBytes = new byte[unicodeBytes.Length / 2];

            for (int i = 0; i < unicodeBytes.Length; i += 2)
            {
                unicodeBytesToAsciiBytes[i / 2] = unicodeBytes[i];
                if (unicodeBytesToAsciiBytes[i / 2] > 127)
                {
                    unicodeBytesToAsciiBytes[i / 2] = 63; //"?"
                }
            }

            return unicodeBytesToAsciiBytes;
        }

        private static string GetRegionInfoParameters(double newWidth, double newHeight, int zoomLevelNumber, double centerLongitude, double newLatitude)
        {
            string regionInfoParameters = string.Empty;
            // Latitude is written before longitude in the center parameter, each rounded to six
            // decimals with the invariant culture.
            regionInfoParameters += "center=" + Math.Round(newLatitude, 6).ToString(CultureInfo.InvariantCulture) + "," + Math.Round(centerLongitude, 6).ToString(CultureInfo.InvariantCulture) + "&";
            regionInfoParameters += "zoom=" + zoomLevelNumber + "&";
            // Width and height are truncated to whole pixels: 512.9 becomes 512.
            regionInfoParameters += "size=" + (int)newWidth + "x" + (int)newHeight;
            return regionInfoParameters;
        }

        private static void WaitUntilGetAllImage(Dictionary<int, Bitmap> bitmaps, int tileImageCount)
        {
            // Polls every 10 ms until the dictionary holds exactly the expected count; there is no
            // timeout.
            while (bitmaps.Count != tileImageCount)
            {
                Thread.Sleep(10);
            }
        }

        private string GetMapType()
        {
            // Any value outside the listed map types falls back to roadmap.
            switch (mapType)
            {
                case GoogleMapsMapType.RoadMap:
                    return "roadmap";
                case GoogleMapsMapType.Mobile:
                    return "mobile";
                case GoogleMapsMapType.Satellite:
                    return "satellite";
                case GoogleMapsMapType.Terrain:
                    return "terrain";
                case GoogleMapsMapType.Hybrid:
                    return "hybrid";
                default:
                    return "roadmap";
            }
        }

        /// <summary>
        /// Gets the format of the picture.
        /// </summary>
        /// <returns>The google map format.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public string GetPictureFormat()
        {
            // Jpeg is sent as jpg-baseline; any value not listed here falls through to that same
            // default below.
            switch (pictureFormat)
            {
                case GoogleMapsPictureFormat.Jpeg:
                    return "jpg-baseline";

                case GoogleMapsPictureFormat.Gif:
                    return "gif";

                case GoogleMapsPictureFormat.Png8:
                    return "png8";

                case GoogleMapsPictureFormat.Png32:
                    return "png32";
            }

            return "jpg-baseline";
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope"), SuppressMessage("Microsoft.Usage", "CA1806", MessageId = "System.Drawing.Bitmap.#ctor(System.Int32,System.Int32)")]
        private static Bitmap GetCompressedOrStretchedImage(Image offScaleImage, int tileWidth, int tileHeight)
        {
            Bitmap bitmap = null;
            // A null input returns null without allocating a bitmap.
            if (offScaleImage != null)
            {
                Graphics graphics = null;
                try
                {
                    Rectangle sourceRectangle = new Rectangle(0, 0, offScaleImage.Width, offScaleImage.Height);
                    Rectangle bitmapRectangle = new Rectangle(0, 0, tileWidth, tileHeight);

                    bitmap = new Bitmap(tileWidth, tileHeight);
                    graphics = Graphics.FromImage(bitmap);
                    // Draws the whole source into a new bitmap of exactly the tile size,
                    // compressing or stretching it to fit.
                    graphics.DrawImage(offScaleImage, bitmapRectangle, sourceRectangle, GraphicsUnit.Pixel);
                }
                finally
                {
                    if (graphics != null)
                    {
                        graphics.Dispose();
                    }

                    if (offScaleImage != null)
                    {
                        // The input image is disposed whether or not drawing succeeded, so callers
                        // must not use it after this call.
                        offScaleImage.Dispose();
                    }
                }
            }

            return bitmap;
        }

        private bool IsCompleteOutOfEarthWithoutProjection(RectangleShape utmExtent)
        {
            // The display projection is preferred once ProjectionToSphericalMercator has created
            // it; otherwise the Google-to-WGS84 projection is used.
            Projection canvasProjection = googleWgs84Projection;
            if (displayWgs84Projection != null)
            {
                canvasProjection = displayWgs84Projection;
            }

            PointShape upperLefPoint = (PointShape)canvasProjection.ConvertToExternalProjection(utmExtent.UpperLeftPoint);
            PointShape lowerRightPoint = (PointShape)canvasProjection.ConvertToExternalProjection(utmExtent.LowerRightPoint);

            // True only when the extent lies wholly outside the longitude/latitude range: entirely
            // west of −180 (right edge < −180), east of 180 (left edge > 180), north of 90 (bottom
            // edge > 90), or south of −90 (top edge < −90).
            if (-180 > lowerRightPoint.X || 180 < upperLefPoint.X || 90 < lowerRightPoint.Y || -90 > upperLefPoint.Y)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #region Private Fields

#pragma warning disable 0649
        /// <summary>
        /// Null unless set; request URLs use it only when apiKey is empty and privateKey is
        /// non-empty.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private string clientId = null;
#pragma warning restore 0649

        /// <summary>
        /// First fetch failure recorded by GetGoogleMapsImageCore; later failures do not overwrite
        /// it, and it is not serialized.
        /// </summary>
        [NonSerialized]
        private Exception exception;

        /// <summary>
        /// Tiles of the current mosaic in creation order, each carrying the image id that links it
        /// to its bitmap in bufferImages.
        /// </summary>
        [NonSerialized]
        private Collection<GoogleMapsLayerTileInfo> imageInfoUncached = null;
        /// <summary>
        /// Tile bitmaps keyed by image id for the current draw; filled by tile tasks and read only
        /// after they finish.
        /// </summary>
        [NonSerialized]
        private Dictionary<int, Bitmap> bufferImages = null;

        [Obfuscation(Exclude = true)]
        private GoogleMapsMapType mapType;

#pragma warning disable 0169, 0649
        [Obfuscation(Exclude = true)]
        private int zoomLevelMaxPixel = 0;
#pragma warning restore 0169, 0649

        [Obfuscation(Exclude = true)]
        private Bitmap noDataTileImage = null;

#pragma warning disable 0169
        [Obfuscation(Exclude = true)]
        private int pastXOffset;

        [Obfuscation(Exclude = true)]
        private int pastYOffset;
#pragma warning restore 0169
        /// <summary>
        /// Metres per pixel at the current draw's zoom; every draw sets it before any tile task
        /// reads it.
        /// </summary>
        private double currentSphereResolution;

        [Obfuscation(Exclude = true)]
        private GoogleMapsPictureFormat pictureFormat;

        [Obfuscation(Exclude = true)]
        private string privateKey = null;

        [Obfuscation(Exclude = true)]
        private string apiKey = null;

#pragma warning disable 0169
        [Obfuscation(Exclude = true)]
        private double ru;

        [Obfuscation(Exclude = true)]
        private int tileImageId;
#pragma warning restore 0169

        [Obfuscation(Exclude = true)]
        private GoogleMapsTileMode tileMode;

        /// <summary>
        /// Default tile height of 512 pixels.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private int tileHeight = 512;

        /// <summary>
        /// Seconds; set to 20 by every constructor.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private int timeoutInSeconds;

        /// <summary>
        /// Default tile width of 512 pixels.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private int tileWidth = 512;

#pragma warning disable 0169
        [Obfuscation(Exclude = true)]
        private double uu;

        [Obfuscation(Exclude = true)]
        private double vu;
#pragma warning restore 0169

        /// <summary>
        /// Zoom number chosen by the latest draw, kept between 1 and 19 by GetZoomLevelNumber and
        /// read by tile tasks and the URL builders.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private int zoomLevelsNumber;

        [Obfuscation(Exclude = true)]
        private WebProxy webProxy;
        [Obfuscation(Exclude = true)]
        private TimeSpan expiration;

        [Obfuscation(Exclude = true)]
        private double maxCacheSizeInMegabytes;

        [Obfuscation(Exclude = true)]
        private Projection projectionToSphericalMercator = null;
        /// <summary>
        /// Created by the ProjectionToSphericalMercator setter; null until a projection has been
        /// set.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private ManagedProj4Projection displayWgs84Projection = null;
        /// <summary>
        /// Created in every constructor and opened in OpenCore; converts spherical mercator metres
        /// to longitude/latitude for request centers.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private ManagedProj4Projection googleWgs84Projection = null;
        /// <summary>
        /// Directory cache for single tiles; created in every constructor, and when it is enabled
        /// each tile of a mosaic is saved there.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private GoogleMapsLayerImageCache requestedTileCache = null;
        [Obfuscation(Exclude = true)]
        private BitmapTileCache tileCache = null;

        /// <summary>
        /// The square spherical mercator world in metres, given upper-left then lower-right,
        /// ±20037508.352 on both axes; tile column and row numbers count from its upper-left
        /// corner.
        /// </summary>
        private static readonly RectangleShape maxExtentInMeter = new RectangleShape(-20037508.3520000000, 20037508.3520000000, 20037508.3520000000, -20037508.3520000000);
        private const double divideDpi = 1.0 / 96.0;
        private const double googleLimitLatitud = 85.0;
        private const int googleTileHeight = 256;
        private const double inchPerDecimalDegree = 4.374754e+06;
        private const double inchToMeter = 0.0254;

        #endregion Private Fields
    }
}
