using System;
using System.IO;
using System.Drawing;
using BitMiracle.LibTiff.Classic;
using System.Reflection;
using System.Drawing.Imaging;
using DalreNia.CalteTo.Core.RasterSourceProviders.RasterSources;

namespace DalreNia.CalteTo.Core
{
#if !WindowsMobileCF
    [Serializable]
#endif
    public partial class ManagedGeoTiffRasterSource : RasterSource
    {
        [Obfuscation(Exclude = true)]
        private string geoTiffPathFileName;
        [Obfuscation(Exclude = true)]
        private WorldFile tiffWorldFile;
        [Obfuscation(Exclude = true)]
        private int previousImageWidth;
        [Obfuscation(Exclude = true)]
        private int previousImageHeight;
        [Obfuscation(Exclude = true)]
        private int imageWidth;
        [Obfuscation(Exclude = true)]
        private int imageHeight;
        [Obfuscation(Exclude = true)]
        private int[] imageBuffer;
        [Obfuscation(Exclude = true)]
        private RectangleShape imageExtent;
        [NonSerialized]
        private Tiff tiffImage;
        [Obfuscation(Exclude = true)]
        private bool tiffIsTiled = false;
        [Obfuscation(Exclude = true)]
        private string worldFilePathFileName;
        [Obfuscation(Exclude = true)]
        private int rowNumberPerStrip = 0;
        [Obfuscation(Exclude = true)]
        private int planarConfig = 1;



        public ManagedGeoTiffRasterSource(string imagePathFileName)
        {
            geoTiffPathFileName = imagePathFileName;
        }

        public ManagedGeoTiffRasterSource(string imagePathFileName, string worldFilePathFileName)
        {
            this.geoTiffPathFileName = imagePathFileName;
            this.worldFilePathFileName = worldFilePathFileName;
        }

        public ManagedGeoTiffRasterSource(string imagePathFileName, RectangleShape imageExtent)
        {
            this.geoTiffPathFileName = imagePathFileName;
            this.imageExtent = imageExtent;
        }

        protected override int GetImageWidthCore()
        {
            if (!IsOpen)
            {
                Open();
            }

            return imageWidth;
        }

        protected override int GetImageHeightCore()
        {
            if (!IsOpen)
            {
                Open();
            }

            return imageHeight;
        }

        protected override RectangleShape GetBoundingBoxCore()
        {
            return tiffWorldFile.GetBoundingBox(GetImageWidthCore(), GetImageHeightCore());
        }

        protected override void OpenCore()
        {
#if WindowsMobileCF
            tiffImage = Tiff.Open(geoTiffPathFileName, "r", new BitMiracle.LibTiff.Classic.WindowsMobileTiffErrorHandler());
#else
            tiffImage = Tiff.Open(geoTiffPathFileName, "r");
#endif
            tiffIsTiled = tiffImage.IsTiled();

            FieldValue[] rowsPerStrip = tiffImage.GetField(TiffTag.ROWSPERSTRIP);
            rowNumberPerStrip = (rowsPerStrip != null && rowsPerStrip.Length > 0) ? rowsPerStrip[0].ToInt() : 0;

            FieldValue[] imageWidth = tiffImage.GetField(TiffTag.IMAGEWIDTH);
            this.imageWidth = (imageWidth != null && imageWidth.Length > 0) ? imageWidth[0].ToInt() : 0;

            FieldValue[] imageLength = tiffImage.GetField(TiffTag.IMAGELENGTH);
            this.imageHeight = (imageLength != null && imageLength.Length > 0) ? imageLength[0].ToInt() : 0;

            FieldValue[] planarConfigValues = tiffImage.GetField(TiffTag.PLANARCONFIG);
            planarConfig = (planarConfigValues != null && planarConfigValues.Length > 0) ? planarConfigValues[0].ToInt() : 1;

            if (this.imageWidth <= 0 || this.imageHeight <= 0)
            {
                throw new InvalidOperationException(string.Format("The image {0} has invalid dimensions.", geoTiffPathFileName));
            }

            if (rowNumberPerStrip <= 0 || rowNumberPerStrip > this.imageHeight)
            {
                rowNumberPerStrip = this.imageHeight;
            }


            previousImageWidth = this.imageWidth;
            previousImageHeight = this.imageHeight;

            tiffWorldFile = GetImageWorldFile();

            FieldValue[] bits = tiffImage.GetField(TiffTag.SAMPLESPERPIXEL);
        }

