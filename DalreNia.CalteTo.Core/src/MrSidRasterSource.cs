/*
 * Reads a MrSid raster through GisImage and serves it as the RasterSource that the base class
 * drives. Construction only records and normalises the file path. OpenCore loads the image and
 * builds the WorldFile that maps pixels to world coordinates, so the size, bounding box,
 * projection and image calls depend on Open having run first. GetImageCore turns the requested
 * world extent into a pixel window on the source image, asks GisImage for a scaled bitmap of that
 * window, and wraps the result as a PNG-backed GeoImage. CloseCore drops the loaded image unless
 * SuppressClose is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Defines a Raster Source that reads a MrSid file on the fly.
    /// </summary>
    [Serializable]
    public class MrSidRasterSource : RasterSource
    {
        #region Fields

        /// <summary>
        /// When set, this extent takes precedence over any world file when GetImageWorldFile builds
        /// the pixel-to-world mapping.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private RectangleShape imageExtent;
        [Obfuscation(Exclude = true)]
        private string pathFileName;

        /// <summary>
        /// Created by OpenCore and cleared by CloseCore or Dispose; the size, projection and image
        /// methods read it directly.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private GisImage rasterImage;

        /// <summary>
        /// When true, CloseCore keeps rasterImage, so the loaded image outlives Close; OpenCore
        /// still replaces it with a fresh load.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private bool suppressClose;

        /// <summary>
        /// Built in OpenCore and read by GetBoundingBoxCore; Close does not clear it.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private WorldFile worldFile;
        /// <summary>
        /// When empty, GetImageWorldFile fills it with a name derived from pathFileName and keeps
        /// it for later opens.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private string worldFilePathFilename;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MrSidRasterSource"/> class with default options.
        /// </summary>
        public MrSidRasterSource()
            : this(string.Empty)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MrSidRasterSource"/> class with the specified data source.
        /// </summary>
        /// <param name="imagePathFilename">The PathFilename to the raster file.</param>
        public MrSidRasterSource(string imagePathFilename)
            : this(imagePathFilename, string.Empty)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MrSidRasterSource"/> class with the specified data source.
        /// </summary>
        /// <param name="imagePathFilename">The PathFilename to the raster file.</param>
        /// <param name="worldFilePathFilename">The PathFilename to the world file.</param>
        public MrSidRasterSource(string imagePathFilename, string worldFilePathFilename)
        {
            // imageExtent stays null here, so GetImageWorldFile falls back to the world file path
            // or to the image's own values.
            this.pathFileName = imagePathFilename;
            this.worldFilePathFilename = worldFilePathFilename;
            SetFileInfo();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MrSidRasterSource"/> class with the specified data source.
        /// </summary>
        /// <param name="imagePathFilename">The PathFilename to the raster file.</param>
        /// <param name="imageExtent">The map extent of the image.</param>
        public MrSidRasterSource(string imagePathFilename, RectangleShape imageExtent)
        {
            // worldFilePathFilename is left unset here; because imageExtent is set,
            // GetImageWorldFile never consults it.
            this.pathFileName = imagePathFilename;
            this.imageExtent = imageExtent;
            SetFileInfo();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the PathFilename to the MrSid file.
        /// </summary>
        public string PathFilename
        {
            get { return pathFileName; }
            set
            {
                pathFileName = value;
                // Re-normalises the new path; an image that is already loaded is not reloaded
                // until Open runs again.
                SetFileInfo();
            }
        }

        /// <summary>
        /// Allow the user to manually close the raster source.
        /// </summary>
        public bool SuppressClose
        {
            get { return suppressClose; }
            set { suppressClose = value; }
        }

        #endregion

        public void Dispose()
        {
            // Only drops the image reference; the base class open flag is left as it was.
            rasterImage = null;
        }

        /// <summary>
        /// Gets the width of the image in pixel.
        /// </summary>
        /// <returns>The width of the image in pixel.</returns>
        protected override int GetImageWidthCore()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            return rasterImage.GetWidth();
        }

        /// <summary>
        /// Gets the height of the image.
        /// </summary>
        /// <returns>The height of the image in pixel.</returns>
        protected override int GetImageHeightCore()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            return rasterImage.GetHeight();
        }

        /// <summary>
        /// Open a data source.
        /// </summary>
        protected override void OpenCore()
        {
            rasterImage = new GisImage();
            rasterImage.LoadFile(this.pathFileName);

            // Must follow LoadFile, because both the explicit-extent path and the embedded-values
            // path in GetImageWorldFile read from rasterImage.
            worldFile = GetImageWorldFile();
        }

        /// <summary>
        /// Close the data source.
        /// </summary>
        protected override void CloseCore()
        {
            if (!suppressClose)
            {
                rasterImage = null;
            }
        }

        /// <summary>
        /// Determines whether the raster source has projection text in its core implementation.
        /// </summary>
        protected override bool HasProjectionTextCore
        {
            get
            {
                Validators.CheckRasterSourceIsOpen(IsOpen);

                bool result = false;

                // True only when GisImage reports a non-empty projection string; the string is
                // converted only in GetProjectionTextCore.
                if (!string.IsNullOrEmpty(rasterImage.GetProjectionString()))
                {
                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the core implementation of a projection string.
        /// </summary>
        /// <returns>The projection string.</returns>
        protected override string GetProjectionTextCore()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            Validators.CheckRasterSourceHasProjectionText(HasProjectionText);

            string returnString = string.Empty;

            returnString = rasterImage.GetProjectionString();

            if (!string.IsNullOrEmpty(returnString))
            {
                // The raw string from the image goes through Proj4Projection.ConvertPrjToProj4, so
                // callers receive the converted form, not the stored text.
                returnString = Proj4Projection.ConvertPrjToProj4(returnString);
            }

            return returnString;
        }


        /// <summary>
        /// Maps the part of worldExtent that overlaps the image into a pixel window. Example: a
        /// bounding box with upper-left (0,100), 100 by 100 units, over a 1000 by 1000 pixel image;
        /// an intersection with upper-left (20,80), 10 by 10 units, gives imageX 200, imageY 200, a
        /// 100 by 100 pixel window, and center (250,250).
        /// </summary>
        protected override GeoImage GetImageCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");
            Validators.CheckParameterIsValid(worldExtent, "worldExtent");
            Validators.CheckIfInputValueIsBiggerThan(canvasWidth, "canvasWidth", 0d, RangeCheckingInclusion.ExcludeValue);
            Validators.CheckIfInputValueIsBiggerThan(canvasHeight, "canvasHeight", 0d, RangeCheckingInclusion.ExcludeValue);

            RectangleShape boundingBox = GetBoundingBoxCore();
            RectangleShape intersectionShape = boundingBox.GetIntersection(worldExtent);

            double left = intersectionShape.UpperLeftPoint.X;
            double up = intersectionShape.UpperLeftPoint.Y;

            int imageWidth = GetImageWidth();
            int imageHeight = GetImageHeight();

            double imageX = (left - boundingBox.UpperLeftPoint.X) * imageWidth / boundingBox.Width;
            // Y is measured downward from the top edge because pixel rows grow as world Y falls.
            double imageY = (boundingBox.UpperLeftPoint.Y - up) * imageHeight / boundingBox.Height;

            double intersectImageWidth = intersectionShape.Width * imageWidth / boundingBox.Width;
            double intersectImageHeight = intersectionShape.Height * imageHeight / boundingBox.Height;

            int ceilingWidth = (int)Math.Ceiling(intersectImageWidth);
            int ceilingHeight = (int)Math.Ceiling(intersectImageHeight);

            // An overlap thinner than one pixel rounds to width or height 1, so GetScaledBitmap is
            // never asked for an empty source window.
            if (ceilingWidth == 0)
            {
                ceilingWidth = 1;
            }

            if (ceilingHeight == 0)
            {
                ceilingHeight = 1;
            }

            // GetScaledBitmap takes the window by its center, so the offset plus half the window
            // size is rounded to the nearest pixel.
            int imageCenterX = (int)Math.Round(imageX + (intersectImageWidth * 0.5));
            int imageCenterY = (int)Math.Round(imageY + (intersectImageHeight * 0.5));

            Bitmap bitmap = null;

            // When the whole request lies inside the image, the window is scaled to fill the full
            // canvas.
            if (intersectionShape.Width == worldExtent.Width && intersectionShape.Height == worldExtent.Height)
            {
                bitmap = rasterImage.GetScaledBitmap(imageCenterX, imageCenterY, ceilingWidth, ceilingHeight, canvasWidth, canvasHeight);
            }
            else
            {
                // Otherwise the output covers only the overlapping share of the canvas; for
                // example, a 10-unit overlap of a 20-unit request on a 400-pixel canvas gives 200
                // pixels. Rounding up can overshoot, so the result is clamped to the canvas.
                int width = (int)Math.Ceiling(intersectionShape.Width * canvasWidth / worldExtent.Width);
                int height = (int)Math.Ceiling(intersectionShape.Height * canvasHeight / worldExtent.Height);

                if (width > canvasWidth)
                {
                    width = canvasWidth;
                }
                if (height > canvasHeight)
                {
                    height = canvasHeight;
                }

                bitmap = rasterImage.GetScaledBitmap(imageCenterX, imageCenterY, ceilingWidth, ceilingHeight, width, height);
            }

            GeoImage image = null;

            if (bitmap != null)
            {
                try
                {
                    MemoryStream bitmapStream = new MemoryStream();
                    // Re-encoding as PNG and rewinding the stream lets GeoImage read it from the
                    // start; the bitmap is disposed afterwards in every case.
                    bitmap.Save(bitmapStream, ImageFormat.Png);
                    bitmapStream.Seek(0, SeekOrigin.Begin);

                    image = new GeoImage(bitmapStream);
                }
                finally
                {
                    bitmap.Dispose();
                }
            }
            else
            {
                // A null bitmap yields a blank GeoImage of the full canvas size rather than null.
                image = new GeoImage(canvasWidth, canvasHeight);
            }

            if (this.Projection != null)
            {
                // With a projection set, an output that differs from the canvas size is stretched
                // to fill it and stored as TIFF.
                if ((image.GetWidth() != canvasWidth || image.GetHeight() != canvasHeight))
                {
                    Bitmap zoomedImage = new Bitmap(canvasWidth, canvasHeight);
                    using (Bitmap convertedImageBitmap = new Bitmap(image.GetImageStream(new GdiPlusGeoCanvas())))
                    {
                        Graphics zoomedGraphics = Graphics.FromImage(zoomedImage);
                        zoomedGraphics.DrawImage(convertedImageBitmap, 0, 0, canvasWidth, canvasHeight);
                        zoomedGraphics.Dispose();
                    }
                    MemoryStream stream = new MemoryStream();
                    zoomedImage.Save(stream, ImageFormat.Tiff);

                    image = new GeoImage(stream);

                    zoomedImage.Dispose();
                }
            }

            return image;
        }

        private void SetFileInfo()
        {
            // Null becomes empty, so later string calls on the path never see null.
            if (string.IsNullOrEmpty(pathFileName))
            {
                pathFileName = string.Empty;
            }
            else
            {
                // A path with no colon is treated as relative and resolved against the current
                // directory by Path.GetFullPath.
                if (pathFileName.IndexOf(":", StringComparison.CurrentCultureIgnoreCase) == -1)
                {
                    pathFileName = Path.GetFullPath(pathFileName);
                }
            }
        }

        private WorldFile GetImageWorldFile()
        {
            WorldFile imageworldFile = null;

            // Precedence: an explicit extent first, then a world file on disk, then the values
            // stored in the image.
            if (imageExtent != null)
            {
                int imgWidth = rasterImage.GetWidth();
                int imgHeight = rasterImage.GetHeight();

                imageworldFile = new WorldFile(imageExtent, imgWidth, imgHeight);
            }
            else
            {
                if (string.IsNullOrEmpty(worldFilePathFilename))
                {
                    // Derives the sidecar name by dropping the second-to-last character and
                    // appending "w", so "map.sid" becomes "map.sdw".
                    worldFilePathFilename = pathFileName.Remove(pathFileName.Length - 2, 1) + "w";
                }

                if (File.Exists(worldFilePathFilename))
                {
                    StreamReader sr = null;

                    try
                    {
                        sr = new StreamReader(worldFilePathFilename);
                        string worldFileText = sr.ReadToEnd();
                        // The whole file text is handed to WorldFile to parse.
                        imageworldFile = new WorldFile(worldFileText);
                    }
                    finally
                    {
                        if (sr != null)
                        {
                            sr.Close();
                        }
                    }
                }
                else
                {
                    // The first six values are passed in order as the WorldFile coefficients.
                    float[] worldFileValues = rasterImage.GetWorldFile();
                    imageworldFile = new WorldFile(worldFileValues[0], worldFileValues[1], worldFileValues[2], worldFileValues[3], worldFileValues[4], worldFileValues[5]);
                }
            }

            return imageworldFile;
        }

        /// <summary>
        /// Gets the bounding box of the data.
        /// </summary>
        /// <returns>The bounding box of the data.</returns>
        protected override RectangleShape GetBoundingBoxCore()
        {
            // Relies on worldFile from OpenCore; the Core size getters throw through the open
            // check if the source is closed.
            int width = GetImageWidthCore();
            int height = GetImageHeightCore();
            return worldFile.GetBoundingBox(width, height);
        }
    }
}
