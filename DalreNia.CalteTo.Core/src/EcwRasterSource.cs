/*
 * Serves an image file read through GisImage as a georeferenced raster layer. Opening loads the
 * image and then settles its pixel-to-world mapping, taken from an explicit extent, a world file
 * on disk, or the image's own georeferencing, in that order. GetImageCore maps the requested world
 * extent to a pixel window, has GisImage scale that window to the canvas, and returns the result
 * as an encoded GeoImage. Every member that reads the image requires the source to be open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;

namespace DalreNia.CalteTo.Core
{
    ///<summary>
    /// A raster source that serves an Ecw/Jpeg2000 image as a layer.
    ///</summary>
    [Serializable]
    public class EcwRasterSource : RasterSource
    {
        /// <summary>
        /// When set through the constructor, this extent overrides any world file or embedded
        /// georeferencing.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private RectangleShape imageExtent;
        [System.Reflection.Obfuscation(Exclude = true)]
        private string pathFilename;
        /// <summary>
        /// Only non-null between OpenCore and CloseCore.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private GisImage rasterImage;
        [System.Reflection.Obfuscation(Exclude = true)]
        private WorldFile worldFile;
        /// <summary>
        /// If left empty, a name is derived from the image path during open and stored back here.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private string worldfilePathFilename;

        /// <summary>
        /// Initializes a new instance of the EcwRasterSource class.
        /// </summary>
        public EcwRasterSource()
            : this(string.Empty)
        { }

        /// <summary>
        /// Initializes a new instance of the EcwRasterSource class.
        /// </summary>
        public EcwRasterSource(string imagePathFilename)
            : this(imagePathFilename, string.Empty)
        { }

        /// <summary>
        /// Initializes a new instance of the EcwRasterSource class.
        /// </summary>
        public EcwRasterSource(string imagePathFilename, string worldfilePathFilename)
        {
            // Only records and normalizes the paths; nothing is read until the source is opened.
            pathFilename = imagePathFilename;
            this.worldfilePathFilename = worldfilePathFilename;
            SetFileInfo();
        }

        /// <summary>
        /// Initializes a new instance of the EcwRasterSource class.
        /// </summary>
        public EcwRasterSource(string imagePathFilename, RectangleShape imageExtent)
        {
            pathFilename = imagePathFilename;
            this.imageExtent = imageExtent;
            SetFileInfo();
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the image path file name.
        /// </summary>
        public string PathFilename
        {
            get { return pathFilename; }
            set
            {
                pathFilename = value;
                // A new path only takes effect for the image and world file on the next open.
                SetFileInfo();
            }
        }

        #endregion

        #region Protected Properties

        protected override bool HasProjectionTextCore
        {
            get
            {
                Validators.CheckRasterSourceIsOpen(IsOpen);

                bool returnValue = false;
                // A positive SRID is treated as the image carrying a projection.
                if (rasterImage.GetSrid() > 0)
                {
                    returnValue = true;
                }
                return returnValue;

            }
        }

        #endregion

        #region Protected Methods

        protected override string GetProjectionTextCore()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            Validators.CheckRasterSourceHasProjectionText(HasProjectionText);

            string returnValue = string.Empty;

            int srid = rasterImage.GetSrid();
            // The SRID is turned into a Proj4 parameter string through its EPSG definition.
            returnValue = ManagedProj4Projection.GetEpsgParametersString(srid);
            
            return returnValue;
        }

        protected override int GetImageWidthCore()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            
            return rasterImage.GetWidth();
        }

        protected override int GetImageHeightCore()
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            
            return rasterImage.GetHeight();
        }

        protected override void OpenCore()
        {
            rasterImage = new GisImage();
            rasterImage.LoadFile(pathFilename);
            // Must follow LoadFile, because resolving the world file may read the pixel size or
            // embedded georeferencing from rasterImage.
            worldFile = GetImageWorldFile();
        }

        protected override void CloseCore()
        {
            rasterImage.Close();
            // worldFile is kept, so a reopen rebuilds it from the current settings.
            rasterImage = null;
        }

        protected override GeoImage GetImageCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            Validators.CheckRasterSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");
            Validators.CheckParameterIsValid(worldExtent, "worldExtent");
            Validators.CheckIfInputValueIsBiggerThan(canvasWidth, "canvasWidth", 0, RangeCheckingInclusion.ExcludeValue);
            Validators.CheckIfInputValueIsBiggerThan(canvasHeight, "canvasHeight", 0, RangeCheckingInclusion.ExcludeValue);

            RectangleShape imageBoundingBox = GetBoundingBoxCore();
            // Only the part of the request that overlaps the image is read.
            RectangleShape intersectBox = imageBoundingBox.GetIntersection(worldExtent);
            double leftX = intersectBox.UpperLeftPoint.X;
            double topY = intersectBox.UpperLeftPoint.Y;
            int imageWidth = GetImageWidth();
            int imageHeight = GetImageHeight();
            // World offsets become pixel offsets by the pixels-per-unit ratio; with a box 1000
            // units and 2000 pixels wide, an intersection starting 250 units in gives left = 500.
            double left = (leftX - imageBoundingBox.UpperLeftPoint.X) * imageWidth / imageBoundingBox.Width;
            double top = (imageBoundingBox.UpperLeftPoint.Y - topY) * imageHeight / imageBoundingBox.Height;
            double insectBoxImageWidth = intersectBox.Width * imageWidth / imageBoundingBox.Width;
            double insectBoxImageHeight = intersectBox.Height * imageHeight / imageBoundingBox.Height;
            // Rounding up, with a floor of one pixel below, keeps a very thin overlap from asking
            // GisImage for an empty window.
            int actualWidth = (int)Math.Ceiling(insectBoxImageWidth);
            int actualHeight = (int)Math.Ceiling(insectBoxImageHeight);
            if (actualWidth == 0)
            {
                actualWidth = 1;
            }
            if (actualHeight == 0)
            {
                actualHeight = 1;
            }
            // GisImage takes the window as a centre point plus a size, so the centre is derived
            // from the top-left offset.
            int centerX = (int)Math.Round(left + insectBoxImageWidth * 0.5);
            int centerY = (int)Math.Round(top + insectBoxImageHeight * 0.5);

            Bitmap image = null;
            // An intersection the same size as the request means the whole request lies inside the
            // image, so the window fills the full canvas.
            if (intersectBox.Width == worldExtent.Width && intersectBox.Height == worldExtent.Height)
            {
                image = rasterImage.GetScaledBitmap(centerX, centerY, actualWidth, actualHeight, canvasWidth, canvasHeight);
            }
            else
            {
                // The canvas shrinks in proportion to the overlap; an intersection half the
                // request's width on an 800-pixel canvas gives 400. The clamps below stop rounding
                // up from exceeding the canvas.
                int canvasActualWidth = (int)Math.Ceiling(intersectBox.Width * canvasWidth / worldExtent.Width);
                int canvasActualHeight = (int)Math.Ceiling(intersectBox.Height * canvasHeight / worldExtent.Height);
                if (canvasActualWidth > canvasWidth)
                {
                    canvasActualWidth = canvasWidth;
                }
                if (canvasActualHeight > canvasHeight)
                {
                    canvasActualHeight = canvasHeight;
                }

                image = rasterImage.GetScaledBitmap(centerX, centerY, actualWidth, actualHeight, canvasActualWidth, canvasActualHeight);
            }

            if (image == null)
            {
                // With no bitmap from GisImage, a blank bitmap the size of the canvas is returned
                // in its place.
                image = new Bitmap(canvasWidth, canvasHeight);
            }

            Bitmap tempBmp = new Bitmap(image.Width, image.Height);
            Graphics g = Graphics.FromImage(tempBmp);
            //Resampling
            g.DrawImage(image, -1, -1, image.Width + 3, image.Height + 3);
            g.Dispose();
            image.Dispose();
            image = tempBmp;

            GeoImage returnValue = null;
            MemoryStream stream = null;

            try
            {
                stream = new MemoryStream();
                image.Save(stream, ImageFormat.Png);
                stream.Seek(0, SeekOrigin.Begin);
                // The bitmap is encoded as PNG and the GeoImage is built from that stream.
                returnValue = new GeoImage(stream);
            }
            finally
            {
                image.Dispose();
            }

            // With a projection set, a result that is not exactly canvas-sized is stretched to the
            // canvas and re-encoded as TIFF.
            if (this.Projection != null)
            {
                if (returnValue.GetWidth() != canvasWidth || returnValue.GetHeight() != canvasHeight)
                {
                    Bitmap tifBmp = new Bitmap(canvasWidth, canvasHeight);
                    using (Bitmap pBmp = new Bitmap(returnValue.GetImageStream(new GdiPlusGeoCanvas())))
                    {
                        Graphics graphic = Graphics.FromImage(tifBmp);
                        graphic.DrawImage(pBmp, 0, 0, canvasWidth, canvasHeight);
                        graphic.Dispose();
                    }

                    stream = new MemoryStream();
                    tifBmp.Save(stream, ImageFormat.Tiff);
                    stream.Seek(0, SeekOrigin.Begin);

                    returnValue = new GeoImage(stream);

                    tifBmp.Dispose();
                }
            }
            return returnValue;
        }



        #endregion

        #region Private Methods

        private void SetFileInfo()
        {
            // Null becomes empty so later string calls on the path have a value to work on.
            if (string.IsNullOrEmpty(pathFilename))
            {
                pathFilename = string.Empty;
            }
            else if (pathFilename.IndexOf(":", StringComparison.CurrentCultureIgnoreCase) == -1)
            {
                // A path with no colon, so no drive or scheme, is resolved against the current
                // directory.
                pathFilename = Path.GetFullPath(pathFilename);
            }
        }

        private WorldFile GetImageWorldFile()
        {
            WorldFile returnValue = null;

            // An explicit extent takes precedence, and the world file is built from it and the
            // pixel size.
            if (imageExtent != null)
            {
                int imageWidth = rasterImage.GetWidth();
                int imageHeight = rasterImage.GetHeight();
                returnValue = new WorldFile(imageExtent, imageWidth, imageHeight);
            }
            else
            {
                if (string.IsNullOrEmpty(worldfilePathFilename))
                {
                    // The default name drops the middle letter of a three-letter extension and
                    // appends "w": "map.ecw" becomes "map.eww" and "map.jp2" becomes "map.j2w".
                    worldfilePathFilename = pathFilename.Remove(pathFilename.Length - 2, 1) + "w";
                }

                if (File.Exists(worldfilePathFilename))
                {
                    StreamReader reader = null;

                    try
                    {
                        reader = new StreamReader(worldfilePathFilename);
                        string worldfileText = reader.ReadToEnd();
                        returnValue = new WorldFile(worldfileText);
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            reader.Close();
                        }
                    }
                }
                else
                {
                    // With no world file on disk, the six georeferencing values stored in the
                    // image are used in order.
                    float[] settings = rasterImage.GetWorldFile();
                    returnValue = new WorldFile(settings[0], settings[1], settings[2], settings[3], settings[4], settings[5]);
                }
            }

            return returnValue;
        }

        protected override RectangleShape GetBoundingBoxCore()
        {
            // The world extent comes from the world file applied to the pixel size, so it needs an
            // open source.
            return worldFile.GetBoundingBox(GetImageWidthCore(), GetImageHeightCore());
        }

        #endregion
    }
}