        protected override void CloseCore()
        {
            base.CloseCore();
            tiffImage.Close();
        }

        protected override GeoImage GetImageCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            RectangleShape imageBoundingBox = GetBoundingBox();
            RectangleShape overlapBoundingBox = imageBoundingBox.GetIntersection(worldExtent).GetBoundingBox();

            Rectangle overlapRectInImage = ExtentHelper.ToScreenCoordinate(imageBoundingBox, overlapBoundingBox, imageWidth, imageHeight);

            int tempWidthInScreen = 0;
            int tempHeightInScreen = 0;
            if (overlapBoundingBox.Width == worldExtent.Width && overlapBoundingBox.Height == worldExtent.Height)
            {
                tempWidthInScreen = canvasWidth;
                tempHeightInScreen = canvasHeight;
            }
            else
            {
                tempWidthInScreen = (int)Math.Ceiling((overlapBoundingBox.Width * canvasWidth) / worldExtent.Width);
                tempHeightInScreen = (int)Math.Ceiling((overlapBoundingBox.Height * canvasHeight) / worldExtent.Height);
            }

            GeoImage tempImage = null;
            if (tempWidthInScreen != 0 && tempHeightInScreen != 0)
            {
                tempImage = GetTiffImage(overlapRectInImage.X, overlapRectInImage.Y, overlapRectInImage.Width, overlapRectInImage.Height, tempWidthInScreen, tempHeightInScreen);
            }

            return tempImage;
        }

        private GeoImage GetTiffImage(
            int overlapUpLeftPointXInImage,
            int overlapUpLeftPointYInImage,
            int overlapWidthInImage,
            int overlapHeightInImage,
            int overlapWidthInScreen,
            int overlapHeightInScreen)
        {
            Stream pngStream;
            if (tiffIsTiled)
            {
                pngStream = ReadRGBAImage(overlapUpLeftPointXInImage, overlapUpLeftPointYInImage, overlapWidthInImage, overlapHeightInImage, overlapWidthInScreen, overlapHeightInScreen);
            }
            else
            {
                pngStream = ReadStripTiffImage(overlapUpLeftPointXInImage, overlapUpLeftPointYInImage, overlapWidthInImage, overlapHeightInImage, overlapWidthInScreen, overlapHeightInScreen);
            }

            return new GeoImage(pngStream);
        }

