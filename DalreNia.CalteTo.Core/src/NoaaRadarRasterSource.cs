/*
 * Serves one radar image as a raster over a fixed world extent, cropping and scaling it to each
 * requested view. OpenCore subscribes to the shared NoaaRadarMonitor, starts it and caches its
 * current image. Each monitor update raises RadarUpdating and, unless a handler cancels, replaces
 * the cached image and raises RadarUpdated. GetImageCore intersects the requested extent with the
 * fixed bounds and maps that intersection to pixels of the cached image with GetImageRectangle. It
 * then scales it with StretchImage and returns it as a PNG stream, so it needs the image that
 * exists only between OpenCore and CloseCore.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A class to draw the NOAA radar.
    /// </summary>
    [System.Serializable]
    public class NoaaRadarRasterSource : RasterSource
    {
        /// <summary>
        /// Not serialized, so a deserialized instance has no image until OpenCore fetches one.
        /// </summary>
        [System.NonSerialized]
        private System.Drawing.Bitmap cachedRadarImage;
        /// <summary>
        /// Backing delegates for the two events below; their accessors update these fields without
        /// a lock.
        /// </summary>
        private System.EventHandler<RadarUpdatedNoaaRadarRasterSourceEventArgs> radarUpdated;
        private System.EventHandler<RadarUpdatingNoaaRadarRasterSourceEventArgs> radarUpdating;

        /// <summary>
        /// Occurs when radar has updated.
        /// </summary>
        public event System.EventHandler<RadarUpdatedNoaaRadarRasterSourceEventArgs> RadarUpdated
        {
            // Lock-free add: combine the handler into a snapshot, then publish it with
            // CompareExchange only if the field still holds that snapshot. If another thread
            // changed the field meanwhile, the loop retries with the newer value, so no concurrent
            // subscription is lost.
            add
            {
                System.EventHandler<RadarUpdatedNoaaRadarRasterSourceEventArgs> eventHandler = radarUpdated;
                System.EventHandler<RadarUpdatedNoaaRadarRasterSourceEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler<RadarUpdatedNoaaRadarRasterSourceEventArgs> value2 = (System.EventHandler<RadarUpdatedNoaaRadarRasterSourceEventArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler<RadarUpdatedNoaaRadarRasterSourceEventArgs>>(ref radarUpdated, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            // Same retry loop with Delegate.Remove; removing a handler that is not subscribed
            // leaves the list unchanged.
            remove
            {
                System.EventHandler<RadarUpdatedNoaaRadarRasterSourceEventArgs> eventHandler = radarUpdated;
                System.EventHandler<RadarUpdatedNoaaRadarRasterSourceEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler<RadarUpdatedNoaaRadarRasterSourceEventArgs> value2 = (System.EventHandler<RadarUpdatedNoaaRadarRasterSourceEventArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler<RadarUpdatedNoaaRadarRasterSourceEventArgs>>(ref radarUpdated, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Occurs when radar is updating.
        /// </summary>
        public event System.EventHandler<RadarUpdatingNoaaRadarRasterSourceEventArgs> RadarUpdating
        {
            // Same compare-and-retry pattern as RadarUpdated, applied to the radarUpdating field.
            add
            {
                System.EventHandler<RadarUpdatingNoaaRadarRasterSourceEventArgs> eventHandler = radarUpdating;
                System.EventHandler<RadarUpdatingNoaaRadarRasterSourceEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler<RadarUpdatingNoaaRadarRasterSourceEventArgs> value2 = (System.EventHandler<RadarUpdatingNoaaRadarRasterSourceEventArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler<RadarUpdatingNoaaRadarRasterSourceEventArgs>>(ref radarUpdating, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                System.EventHandler<RadarUpdatingNoaaRadarRasterSourceEventArgs> eventHandler = radarUpdating;
                System.EventHandler<RadarUpdatingNoaaRadarRasterSourceEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler<RadarUpdatingNoaaRadarRasterSourceEventArgs> value2 = (System.EventHandler<RadarUpdatingNoaaRadarRasterSourceEventArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler<RadarUpdatingNoaaRadarRasterSourceEventArgs>>(ref radarUpdating, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="NoaaRadarRasterSource"/> class.
        /// </summary>
        public NoaaRadarRasterSource()
        {
        }

        /// <summary>
        /// Opens the core.
        /// </summary>
        protected override void OpenCore()
        {
            // Removing first keeps a second OpenCore from subscribing the handler twice, which
            // would refresh the image and raise both events twice per update.
            NoaaRadarMonitor.RadarUpdated -= NoaaRadarMonitor_RadarUpdated;
            NoaaRadarMonitor.RadarUpdated += NoaaRadarMonitor_RadarUpdated;
            NoaaRadarMonitor.StartMonitoring();
            // Takes the image the monitor holds now, so the source can draw before the first
            // update arrives.
            cachedRadarImage = NoaaRadarMonitor.GetRadarImage();
        }

        /// <summary>
        /// Closes the core.
        /// </summary>
        protected override void CloseCore()
        {
            // Unsubscribed before disposing, so a later monitor update no longer stores a fresh
            // image into a closed source.
            NoaaRadarMonitor.RadarUpdated -= NoaaRadarMonitor_RadarUpdated;
            if (cachedRadarImage != null)
            {
                cachedRadarImage.Dispose();
                cachedRadarImage = null;
            }
        }

        /// <summary>
        /// Gets the bounding box core.
        /// </summary>
        /// <returns>The <see cref="RectangleShape"/>.</returns>
        protected override RectangleShape GetBoundingBoxCore()
        {
            // Fixed world extent the whole radar image is mapped onto; GetImageCore also uses it
            // to place requested extents inside the image.
            RectangleShape boundingBox = new RectangleShape(-127.629362239502, 50.4156133076176, -66.5269246390089, 21.6615250250325);
            return boundingBox;
        }

        /// <summary>
        /// Gets the image height core.
        /// </summary>
        /// <returns>The image height.</returns>
        protected override int GetImageHeightCore()
        {
            // Fixed nominal size reported to the base class; GetImageCore works from the cached
            // bitmap's actual dimensions instead.
            return 1600;
        }

        /// <summary>
        /// Gets the image width core.
        /// </summary>
        /// <returns>The image width.</returns>
        protected override int GetImageWidthCore()
        {
            return 3400;
        }

        /// <summary>
        /// Gets the image core.
        /// </summary>
        /// <param name="worldExtent">The world extent.</param>
        /// <param name="canvasWidth">Width of the canvas.</param>
        /// <param name="canvasHeight">Height of the canvas.</param>
        /// <returns>The <see cref="GeoImage"/>.</returns>
        protected override GeoImage GetImageCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            System.Drawing.Bitmap tempImage = null;
            try
            {
                // Only the part of the requested extent that lies inside the fixed bounds has
                // radar data.
                RectangleShape boundingBpx = GetBoundingBoxCore().GetIntersection(worldExtent);

                // Output pixels follow the intersection's share of the requested extent. With
                // worldExtent width 200, intersection width 50 and canvasWidth 800, the width is
                // ceil(50 * 800 / 200) = 200; the ceiling rounds partial pixels up.
                int tempReturnWidth = (int)System.Math.Ceiling(boundingBpx.Width * canvasWidth / worldExtent.Width);
                int tempReturnHeight = (int)System.Math.Ceiling(boundingBpx.Height * canvasHeight / worldExtent.Height);
                System.Drawing.RectangleF sourceRectangle = GetImageRectangle(cachedRadarImage.Width, cachedRadarImage.Height, boundingBpx, GetBoundingBoxCore());
                // A degenerate intersection gives a zero dimension, and a Bitmap cannot be created
                // with one, so a 1x1 placeholder is returned instead.
                if (tempReturnWidth == 0 || tempReturnHeight == 0)
                {
                    tempImage = new System.Drawing.Bitmap(1, 1);
                }
                else
                {
                    System.Drawing.Bitmap sourceBitmap = cachedRadarImage;
                    tempImage = StretchImage(sourceBitmap, sourceRectangle, tempReturnWidth, tempReturnHeight);
                }

                // The bitmap is encoded into the stream before the finally block disposes it, so
                // the returned GeoImage does not depend on tempImage.
                return new GeoImage(GetStreamFromBitmap(tempImage));
            }
            finally
            {
                if (tempImage != null)
                {
                    tempImage.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs on each monitor update. A RadarUpdating handler can set Cancel to keep the current
        /// image and suppress RadarUpdated.
        /// </summary>
        private void NoaaRadarMonitor_RadarUpdated(object sender, RadarUpdatedNoaaRadarMonitorEventArgs e)
        {
            RadarUpdatingNoaaRadarRasterSourceEventArgs noaaRadarRasterSourceEventArgs = new RadarUpdatingNoaaRadarRasterSourceEventArgs();
            OnRadarUpdating(noaaRadarRasterSourceEventArgs);
            if (!noaaRadarRasterSourceEventArgs.Cancel)
            {
                cachedRadarImage = NoaaRadarMonitor.GetRadarImage();
                OnRadarUpdated(new RadarUpdatedNoaaRadarRasterSourceEventArgs());
            }
        }

        /// <summary>
        /// Raises the <see cref="E:RadarUpdated" /> event.
        /// </summary>
        /// <param name="e">The <see cref="RadarUpdatedNoaaRadarRasterSourceEventArgs"/> instance containing the event data.</param>
        protected virtual void OnRadarUpdated(RadarUpdatedNoaaRadarRasterSourceEventArgs e)
        {
            // Copied to a local, so a handler removed on another thread between the null check and
            // the call cannot cause a null invocation.
            System.EventHandler<RadarUpdatedNoaaRadarRasterSourceEventArgs> eventHandler = radarUpdated;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:RadarUpdating" /> event.
        /// </summary>
        /// <param name="e">The <see cref="RadarUpdatingNoaaRadarRasterSourceEventArgs"/> instance containing the event data.</param>
        protected virtual void OnRadarUpdating(RadarUpdatingNoaaRadarRasterSourceEventArgs e)
        {
            System.EventHandler<RadarUpdatingNoaaRadarRasterSourceEventArgs> eventHandler = radarUpdating;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        private static System.IO.Stream GetStreamFromBitmap(System.Drawing.Bitmap bitmap)
        {
            // Rewound to the start so readers of the GeoImage begin at the PNG header rather than
            // at the end of the written data.
            System.IO.Stream stream = new System.IO.MemoryStream();
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// Converts a world rectangle into a pixel rectangle of a bitmap that spans boundingBox; Y
        /// is flipped because world Y grows upward while pixel Y grows downward. Example:
        /// boundingBox X 0..100, Y 0..50, bitmap 200x100, source upper-left (25,40) and size 50x20.
        /// That gives x = 25 * 200 / 100 = 50, y = (50 - 40) * 100 / 50 = 20, width 100 and height
        /// 40.
        /// </summary>
        private static System.Drawing.RectangleF GetImageRectangle(float bmpWidth, float bmpHeight, RectangleShape sourceRectangleInWorld, RectangleShape boundingBox)
        {
            float x = (float)((sourceRectangleInWorld.UpperLeftPoint.X - boundingBox.UpperLeftPoint.X) * bmpWidth / boundingBox.Width);
            float y = (float)((boundingBox.UpperLeftPoint.Y - sourceRectangleInWorld.UpperLeftPoint.Y) * bmpHeight / boundingBox.Height);
            float sourceWidth = (float)(sourceRectangleInWorld.Width * bmpWidth / boundingBox.Width);
            float sourceHeight = (float)(sourceRectangleInWorld.Height * bmpHeight / boundingBox.Height);
            return new System.Drawing.RectangleF(x, y, sourceWidth, sourceHeight);
        }

        private static System.Drawing.Bitmap StretchImage(System.Drawing.Bitmap sourceBitmap, System.Drawing.RectangleF sourceRectangle, int tempReturnWidth, int tempReturnHeight)
        {
            System.Drawing.Bitmap tempReturnBitmap = new System.Drawing.Bitmap(tempReturnWidth, tempReturnHeight);
            // These are the upper-left, upper-right and lower-left corners of the target; the
            // source rectangle is stretched over the whole bitmap.
            System.Drawing.PointF[] destinationPoints = new System.Drawing.PointF[]
            {
                new System.Drawing.PointF(0, 0),
                new System.Drawing.PointF(tempReturnWidth, 0),
                new System.Drawing.PointF(0, tempReturnHeight)
            };
            System.Drawing.Graphics graphics = null;
            try
            {
                graphics = System.Drawing.Graphics.FromImage(tempReturnBitmap);
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // The source rectangle is in pixels and may be fractional, so edges are resampled
                // rather than cut to whole pixels. It is stretched through a scale transform:
                // libgdiplus misscales DrawImage's source rectangle when it spans the image's full
                // width or height but not both.
                if (sourceRectangle.Width > 0 && sourceRectangle.Height > 0)
                {
                    // Scaling by target size over source size and drawing the full bitmap offset
                    // by the negated rectangle origin lays the source rectangle exactly over the
                    // target. With source (50,20,100,40) and a 200x80 target, the scale is 2 by 2
                    // and pixel (50,20) lands at the origin. When either source size is zero,
                    // nothing is drawn and the blank bitmap is returned.
                    graphics.ScaleTransform(destinationPoints[1].X / sourceRectangle.Width, destinationPoints[2].Y / sourceRectangle.Height);
                    graphics.DrawImage(sourceBitmap, -sourceRectangle.X, -sourceRectangle.Y, sourceBitmap.Width, sourceBitmap.Height);
                }
            }
            finally
            {
                if (graphics != null)
                {
                    graphics.Dispose();
                }
            }

            return tempReturnBitmap;
        }
    }
}
