using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// An input image source that uses system's Gdi+ functions to load and draw images.
    /// The supported file formats are those file formats supported by Gdi+,
    /// which are: PNG, BMP, TIFF, JPG and GIF.
    /// </summary>
    [Serializable]
    public class GdiPlusRasterSource : RasterSource
    {
        #region Private Fields

        /// <summary>
        /// The class keeps the whole decoded image in bufferBitmap while open and crops and
        /// stretches from it on every request. The image's world extent is derived once, in
        /// OpenCore.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private const int smallestSizeForTemplate = 400;

        [Obfuscation(Exclude = true)]
        private Bitmap bufferBitmap;

        [Obfuscation(Exclude = true)]
        private RectangleShape imageExtent;

        [Obfuscation(Exclude = true)]
        private String fileName;

        [Obfuscation(Exclude = true)]
        private WorldFile worldFile;

        [Obfuscation(Exclude = true)]
        private String worldFilePathFilename;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Empty constructor need for serialization
        /// </summary>
        public GdiPlusRasterSource() : this(string.Empty) { }

        /// <summary>
        /// Initialize this with the given image; the world file is looked up beside the image.
        /// </summary>
        /// <param name="imagePathFilename"></param>
        public GdiPlusRasterSource(string imagePathFilename)
            : this(imagePathFilename, string.Empty)
        { }

        /// <summary>
        /// Initialize this with the given image.  This is a world file aware raster image,
        /// so the initial render is calculated when the world file is read.
        /// </summary>
        /// <param name="imagePathFilename">The raster image file that has been rendered</param>
        /// <param name="worldfilePathFilename">The filename of the worldfile that defines the image.
        /// If the worldfile will always live in the same directory as the raster image and will
        /// have the same base name with an altered extention then this value can be set to null
        /// </param>
        public GdiPlusRasterSource(string imagePathFilename, string worldfilePathFilename)
        {
            // The constructor only stores paths. Nothing is read until OpenCore, so a missing file
            // surfaces on open, not here.
            fileName = imagePathFilename;
            this.worldFilePathFilename = worldfilePathFilename;
        }

        /// <summary>
        /// Initialize this with the given image.  This is a simple image, without world file, so
        /// the initial render is calculated when this image is supplied
        /// </summary>
        /// <param name="imagePathFilename">The raster image file that has been rendered</param>
        /// <param name="imageExtent">The image extent of the returning image</param>
        public GdiPlusRasterSource(string imagePathFilename, RectangleShape imageExtent)
        {
            this.fileName = imagePathFilename;
            // An extent given here takes precedence over any world file on disk; OpenCore then
            // builds the world file from this extent and the bitmap size.
            this.imageExtent = imageExtent;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Inverse the color of the image
        /// </summary>
        public bool IsNegative
        {
            get { return base.IsNegative; }
            set { base.IsNegative = value; }
        }

        /// <summary>
        /// Make the image gray scale
        /// </summary>
        public bool IsGrayscale
        {
            get { return base.IsGrayscale; }
            set { base.IsGrayscale = value; }
        }

        /// <summary>
        /// Gets the raster file's filename.
        /// </summary>
        /// <remarks>If the readed file is not exists then return an empty string.</remarks>
        public string FileName
        {
            get
            {
                // The result is empty whenever the stored path is not an existing file. That
                // includes a name taken from a stream supplied by a StreamLoading handler.
                if (File.Exists(fileName))
                {
                    return Path.GetFileName(fileName);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the raster file's path.
        /// </summary>
        public string FilePath
        {
            get { return Path.GetDirectoryName(fileName); }
        }

        /// <summary>
        /// Gets or sets the raster file's path and filename.
        /// </summary>
        public string PathFilename
        {
            get { return fileName; }
            set
            {
                // The extension is validated before the field changes, so an unsupported extension
                // throws and leaves the previous path in place.
                string extension = Path.GetExtension(value);
                Validators.CheckFileIsSupportedByCommonImageSources(extension);
                fileName = value;
            }
        }

        public event EventHandler<StreamLoadingEventArgs> StreamLoading;

        #endregion Public Properties

        #region Protected Methods

        protected virtual void OnStreamLoading(StreamLoadingEventArgs e)
        {
            // Copying the delegate to a local means a handler that unsubscribes between the null
            // check and the call cannot cause a null call.
            EventHandler<StreamLoadingEventArgs> handler = StreamLoading;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected override int GetImageWidthCore()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            return bufferBitmap.Width;
        }

        protected override int GetImageHeightCore()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            return bufferBitmap.Height;
        }

        /// <summary>
        /// Load a World File from disk
        /// </summary>
        /// <param name="worldFilePath">World File's path and filename</param>
        /// <returns></returns>
        private static WorldFile LoadWorldFileFromFile(string worldFilePath)
        {
            WorldFile worldFile = null;
            Stream stream = null;

            try
            {
                stream = new FileStream(worldFilePath, FileMode.Open, FileAccess.Read);
                worldFile = LoadWorldFileFromStream(stream);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
                stream = null;
            }

            return worldFile;
        }

        /// <summary>
        /// Load a World File from a stream
        /// </summary>
        /// <param name="stream">Stream that has World File's context </param>
        /// <returns></returns>
        private static WorldFile LoadWorldFileFromStream(Stream stream)
        {
            WorldFile worldFile = null;
            StreamReader streamReader = null;

            try
            {
                streamReader = new StreamReader(stream);

                string line = streamReader.ReadToEnd();

                worldFile = new WorldFile(line);
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                }
            }

            return worldFile;
        }

        protected override void OpenCore()
        {
            Bitmap bmp = null;

            // The image is loaded before the world file because the extent-based world file and
            // GetImageExtent both need the bitmap size. A handler may supply AlternateStream
            // instead of the file.
            StreamLoadingEventArgs imageLoadingArgs = new StreamLoadingEventArgs(fileName, "Image File");
            OnStreamLoading(imageLoadingArgs);
            if (imageLoadingArgs.AlternateStream == null)
            {
                //Make sure there's an image file here
                Validators.CheckFileIsExist(fileName);
                Validators.CheckFileIsSupportedByCommonImageSources(Path.GetExtension(fileName));
                try
                {
                    try
                    {
                        // The fast loader is tried first; only an InvalidOperationException falls
                        // back to the plain GDI+ Bitmap constructor. Any other exception
                        // propagates.
                        bufferBitmap = UnsafeHelper.FastLoadImageFromFile(fileName);
                    }
                    catch (InvalidOperationException)
                    {
                        bufferBitmap = new Bitmap(fileName);
                    }
                }
                finally
                {
                    if (bmp != null)
                    {
                        bmp.Dispose();
                    }
                }
            }
            else
            {
                bufferBitmap = new Bitmap(imageLoadingArgs.AlternateStream);
                // From here on, fileName is the stream's name, so the world-file event and the
                // derived world-file path use that name.
                fileName = imageLoadingArgs.AlternateStreamName;
            }


            StreamLoadingEventArgs worldFileLoadingArgs = new StreamLoadingEventArgs(fileName, "World File");
            OnStreamLoading(worldFileLoadingArgs);
            if (worldFileLoadingArgs.AlternateStream != null)
            {
                // A handler may pass a stream it has already read, so a seekable stream is rewound
                // before parsing. A non-seekable one is read from its current position.
                if (worldFileLoadingArgs.AlternateStream.CanSeek)
                {
                    worldFileLoadingArgs.AlternateStream.Seek(0, SeekOrigin.Begin);
                }
                worldFile = LoadWorldFileFromStream(worldFileLoadingArgs.AlternateStream);
            }
            else if (imageExtent != null)
            {
                worldFile = new WorldFile(imageExtent, bufferBitmap.Width, bufferBitmap.Height);
            }
            else
            {
                //Compute worldfile name and path/filename from imageFile's path and filename if not already set
                if (String.IsNullOrEmpty(worldFilePathFilename))
                {
                    // Drops the second-to-last character and appends "w": "map.tif" becomes
                    // "map.tfw" and "a.png" becomes "a.pgw". This matches the usual convention
                    // only for three-letter extensions.
                    worldFilePathFilename = fileName.Remove(fileName.Length - 2, 1) + "w";
                }
                //Make sure there's a worldfile here
                Validators.CheckFileIsExist(worldFilePathFilename);

                worldFile = LoadWorldFileFromFile(worldFilePathFilename);
            }

            //Calculate the image extent
            imageExtent = GetImageExtent();
        }

        protected override void CloseCore()
        {
            // Closing an unopened source, or closing twice, does nothing; the field is nulled so a
            // later close cannot dispose the bitmap again.
            if (IsOpen && bufferBitmap != null)
            {
                bufferBitmap.Dispose();
                bufferBitmap = null;
            }
        }

        protected override GeoImage GetImageCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");
            Validators.CheckParameterIsValid(worldExtent, "worldExtent");
            Validators.CheckIfInputValueIsBiggerThan(canvasWidth, "canvasWidth", 0.0, RangeCheckingInclusion.ExcludeValue);
            Validators.CheckIfInputValueIsBiggerThan(canvasHeight, "canvasHeight", 0.0, RangeCheckingInclusion.ExcludeValue);

            Bitmap bitmapCropped = null;

            try
            {
                //Determine the image's intersection with the requested worldExtent
                RectangleShape intersectionRect = imageExtent.GetIntersection(worldExtent);
                // Ceiling keeps a partial pixel of coverage drawn. Example: intersection width 50,
                // canvas 256, request width 100 gives ceil(128.0) = 128 pixels.
                var actualWidth = (int)Math.Ceiling(intersectionRect.Width * canvasWidth / worldExtent.Width);
                var actualHeight = (int)Math.Ceiling(intersectionRect.Height * canvasHeight / worldExtent.Height);
                //Rectangle of the image to be used
                Rectangle sourceRectangleInImage = GetImageRectangle(bufferBitmap.Width, bufferBitmap.Height, intersectionRect, imageExtent);
                //Copy that region of the original to a new bitmap
                Bitmap bitmapToStretch;
                // A zero size occurs when the image barely touches the request. A 1x1 bitmap
                // stands in because GDI+ cannot create a bitmap with a zero dimension.
                if (actualWidth == 0 || actualHeight == 0)
                {
                    bitmapCropped = new Bitmap(1, 1);
                }
                else
                {
                    bitmapToStretch = bufferBitmap;
                    bitmapCropped = StretchImage(bitmapToStretch, sourceRectangleInImage, actualWidth, actualHeight);
                }

                // The crop is encoded as PNG into a memory stream before the finally block
                // disposes it. The GeoImage then owns only the stream.
                Stream imgStream = GetStreamFromBitmap(bitmapCropped);
                return new GeoImage(imgStream);
            }
            finally
            {
                if (bitmapCropped != null)
                {
                    bitmapCropped.Dispose();
                }
            }
        }

        private static Stream GetStreamFromBitmap(Bitmap bitmap)
        {
            Stream stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Png);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        protected override RectangleShape GetBoundingBoxCore()
        {
            // This reads the bitmap size, so it requires an open source.
            return worldFile.GetBoundingBox(GetImageWidthCore(), GetImageHeightCore());
        }

        #endregion Protected Methods

        #region Private Static Methods

        /// <summary>
        /// Get the source image region corresponding to the given extent
        /// </summary>
        /// <param name="bmpWidth"></param>
        /// <param name="bmpHeight"></param>
        /// <param name="sourceRectangleInWorld"></param>
        /// <param name="boundingBox"></param>
        /// <returns></returns>
        private static Rectangle GetImageRectangle(int bmpWidth, int bmpHeight, RectangleShape sourceRectangleInWorld, RectangleShape boundingBox)
        {
            // Converts world to pixel coordinates; Y is flipped because pixel rows grow downward
            // while world Y grows upward. Example: extent X 0..1000 over 500 px with source left
            // 200 gives x = 100. Casts truncate toward zero.
            return new Rectangle(
                (int)((sourceRectangleInWorld.UpperLeftPoint.X - boundingBox.UpperLeftPoint.X) * bmpWidth / boundingBox.Width),
                (int)((boundingBox.UpperLeftPoint.Y - sourceRectangleInWorld.UpperLeftPoint.Y) * bmpHeight / boundingBox.Height),
                (int)(sourceRectangleInWorld.Width * bmpWidth / boundingBox.Width),
                (int)(sourceRectangleInWorld.Height * bmpHeight / boundingBox.Height)
                );
        }

        /// <summary>
        /// Draw a region of the source bitmap stretched onto a new bitmap of the given size
        /// </summary>
        /// <param name="sourceBitmap"></param>
        /// <param name="sourceRectangle"></param>
        /// <param name="tempReturnWidth"></param>
        /// <param name="tempReturnHeight"></param>
        /// <returns></returns>
        private static Bitmap StretchImage(Bitmap sourceBitmap, Rectangle sourceRectangle, int tempReturnWidth, int tempReturnHeight)
        {
            Bitmap targetBitmap = new Bitmap(tempReturnWidth, tempReturnHeight);
            // The three points are the target's upper-left, upper-right and lower-left corners;
            // the source rectangle is stretched over them.
            Point[] destinationPoints = new Point[3];
            destinationPoints[0] = new Point(0, 0);
            destinationPoints[1] = new Point(tempReturnWidth, 0);
            destinationPoints[2] = new Point(0, tempReturnHeight);

            Graphics g = null;

            try
            {
                g = Graphics.FromImage(targetBitmap);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Stretched through a scale transform: libgdiplus misscales DrawImage's source
                // rectangle when it spans the image's full width or height but not both.
                if (sourceRectangle.Width > 0 && sourceRectangle.Height > 0)
                {
                    g.ScaleTransform((float)destinationPoints[1].X / sourceRectangle.Width, (float)destinationPoints[2].Y / sourceRectangle.Height);
                    g.DrawImage(sourceBitmap, -sourceRectangle.X, -sourceRectangle.Y, sourceBitmap.Width, sourceBitmap.Height);
                }
            }
            finally
            {
                if (g != null)
                {
                    g.Dispose();
                }
            }

            return targetBitmap;
        }

        #endregion Private Static Methods

        #region Private Methods

        private RectangleShape GetImageExtent()
        {
            double upperLeftX = worldFile.UpperLeftX;
            double upperLeftY = worldFile.UpperLeftY;
            double hResolution = worldFile.HorizontalResolution;
            // Abs makes the sign of the vertical resolution irrelevant; the extent is always built
            // with Y decreasing downward.
            double vResolution = Math.Abs(worldFile.VerticalResolution);

            //Actual upperleft x and y are the world file's upper left coordinates are at the 
            //center of the image at the location being described.
            //To define our extent correctly we need to shift this 
            //so it describes the location of the upper left corner's edge.
            //We do this by subtracting half the resolution from that location
            double actualUpperLeftX = upperLeftX - (hResolution / 2);
            // Example: upper-left X 100 with resolution 2 gives an edge at 99. Y moves up by half
            // a pixel instead.
            double actualUpperLeftY = upperLeftY + (vResolution / 2);

            // Example: edge 99, resolution 2, width 500 gives a right edge at 99 + 1000 = 1099.
            double lowerRightX = actualUpperLeftX + hResolution * (double)bufferBitmap.Width;
            double lowerRightY = actualUpperLeftY - vResolution * (double)bufferBitmap.Height;

            RectangleShape world = new RectangleShape(actualUpperLeftX, actualUpperLeftY, lowerRightX, lowerRightY);

            return world;
        }

        #endregion Private Methods
    }
}