        private Stream ReadStripTiffImage(
            int overlapUpLeftPointXInImage,
            int overlapUpLeftPointYInImage,
            int overlapWidthInImage,
            int overlapHeightInImage,
            int overlapWidthInScreen,
            int overlapHeightInScreen)
        {
            if (imageBuffer == null)
            {
                imageBuffer = new int[checked(imageWidth * rowNumberPerStrip)];
            }

            Stream pngStream;
            Bitmap bmp = new Bitmap(overlapWidthInScreen, overlapHeightInScreen);
            float xRatio = (float)overlapWidthInImage / (float)overlapWidthInScreen;
            float yRatio = (float)overlapHeightInImage / (float)overlapHeightInScreen;
            int previousStripNumber = -1;

            for (int y = overlapHeightInScreen - 1; y > -1; y--)
            {
                int yScaller = (int)(y * yRatio + overlapUpLeftPointYInImage);
                yScaller = Math.Min(Math.Max(yScaller, 0), imageHeight - 1);
                int stripNumber = tiffImage.ComputeStrip(yScaller, 0);

                if (stripNumber != previousStripNumber)
                {
                    tiffImage.ReadRGBAStrip(stripNumber * rowNumberPerStrip, imageBuffer);
                    previousStripNumber = stripNumber;
                }

                for (int x = 0; x < overlapWidthInScreen; x++)
                {
                    int xScaller = (int)(x * xRatio + overlapUpLeftPointXInImage);
                    xScaller = Math.Min(Math.Max(xScaller, 0), imageWidth - 1);
                    int rowsInStrip = Math.Min(rowNumberPerStrip, imageHeight - stripNumber * rowNumberPerStrip);
                    int rowInStrip = Math.Min(Math.Max(rowsInStrip - (yScaller - stripNumber * rowNumberPerStrip) - 1, 0), rowsInStrip - 1);
                    int valueIndex = rowInStrip * imageWidth + xScaller;

                    int val = imageBuffer[valueIndex];
                    int blue = Tiff.GetB(val);
                    int green = Tiff.GetG(val);
                    int red = Tiff.GetR(val);
                    int alpha = Tiff.GetA(val);
                    bmp.SetPixel(x, y, Color.FromArgb(alpha, red, green, blue));
                }
            }

            pngStream = new MemoryStream();
            bmp.Save(pngStream, ImageFormat.Png);
            bmp.Dispose();
            return pngStream;
        }

        private Stream ReadRGBAImage(int screenX, int screenY, int overlapWidth, int overlapHeight, int tempReturnWidth, int tempReturnHeight)
        {
            if (imageBuffer == null || imageWidth != previousImageWidth || imageHeight != previousImageHeight)
            {
                imageBuffer = new int[checked(imageWidth * imageHeight)];
                tiffImage.ReadRGBAImageOriented(imageWidth, imageHeight, imageBuffer, Orientation.TOPLEFT, false);
            }

            Stream pngStream;
            Bitmap bmp = new Bitmap(tempReturnWidth, tempReturnHeight);
            float xRatio = (float)overlapWidth / (float)tempReturnWidth;
            float yRatio = (float)overlapHeight / (float)tempReturnHeight;
            for (int y = tempReturnHeight - 1; y > -1; y--)
            {
                int yScaller = (int)(y * yRatio);
                for (int x = 0; x < tempReturnWidth; x++)
                {
                    int row = Math.Min(Math.Max(yScaller + screenY, 0), imageHeight - 1);
                    int column = Math.Min(Math.Max((int)(x * xRatio + screenX), 0), imageWidth - 1);
                    int val = imageBuffer[row * imageWidth + column];
                    int blue = Tiff.GetB(val);
                    int green = Tiff.GetG(val);
                    int red = Tiff.GetR(val);
                    int alpha = Tiff.GetA(val);
                    bmp.SetPixel(x, y, Color.FromArgb(alpha, red, green, blue));
                }
            }
            pngStream = new MemoryStream();
            bmp.Save(pngStream, ImageFormat.Png);
            bmp.Dispose();
            return pngStream;
        }

        private WorldFile GetImageWorldFile()
        {
            WorldFile worldFile = null;

            if (imageExtent != null)
            {
                worldFile = new WorldFile(imageExtent, imageWidth, imageHeight);
            }
            else
            {
                if (string.IsNullOrEmpty(worldFilePathFileName))
                {
                    worldFilePathFileName = Path.ChangeExtension(geoTiffPathFileName, ".tfw");
                }

                if (File.Exists(worldFilePathFileName))
                {
                    using (StreamReader worldFileLoader = new StreamReader(worldFilePathFileName))
                    {
                        string result = worldFileLoader.ReadToEnd();
                        worldFile = new WorldFile(result);
                    }
                }
                else
                {
                    throw new FileNotFoundException(string.Format("The attribute file {0} doesn't exist.", worldFilePathFileName));
                }
            }

            return worldFile;
        }
    }
}
