/*
 * Fetches one map tile image, from a disk cache or over HTTP from ImageUri, and paints it onto a
 * shared Graphics at PositionX, PositionY. Draw first looks for a cached file whose path is built
 * from CacheDirectory, ZoomLevel, Column, Row, map type and format. On a miss it sends a request
 * through SendWebRequest, which raises SendingWebRequest before the call and SentWebRequest after
 * it, and then saves the decoded bitmap to the cache. A static lock shared by all instances keeps
 * cache reads and writes apart, and a lock on the target Graphics makes tiles paint one at a time.
 */
using System;
using System.Net;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace DalreNia.CalteTo.Core
{
    internal class BingMapsTile
    {
        /// <summary>
        /// Static, so every tile instance shares it: cache file reads in Draw and the
        /// check-then-save in SaveAsCache never overlap across instances.
        /// </summary>
        private static object synchornousObject = new object();
        /// <summary>
        /// Text painted centered on the placeholder tile built by DrawNoImageException; the \n
        /// splits it over two lines.
        /// </summary>
        private readonly string warning = "NO  IMAGE\nAVAILABLE";

        internal event EventHandler<SendingWebRequestEventArgs> SendingWebRequest;
        internal event EventHandler<SentWebRequestEventArgs> SentWebRequest;

        /// <summary>
        /// Set by Draw when loading or painting fails with anything other than an
        /// ArgumentException; it holds the last such exception and is not cleared by a later
        /// successful Draw.
        /// </summary>
        private Exception bingMapsInnerException;
        /// <summary>
        /// Size of the placeholder bitmap only; fetched and cached tiles are painted at the size of
        /// the decoded image.
        /// </summary>
        private int tileWidth;
        private int tileHeight;
        private string applicationId;
        private BingMapsMapType mapType;
        private double latitude;
        private double longitude;
        private int zoomLevel;
        private int column;
        private int row;
        private TileImageFormat pictureFormat;
        private WebProxy proxy;
        private int timeoutInSeconds;
        /// <summary>
        /// Pixel offset of the tile's top-left corner on the target Graphics.
        /// </summary>
        private int positionX;
        private int positionY;
        /// <summary>
        /// Root of the disk cache; null or empty turns caching off, since GetCacheFilePath then
        /// returns null and Draw skips SaveAsCache.
        /// </summary>
        private string cacheDirectory;
        /// <summary>
        /// Address fetched on a cache miss; it must be set before Draw whenever no cached file
        /// exists.
        /// </summary>
        private Uri imageUri;

        public Exception BingMapsInnerException
        {
            get { return bingMapsInnerException; }
        }
        public int TileWidth
        {
            get { return tileWidth; }
            set { tileWidth = value; }
        }
        public int TileHeight
        {
            get { return tileHeight; }
            set { tileHeight = value; }
        }
        public string ApplicationId
        {
            get { return applicationId; }
            set { applicationId = value; }
        }
        public BingMapsMapType MapType
        {
            get { return mapType; }
            set { mapType = value; }
        }
        public double Latitude
        {
            get { return latitude; }
            set { latitude = value; }
        }
        public double Longitude
        {
            get { return longitude; }
            set { longitude = value; }
        }
        public int ZoomLevel
        {
            get { return zoomLevel; }
            set { zoomLevel = value; }
        }
        public int Column
        {
            get { return column; }
            set { column = value; }
        }
        public int Row
        {
            get { return row; }
            set { row = value; }
        }
        public TileImageFormat PictureFormat
        {
            get { return pictureFormat; }
            set { pictureFormat = value; }
        }
        internal WebProxy Proxy
        {
            get { return proxy; }
            set { proxy = value; }
        }
        internal int TimeoutInSeconds
        {
            get { return timeoutInSeconds; }
            set { timeoutInSeconds = value; }
        }
        internal int PositionX
        {
            get { return positionX; }
            set { positionX = value; }
        }
        internal int PositionY
        {
            get { return positionY; }
            set { positionY = value; }
        }
        internal string CacheDirectory
        {
            get { return cacheDirectory; }
            set { cacheDirectory = value; }
        }
        internal Uri ImageUri
        {
            get { return imageUri; }
            set { imageUri = value; }
        }

        /// <summary>
        /// Only the identifying values are set here; ImageUri, tile size, position, cache directory
        /// and the rest must be set through properties for Draw to fetch, cache and place the tile.
        /// </summary>
        public BingMapsTile(string applicationId, double latitude, double longitude, int zoomlevel)
        {
            this.ApplicationId = applicationId;
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.ZoomLevel = zoomlevel;
        }

        /// <summary>
        /// Returns nothing: success paints the tile, an ArgumentException paints a placeholder, and
        /// any other failure is stored in BingMapsInnerException; the bitmap, stream and brush are
        /// disposed in finally on every path, including the early return.
        /// </summary>
        public void Draw(object graphics)
        {
            Graphics graph = (graphics as Graphics);
            Bitmap bmp = null;
            Stream imageStream = null;
            TextureBrush textureBrush = null;

            try
            {
                // The cache is checked before the latitude range, so a cached tile is drawn even
                // for a latitude outside ±85.
                if (isCached())
                {
                    lock (synchornousObject)
                    {
                        // Held under the shared lock so the file is not read while another tile's
                        // SaveAsCache is writing it.
                        bmp = new Bitmap(GetCacheFilePath());
                    }
                }
                else
                {
                    // Outside ±85 degrees nothing is requested or drawn; Web Mercator tiles stop
                    // just past latitude 85.
                    if ((Latitude < -85.0) || (Latitude > 85.0))
                    {
                        return;
                    }

                    HttpWebRequest webRequest = ((HttpWebRequest)(HttpWebRequest.Create(ImageUri.AbsoluteUri)));
                    webRequest.Proxy = Proxy;
                    // Zero or negative keeps the request's default timeout; otherwise seconds
                    // become milliseconds, e.g. 30 gives 30000.
                    if (TimeoutInSeconds > 0)
                    {
                        webRequest.Timeout = (TimeoutInSeconds * 1000);
                    }
                    webRequest.AllowWriteStreamBuffering = true;
                    WebResponse webResponse = this.SendWebRequest(webRequest);

                    imageStream = webResponse.GetResponseStream();
                    // A response that does not decode as an image makes the Bitmap constructor
                    // throw ArgumentException, which leads to the placeholder branch below.
                    bmp = new Bitmap(imageStream);

                    // The save runs before painting, so an exception while saving is recorded in
                    // BingMapsInnerException and the tile is not painted.
                    if (!string.IsNullOrEmpty(CacheDirectory))
                        SaveAsCache(bmp);
                }

                // Locking the Graphics object serializes painting when several tiles draw on the
                // same surface; the rectangle is the bitmap's own size at PositionX, PositionY.
                lock (graphics)
                {
                    textureBrush = new TextureBrush(bmp);
                    graph.FillRectangle(textureBrush, new Rectangle(PositionX, PositionY, bmp.Width, bmp.Height));
                }
            }
            catch (ArgumentException)
            {
                // Any ArgumentException from loading, decoding or painting is replaced by a
                // TileWidth by TileHeight placeholder and is not recorded in
                // BingMapsInnerException.
                bmp = DrawNoImageException();
                lock (graphics)
                {
                    textureBrush = new TextureBrush(bmp);
                    graph.FillRectangle(textureBrush, new Rectangle(PositionX, PositionY, bmp.Width, bmp.Height));
                }
            }
            catch (Exception ex)
            {
                bingMapsInnerException = ex;
            }
            finally
            {
                // The placeholder from the catch is disposed here too, because bmp now refers to
                // it.
                if (textureBrush != null)
                {
                    textureBrush.Dispose();
                }
                if (bmp != null)
                {
                    bmp.Dispose();
                }
                if (imageStream != null)
                {
                    imageStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns a new bitmap that the caller disposes; the warning is centered by measuring it,
        /// e.g. a 256-pixel tile and 100-pixel-wide text give x = (256 - 100) * 0.5 = 78.
        /// </summary>
        private Bitmap DrawNoImageException()
        {
            Bitmap errorImage = new Bitmap(TileWidth, TileHeight);
            Graphics graph = Graphics.FromImage(errorImage);
            graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            graph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            // Pixel units keep the text at 16 pixels whatever the resolution of the Graphics.
            using (Font font = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                SizeF size = graph.MeasureString(warning, font);
                float x = (TileWidth - size.Width) * 0.5f;
                float y = (TileHeight - size.Height) * 0.5f;
                using (SolidBrush brush = new SolidBrush(Color.Gray))
                {
                    graph.DrawString(warning, font, brush, new PointF(x, y));
                }
            }

            return errorImage;
        }

        private void SaveAsCache(Bitmap tileImage)
        {
            // Saves the file if it is new
            string fileDirectory = Path.GetDirectoryName(GetCacheFilePath());
            // This runs outside the lock, so two tiles may both reach CreateDirectory; that call
            // does nothing when the folder already exists.
            if (!Directory.Exists(fileDirectory))
            {
                Directory.CreateDirectory(fileDirectory);
            }

            // Draw's isCached check ran without this lock, so another tile may have saved the same
            // path since; checking again inside means only the first writer saves it.
            lock (synchornousObject)
            {
                //for thread concern
                if (!File.Exists(GetCacheFilePath()))
                {
                    tileImage.Save(GetCacheFilePath(), GetImageFormat(PictureFormat));
                }
            }
        }

        /// <summary>
        /// File.Exists returns false for a null path, so a missing CacheDirectory reads as not
        /// cached.
        /// </summary>
        private bool isCached()
        {
            string filePath = GetCacheFilePath();
            if (File.Exists(filePath))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// With CacheDirectory "tiles", ZoomLevel 5, Column 10, Row 12, Aerial and Jpeg, the result
        /// is tiles\5\10\Aerial5-10-12.jpg: one folder per zoom level and column, with map type,
        /// zoom, column and row all in the file name.
        /// </summary>
        private string GetCacheFilePath()
        {
            if (string.IsNullOrEmpty(CacheDirectory))
            {
                return null;
            }

            string extension;
            switch (PictureFormat)
            {
                case TileImageFormat.Jpeg:
                    extension = "jpg";
                    break;
                case TileImageFormat.Png:
                // Png and any unlisted format share the png extension, matching GetImageFormat so
                // the extension agrees with the encoding the file is saved in.
                default:
                    extension = "png";
                    break;
            }

            string path = string.Format(
                CultureInfo.InvariantCulture,
                "{0}\\{1}{2}-{3}-{4}.{5}",
                CacheDirectory + "\\" + this.ZoomLevel + "\\" + Column,
                GetMapType(MapType), this.ZoomLevel, Column, Row, extension);

            return path;
        }

        /// <summary>
        /// The name prefixes the cache file, so each listed map type gets its own files; Road and
        /// any unlisted type both give Road and share them.
        /// </summary>
        private static string GetMapType(BingMapsMapType mapType)
        {
            switch (mapType)
            {
                case BingMapsMapType.Aerial:
                    return "Aerial";
                case BingMapsMapType.AerialWithLabels:
                    return "AerialWithLabels";
                case BingMapsMapType.Birdseye:
                    return "Birdseye";
                case BingMapsMapType.BirdseyeWithLabels:
                    return "BirdseyeWithLabels";
                default:
                    return "Road";
            }
        }

        private static ImageFormat GetImageFormat(TileImageFormat pictureFormat)
        {
            switch (pictureFormat)
            {
                case TileImageFormat.Jpeg:
                    return ImageFormat.Jpeg;
                default:
                case TileImageFormat.Png:
                    return ImageFormat.Png;
            }
        }

        /// <summary>
        /// Raises SendingWebRequest, sends, then raises SentWebRequest; the request sent and the
        /// response returned are read back from the event args after the handlers run. A request
        /// that throws does so before SentWebRequest is raised.
        /// </summary>
        protected WebResponse SendWebRequest(WebRequest webRequest)
        {
            SendingWebRequestEventArgs args1 = new SendingWebRequestEventArgs(webRequest);
            OnSendingWebRequest(args1);

            WebResponse webResponse = this.SendWebRequestCore(args1.WebRequest);

            SentWebRequestEventArgs args2 = new SentWebRequestEventArgs(webResponse);
            OnSentWebRequest(args2);

            return args2.Response;
        }

        /// <summary>
        /// Virtual so a subclass can change how the response is obtained; the default blocks on
        /// GetResponse.
        /// </summary>
        protected virtual WebResponse SendWebRequestCore(WebRequest webRequest)
        {
            return webRequest.GetResponse();
        }

        protected virtual void OnSendingWebRequest(SendingWebRequestEventArgs e)
        {
            // Copying the delegate to a local before the null check means a handler removed on
            // another thread between the check and the call cannot cause a null call.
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
    }
}
