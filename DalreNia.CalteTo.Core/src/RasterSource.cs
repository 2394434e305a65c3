#region Usings
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Versioning;
using System.Threading;
#endregion Usings

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Defines a source of raster data.
    /// </summary>
    [Serializable]
    public abstract class RasterSource
    {
        private EventHandler<OpeningRasterSourceEventArgs> openingRasterSourceEvent;

        private EventHandler<OpenedRasterSourceEventArgs> openedRasterSourceEvent;

        private EventHandler<ClosingRasterSourceEventArgs> closingRasterSourceEvent;

        private EventHandler<ClosedRasterSourceEventArgs> closedRasterSourceEvent;

        [Obfuscation(Exclude = true)]
        private float transparency;

        [Obfuscation(Exclude = true)]
        private float redTranslation;

        [Obfuscation(Exclude = true)]
        private float greenTranslation;

        [Obfuscation(Exclude = true)]
        private float blueTranslation;

        [Obfuscation(Exclude = true)]
        private bool isNegative;

        [Obfuscation(Exclude = true)]
        private bool isGrayscale;

        [Obfuscation(Exclude = true)]
        private bool isOpen;

        [Obfuscation(Exclude = true)]
        private Projection projection;

        /// <summary>
        /// Gets or sets the projection.
        /// </summary>
        /// <value>
        /// The projection.
        /// </value>
        public Projection Projection
        {
            get { return projection; }
            set { projection = value; }
        }

        #region Protected Abstract Methods

        /// <summary>
        /// Gets the width of the image in pixel.
        /// </summary>
        /// <returns>The width of the image in pixel.</returns>
        protected abstract int GetImageWidthCore();

        /// <summary>
        /// Gets the height of the image.
        /// </summary>
        /// <returns>The height of the image in pixel.</returns>
        protected abstract int GetImageHeightCore();

        /// <summary>
        /// Gets the bounding box of the data.
        /// </summary>
        /// <returns>The bounding box of the data.</returns>
        protected abstract RectangleShape GetBoundingBoxCore();

        /// <summary>
        /// Open a data source.
        /// </summary>
        protected abstract void OpenCore();

        protected abstract GeoImage GetImageCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight);

        #endregion Protected Abstract Methods

        #region Events

        /// <summary>
        /// Occurs when [opening raster source].
        /// </summary>
        public event EventHandler<OpeningRasterSourceEventArgs> OpeningRasterSource
        {
            add
            {
                // The add and remove accessors retry with Interlocked.CompareExchange until no
                // other thread has changed the delegate in between, so concurrent subscriptions
                // are never lost without taking a lock.
                EventHandler<OpeningRasterSourceEventArgs> handler = this.openingRasterSourceEvent;
                EventHandler<OpeningRasterSourceEventArgs> assumed;
                do
                {
                    assumed = handler;
                    EventHandler<OpeningRasterSourceEventArgs> combined = (EventHandler<OpeningRasterSourceEventArgs>)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref openingRasterSourceEvent, combined, assumed);
                } while (!(object.ReferenceEquals(handler, assumed)));
            }
            remove
            {
                EventHandler<OpeningRasterSourceEventArgs> handler = this.openingRasterSourceEvent;
                EventHandler<OpeningRasterSourceEventArgs> assumed;
                do
                {
                    assumed = handler;
                    EventHandler<OpeningRasterSourceEventArgs> removed = (EventHandler<OpeningRasterSourceEventArgs>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref openingRasterSourceEvent, removed, assumed);
                } while (!(object.ReferenceEquals(handler, assumed)));
            }
        }

        /// <summary>
        /// Occurs when [opened raster source].
        /// </summary>
        public event EventHandler<OpenedRasterSourceEventArgs> OpenedRasterSource
        {
            add
            {
                EventHandler<OpenedRasterSourceEventArgs> handler = this.openedRasterSourceEvent;
                EventHandler<OpenedRasterSourceEventArgs> assumed;
                do
                {
                    assumed = handler;
                    EventHandler<OpenedRasterSourceEventArgs> combined = (EventHandler<OpenedRasterSourceEventArgs>)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref openedRasterSourceEvent, combined, assumed);
                } while (!(object.ReferenceEquals(handler, assumed)));
            }
            remove
            {
                EventHandler<OpenedRasterSourceEventArgs> handler = this.openedRasterSourceEvent;
                EventHandler<OpenedRasterSourceEventArgs> assumed;
                do
                {
                    assumed = handler;
                    EventHandler<OpenedRasterSourceEventArgs> removed = (EventHandler<OpenedRasterSourceEventArgs>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref openedRasterSourceEvent, removed, assumed);
                } while (!(object.ReferenceEquals(handler, assumed)));
            }
        }

        /// <summary>
        /// Occurs when [closing raster source].
        /// </summary>
        public event EventHandler<ClosingRasterSourceEventArgs> ClosingRasterSource
        {
            add
            {
                EventHandler<ClosingRasterSourceEventArgs> handler = this.closingRasterSourceEvent;
                EventHandler<ClosingRasterSourceEventArgs> assumed;
                do
                {
                    assumed = handler;
                    EventHandler<ClosingRasterSourceEventArgs> combined = (EventHandler<ClosingRasterSourceEventArgs>)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref closingRasterSourceEvent, combined, assumed);
                } while (!(object.ReferenceEquals(handler, assumed)));
            }
            remove
            {
                EventHandler<ClosingRasterSourceEventArgs> handler = this.closingRasterSourceEvent;
                EventHandler<ClosingRasterSourceEventArgs> assumed;
                do
                {
                    assumed = handler;
                    EventHandler<ClosingRasterSourceEventArgs> removed = (EventHandler<ClosingRasterSourceEventArgs>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref closingRasterSourceEvent, removed, assumed);
                } while (!(object.ReferenceEquals(handler, assumed)));
            }
        }

        /// <summary>
        /// Occurs when [closed raster source].
        /// </summary>
        public event EventHandler<ClosedRasterSourceEventArgs> ClosedRasterSource
        {
            add
            {
                EventHandler<ClosedRasterSourceEventArgs> handler = this.closedRasterSourceEvent;
                EventHandler<ClosedRasterSourceEventArgs> assumed;
                do
                {
                    assumed = handler;
                    EventHandler<ClosedRasterSourceEventArgs> combined = (EventHandler<ClosedRasterSourceEventArgs>)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref closedRasterSourceEvent, combined, assumed);
                } while (!(object.ReferenceEquals(handler, assumed)));
            }
            remove
            {
                EventHandler<ClosedRasterSourceEventArgs> handler = this.closedRasterSourceEvent;
                EventHandler<ClosedRasterSourceEventArgs> assumed;
                do
                {
                    assumed = handler;
                    EventHandler<ClosedRasterSourceEventArgs> removed = (EventHandler<ClosedRasterSourceEventArgs>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref closedRasterSourceEvent, removed, assumed);
                } while (!(object.ReferenceEquals(handler, assumed)));
            }
        }

        #endregion Events

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RasterSource"/> class.
        /// </summary>
        protected RasterSource()
        {
            // Starts fully opaque, so a new source applies no colour adjustment until a property
            // is changed.
            transparency = 255;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the transparency. The transparency ranges from 0 to 255, where 0 means fully transparent and 255 means no transparency.
        /// </summary>
        /// <value>The transparency.</value>
        public float Transparency
        {
            get
            {
                return transparency;
            }

            set
            {
                // Out-of-range values are clamped rather than rejected, so the value always stays
                // within 0 to 255.
                if (value > 255)
                {
                    transparency = 255;
                }
                else if (value < 0)
                {
                    transparency = 0;
                }
                else
                {
                    transparency = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the blue translation. Translaton is added to pixel values. Positive numbers result in lighter images while negative numbers generate darker images.  Accepts values from -255 to 255.
        /// </summary>
        /// <value>The blue translation.</value>
        public float BlueTranslation
        {
            get
            {
                return blueTranslation;
            }

            set
            {
                // Clamped to -255..255; TranslateImage divides by 255, so the colour-matrix offset
                // stays within -1..1.
                if (value > 255)
                {
                    blueTranslation = 255;
                }
                else if (value < -255)
                {
                    blueTranslation = -255;
                }
                else
                {
                    blueTranslation = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the red translation. Translaton is added to pixel values. Positive numbers result in lighter images while negative numbers generate darker images.  Accepts values from -255 to 255.
        /// </summary>
        /// <value>The red translation.</value>
        public float RedTranslation
        {
            get
            {
                return redTranslation;
            }

            set
            {
                if (value > 255)
                {
                    redTranslation = 255;
                }
                else if (value < -255)
                {
                    redTranslation = -255;
                }
                else
                {
                    redTranslation = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the green translation. Translaton is added to pixel values. Positive numbers result in lighter images while negative numbers generate darker images.  Accepts values from -255 to 255.
        /// </summary>
        /// <value>The green translation.</value>
        public float GreenTranslation
        {
            get
            {
                return greenTranslation;
            }

            set
            {
                if (value > 255)
                {
                    greenTranslation = 255;
                }
                else if (value < -255)
                {
                    greenTranslation = -255;
                }
                else
                {
                    greenTranslation = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the image is negative.
        /// </summary>
        /// <value><c>true</c> if this instance is negative; otherwise, <c>false</c>.</value>
        public bool IsNegative
        {
            get { return isNegative; }
            set { isNegative = value; }
        }

        /// <summary>
        /// Gets or sets whether the image is grayscale.
        /// </summary>
        /// <value><c>true</c> if this instance is grayscale; otherwise, <c>false</c>.</value>
        public bool IsGrayscale
        {
            get { return isGrayscale; }
            set { isGrayscale = value; }
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Called when [opening raster source].
        /// </summary>
        /// <param name="e">The <see cref="DalreNia.CalteTo.Core.OpeningRasterSourceEventArgs"/> instance containing the event data.</param>
        protected virtual void OnOpeningRasterSource(OpeningRasterSourceEventArgs e)
        {
            if (openingRasterSourceEvent != null) openingRasterSourceEvent(this, e);
        }

        /// <summary>
        /// Called when [opened raster source].
        /// </summary>
        /// <param name="e">The <see cref="DalreNia.CalteTo.Core.OpenedRasterSourceEventArgs"/> instance containing the event data.</param>
        protected virtual void OnOpenedRasterSource(OpenedRasterSourceEventArgs e)
        {
            if (openedRasterSourceEvent != null) openedRasterSourceEvent(this, e);
        }

        /// <summary>
        /// Called when [closing raster source].
        /// </summary>
        /// <param name="e">The <see cref="DalreNia.CalteTo.Core.ClosingRasterSourceEventArgs"/> instance containing the event data.</param>
        protected virtual void OnClosingRasterSource(ClosingRasterSourceEventArgs e)
        {
            if (closingRasterSourceEvent != null) closingRasterSourceEvent(this, e);
        }

        /// <summary>
        /// Called when [closed raster source].
        /// </summary>
        /// <param name="e">The <see cref="DalreNia.CalteTo.Core.ClosedRasterSourceEventArgs"/> instance containing the event data.</param>
        protected virtual void OnClosedRasterSource(ClosedRasterSourceEventArgs e)
        {
            if (closedRasterSourceEvent != null) closedRasterSourceEvent(this, e);
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Create a deep copy of itself.
        /// </summary>
        /// <returns>The instance of <see cref="RasterSource"/>.</returns>
        public RasterSource CloneDeep()
        {
            // Deep cloning is refused while the source is open, because open state such as loaded
            // image handles is not meant to be carried through serialization.
            Validators.CheckIsOpenedWhenCloneDeep(isOpen);

            return CloneDeepCore();
        }

        /// <summary>
        /// Create a deep copy of itself.
        /// </summary>
        /// <returns>The instance of <see cref="RasterSource"/>.</returns>
        protected virtual RasterSource CloneDeepCore()
        {
            Validators.CheckIsOpenedWhenCloneDeep(isOpen);
            // The copy is made by a binary serialization round trip, so every field of a subclass
            // must be serializable or be excluded from it.
            return (RasterSource)SerializeCloneDeep(this);
        }

        /// <summary>
        /// Gets the world file.
        /// </summary>
        /// <returns>the content of the world file.</returns>
        public string GetWorldFileText()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);

            return GenerateWorldFileText(GetBoundingBox(), GetImageWidth(), GetImageHeight());
        }

        /// <summary>
        /// Generates the world file text.
        /// </summary>
        /// <param name="worldExtent">The world extent.</param>
        /// <param name="imageWidth">The width of the image.</param>
        /// <param name="imageHeight">The height of the image.</param>
        /// <returns>The World file text corresponding to the extent of the world and the size of the image.</returns>
        public static string GenerateWorldFileText(RectangleShape worldExtent, int imageWidth, int imageHeight)
        {
            Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");
            Validators.CheckParameterIsValid(worldExtent, "worldExtent");
            Validators.CheckIfInputValueIsBiggerThan(imageWidth, "imageWidth", 0d, RangeCheckingInclusion.ExcludeValue);
            Validators.CheckIfInputValueIsBiggerThan(imageHeight, "imageHeight", 0d, RangeCheckingInclusion.ExcludeValue);

            string worldFileText = string.Empty;

            // Six-line world file: pixel width, two rotation terms fixed at zero, pixel height,
            // then the upper-left X and Y. For example, a 1000-unit-wide extent over 500 pixels
            // gives 2 on the first line.
            worldFileText += Convert.ToDouble(worldExtent.Width / imageWidth).ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
            worldFileText += @"0.000" + Environment.NewLine;
            worldFileText += @"0.000" + Environment.NewLine;
            // Extent height is positive, so the fourth line is negated because Y decreases as
            // pixel rows increase.
            worldFileText += (-Convert.ToDouble(worldExtent.Height / imageHeight)).ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
            worldFileText += worldExtent.UpperLeftPoint.X.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
            worldFileText += worldExtent.UpperLeftPoint.Y.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;

            return worldFileText;
        }

        /// <summary>
        /// Gets the width of the image in pixel.
        /// </summary>
        /// <returns>The width of the image in pixel.</returns>
        public int GetImageWidth()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            return GetImageWidthCore();
        }

        /// <summary>
        /// Gets the height of the image.
        /// </summary>
        /// <returns>The height of the image in pixel.</returns>
        public int GetImageHeight()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            return GetImageHeightCore();
        }

        /// <summary>
        /// Gets the horizontal resolution for each cell.
        /// </summary>
        /// <returns>The horizontal resolution for each cell.</returns>
        public float GetHorizontalResolution()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);

            RectangleShape worldExtent = GetBoundingBox();
            // Math.Abs keeps the horizontal cell size positive whatever the sign of the extent
            // width.
            return Convert.ToSingle(Math.Abs(worldExtent.Width / GetImageWidth()));
        }

        /// <summary>
        /// Gets the vertical resolution for each cell.
        /// </summary>
        /// <returns>The vertical resolution for each cell.</returns>
        public float GetVerticalResolution()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);

            RectangleShape worldExtent = GetBoundingBox();
            // The vertical resolution is returned negated, following the world-file convention
            // that Y decreases as pixel rows increase.
            return -Convert.ToSingle(worldExtent.Height / GetImageHeight());
        }

        /// <summary>
        /// Gets the bounding box of the data file.
        /// </summary>
        /// <returns>A <see cref="RectangleShape"/> that represents the bounding box of the current data file.</returns>
        public RectangleShape GetBoundingBox()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            RectangleShape boundingbox = GetBoundingBoxCore();
            // With a projection set, the bounding box is reported in the external projection,
            // while GetBoundingBoxCore stays in the file's own coordinates.
            if (projection != null)
            {
                boundingbox = projection.ConvertToExternalProjection(boundingbox);
            }
            return boundingbox;
        }

        /// <summary>
        /// Gets whether the raster source has be open.
        /// </summary>
        public bool IsOpen
        {
            get { return isOpen; }
        }

        /// <summary>
        /// Determines whether the raster data has projection information.
        /// </summary>
        /// <value>
        /// <c>true</c> if [has projection text]; otherwise, <c>false</c>.
        /// </value>
        public bool HasProjectionText
        {
            get
            {
                Validators.CheckRasterSourceIsOpen(IsOpen);

                return HasProjectionTextCore;
            }
        }

        /// <summary>
        /// Determines whether the raster source has projection text in its core implementation.
        /// </summary>
        protected virtual bool HasProjectionTextCore
        {
            get
            {
                Validators.CheckRasterSourceIsOpen(IsOpen);

                return false;
            }
        }

        /// <summary>
        /// Gets the projection string.
        /// </summary>
        /// <returns>The projection string.</returns>
        public string GetProjectionText()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            Validators.CheckRasterSourceHasProjectionText(HasProjectionText);
            return GetProjectionTextCore();
        }

        /// <summary>
        /// Returns the core implementation of a projection string.
        /// </summary>
        /// <returns>The projection string.</returns>
        protected virtual string GetProjectionTextCore()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);

            throw new InvalidOperationException(ExceptionDescription.RasterSourceNotContainsProjectionInformation);
        }

        /// <summary>
        /// Open the data source.
        /// </summary>
        public void Open()
        {
            if (!isOpen)
            {
                OnOpeningRasterSource(new OpeningRasterSourceEventArgs());

                // isOpen is set before OpenCore runs, because subclass code reached from OpenCore
                // calls checks that require the source to be open.
                isOpen = true;

                OpenCore();

                // The projection is opened after the data, so a failure in OpenCore leaves it
                // unopened; isOpen is nevertheless already true at that point.
                if (projection != null)
                    projection.Open();

                OnOpenedRasterSource(new OpenedRasterSourceEventArgs());
            }
        }

        /// <summary>
        /// Close the raster source.
        /// </summary>
        public void Close()
        {
            if (isOpen)
            {
                this.OnClosingRasterSource(new ClosingRasterSourceEventArgs());

                CloseCore();
                // isOpen is cleared only after CloseCore returns, so CloseCore can still use
                // members that require an open source.
                isOpen = false;

                this.OnClosedRasterSource(new ClosedRasterSourceEventArgs());
            }
        }

        /// <summary>
        /// Close the data source.
        /// </summary>
        protected virtual void CloseCore()
        {
        }

        /// <summary>
        /// Gets the image for the specified world extent and canvas size.
        /// </summary>
        /// <param name="worldExtent">The region in world coordinates to be rendered.</param>
        /// <param name="canvasWidth">the width of the canvas</param>
        /// <param name="canvasHeight">the height of the canvas</param>
        /// <returns>The GeoImage.</returns>
        public GeoImage GetImage(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");
            Validators.CheckParameterIsValid(worldExtent, "worldExtent");
            Validators.CheckIfInputValueIsBiggerThan(canvasWidth, "canvasWidth", 0d, RangeCheckingInclusion.ExcludeValue);
            Validators.CheckIfInputValueIsBiggerThan(canvasHeight, "canvasHeight", 0d, RangeCheckingInclusion.ExcludeValue);
            Validators.CheckRasterSourceIsOpen(IsOpen);

            GeoImage image;
            if (this.Projection != null)
            {
                // Opened on every call because the projection can be assigned after the source was
                // opened.
                this.Projection.Open();

                RectangleShape internalWorldExtent = worldExtent;
                RectangleShape convertedWorldExtent = this.Projection.ConvertToInternalProjection(internalWorldExtent);

                // The requested area is converted into the raster's native coordinates and clipped
                // to the data, so only the overlapping part is read.
                RectangleShape rasterSourceExtent = GetBoundingBoxCore();
                RectangleShape intersectExtent = rasterSourceExtent.GetIntersection(convertedWorldExtent);

                RectangleShape convertedIntersectExtent = this.Projection.ConvertToExternalProjection(intersectExtent);

                // Output pixel size in external units, for example a 1000-unit-wide extent on a
                // 500-pixel canvas gives 2 units per pixel.
                double horizontalResolution = internalWorldExtent.Width / canvasWidth;
                double verticalResolution = internalWorldExtent.Height / canvasHeight;

                // The native read size is chosen so the clipped area keeps the canvas resolution
                // once it is converted back to external units.
                int internalImageWidth = (int)(convertedIntersectExtent.Width / horizontalResolution);
                int internalImageHeight = (int)(convertedIntersectExtent.Height / verticalResolution);

                // A clip smaller than one output pixel yields no image, so callers must handle a
                // null return.
                if (internalImageWidth == 0 || internalImageHeight == 0)
                    return null;

                image = GetImageCore(intersectExtent, internalImageWidth, internalImageHeight);
                int imageWidth = image.GetWidth();
                int imageHeight = image.GetHeight();

                RasterProjectionResult projectResult = this.Projection.ConvertToExternalProjection(image, intersectExtent);

                // After reprojection the extent may be a different size, so the image is rescaled
                // to match the canvas resolution; Ceiling avoids dropping a partial pixel.
                int convertedImageWidth = (int)Math.Ceiling(projectResult.ImageExtent.Width / horizontalResolution);
                int convertedImageHeight = (int)Math.Ceiling(projectResult.ImageExtent.Height / verticalResolution);

                if (Math.Abs(convertedImageWidth - imageWidth) > 0 || Math.Abs(convertedImageHeight - imageHeight) > 0)
                {
                    Bitmap zoomedImage = null;
                    Graphics zoomedGraphics = null;
                    Bitmap convertedImageBitmap = new Bitmap(projectResult.Image.GetImageStream(new GdiPlusGeoCanvas()));

                    MemoryStream stream = null;
                    try
                    {
                        zoomedImage = new Bitmap(convertedImageWidth, convertedImageHeight);
                        zoomedGraphics = Graphics.FromImage(zoomedImage);

                        zoomedGraphics.DrawImage(convertedImageBitmap, 0, 0, convertedImageWidth, convertedImageHeight);
                        stream = new MemoryStream();
                        zoomedImage.Save(stream, ImageFormat.Png);
                    }
                    finally
                    {
                        convertedImageBitmap.Dispose();

                        if (zoomedGraphics != null)
                            zoomedGraphics.Dispose();

                        if (zoomedImage != null)
                            zoomedImage.Dispose();
                    }

                    if (stream != null)
                    {
                        // The old image is disposed only when the rescaled stream exists, so a
                        // failed redraw keeps the unscaled result.
                        projectResult.Image.Dispose();
                        projectResult.Image = new GeoImage(stream);
                    }
                }

                Bitmap bitmap = null;
                Graphics graphics = null;
                MemoryStream memoryStream = null;

                try
                {
                    memoryStream = new MemoryStream();

                    bitmap = new Bitmap(canvasWidth, canvasHeight);
                    graphics = Graphics.FromImage(bitmap);

                    // Pixel offset of the reprojected image inside the canvas. Y is measured
                    // downward from the top, which is why the subtraction is reversed for Y.
                    float x = (float)((projectResult.ImageExtent.UpperLeftPoint.X - internalWorldExtent.UpperLeftPoint.X) / horizontalResolution);
                    float y = (float)((internalWorldExtent.UpperLeftPoint.Y - projectResult.ImageExtent.UpperLeftPoint.Y) / verticalResolution);

                    using (Bitmap convertedImage = new Bitmap(projectResult.Image.GetImageStream(new GdiPlusGeoCanvas())))
                    {
                        // Drawn one pixel larger in each direction, so rounding does not leave gaps
                        // between adjacent tiles.
                        graphics.DrawImage(convertedImage, x, y, convertedImage.Width + 1, convertedImage.Height + 1);
                    }
                    bitmap.Save(memoryStream, ImageFormat.Png);
                }
                finally
                {
                    if (graphics != null)
                        graphics.Dispose();

                    if (bitmap != null)
                        bitmap.Dispose();
                }

                image = new GeoImage(memoryStream);
            }
            else
            {
                image = GetImageCore(worldExtent, canvasWidth, canvasHeight);
            }

            // Runs only when an adjustment is active, so unadjusted images pass through without
            // being re-encoded.
            if (transparency != 255 || redTranslation != 0 || blueTranslation != 0 || greenTranslation != 0 || isGrayscale || isNegative)
            {
                // A zero-size image cannot be turned into a Bitmap, so it is returned unchanged.
                if (image.GetWidth() != 0 && image.GetHeight() != 0)
                {
                    Graphics graphics = null;
                    Bitmap currentBitmap = null;
                    Bitmap bitmap = null;
                    Stream stream = null;
                    ImageAttributes imageAttribute = null;
                    try
                    {
                        imageAttribute = GetImageAttributes();

                        GdiPlusGeoCanvas canvas = new GdiPlusGeoCanvas();

                        // Locked because the same GeoImage instance may be read by other threads
                        // while its stream is being produced.
                        lock (image)
                        {
                            stream = image.GetImageStream(canvas);
                            currentBitmap = new Bitmap(stream);
                        }                        

                        bitmap = new Bitmap(currentBitmap.Width, currentBitmap.Height);
                        graphics = Graphics.FromImage(bitmap);
                        Rectangle destRect = new Rectangle(0, 0, currentBitmap.Width, currentBitmap.Height);
                        graphics.DrawImage(currentBitmap, destRect, 0, 0, currentBitmap.Width, currentBitmap.Height, GraphicsUnit.Pixel, imageAttribute);

                        Stream memoryStream = new MemoryStream();
                        bitmap.Save(memoryStream, ImageFormat.Png);
                        // Rewound so GeoImage reads the PNG from the start.
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        image = new GeoImage(memoryStream);
                    }
                    finally
                    {
                        if (currentBitmap != null)
                        {
                            currentBitmap.Dispose();
                        }

                        if (graphics != null)
                        {
                            graphics.Dispose();
                        }

                        if (stream != null)
                        {
                            stream.Dispose();
                        }

                        if (imageAttribute != null)
                        {
                            imageAttribute.Dispose();
                        }

                        if (bitmap != null)
                        {
                            bitmap.Dispose();
                        }
                    }
                }
            }

            return image;
        }

        #endregion Public Methods

        #region Private Methods

        private ImageAttributes GetImageAttributes()
        {
            ImageAttributes imageAttributes = new ImageAttributes();

            // Only one effect is applied, in the order grayscale, then negative, then colour
            // translation. Grayscale and negative still carry transparency in their own matrices,
            // but colour translations are ignored when either is set.
            if (IsGrayscale)
            {
                imageAttributes = GrayScaleImage();
            }
            else if (IsNegative)
            {
                imageAttributes = NegativeImage();
            }
            else if (Transparency != 255 || RedTranslation != 0 || GreenTranslation != 0 || BlueTranslation != 0)
            {
                imageAttributes = TranslateImage();
            }

            return imageAttributes;
        }

        private ImageAttributes TranslateImage()
        {
            float red = redTranslation / 255;
            float green = greenTranslation / 255;
            float blue = blueTranslation / 255;

            float alpha = transparency / 255;

            // In GDI+ the fifth row of the matrix adds offsets, so a red translation of 51 shifts
            // red by 0.2 of full scale; the fourth diagonal entry scales alpha.
            float[][] colorMatrixElements = {   new float[] {1, 0, 0, 0, 0},
                                                new float[] {0, 1, 0, 0, 0},
                                                new float[] {0, 0, 1, 0, 0},
                                                new float[] {0,0,0,alpha,0},
                                                new float[] {red, green, blue, 0, 1}};

            ColorMatrix colorMatrix = new ColorMatrix(colorMatrixElements);

            ImageAttributes imageAttr = new ImageAttributes();
            imageAttr.SetColorMatrix(colorMatrix);

            return imageAttr;
        }

        private ImageAttributes NegativeImage()
        {
            float alpha = transparency / 255;

            // Here colour channels are negated and offset by one; alpha is still scaled by
            // transparency.
            float[][] colorMatrixElements = {   new float[] {-1, 0, 0, 0, 0},
                                                new float[] {0, -1, 0, 0, 0},
                                                new float[] {0, 0, -1, 0, 0},
                                                new float[] {0,0,0,alpha,0},
                                                new float[] {1,1,1,0,1}};

            ColorMatrix colorMatrix = new ColorMatrix(colorMatrixElements);

            ImageAttributes imageAttr = new ImageAttributes();
            imageAttr.SetColorMatrix(colorMatrix);

            return imageAttr;
        }

        private ImageAttributes GrayScaleImage()
        {
            float alpha = transparency / 255;

            // Luma weights 0.299, 0.587 and 0.114 sum to 1, and each row feeds all three outputs,
            // so R, G and B become equal and white stays white.
            float[][] colorMatrixElements = {   new float[] {.299f, .299f, .299f, 0, 0},
                                                new float[] {.587f, .587f, .587f, 0, 0},
                                                new float[] {.114f, .114f, .114f, 0, 0},
                                                new float[] {0,0,0,alpha,0},
                                                new float[] {0,    0,      0,       0, 1}};

            ColorMatrix colorMatrix = new ColorMatrix(colorMatrixElements);

            ImageAttributes imageAttr = new ImageAttributes();
            imageAttr.SetColorMatrix(colorMatrix);

            return imageAttr;
        }

        private static object SerializeCloneDeep(object instance)
        {
            MemoryStream stream = new MemoryStream();
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, instance);
            stream.Seek(0, SeekOrigin.Begin);
            return formatter.Deserialize(stream);
        }
        #endregion Private Methods
    }
}
