using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a custom adornment layer which can draw the logo on to the map. 
    /// </summary>
    [Serializable]
    public class LogoAdornmentLayer : AdornmentLayer
    {
        [Obfuscation(Exclude = true)]
        private GeoImage image;

        /// <summary>
        /// Initializes a new instance of the LogoAdornmentLayer class.
        /// </summary>
        public LogoAdornmentLayer()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the LogoAdornmentLayer class with a specified GeoImage object.
        /// </summary>
        /// <param name="image">The logo image which you want to draw on to the map.</param>
        public LogoAdornmentLayer(GeoImage image)
        {
            // A null image means the built-in logo resource is drawn instead.
            this.Image = image;
            Location = AdornmentLocation.LowerRight;
        }

        /// <summary>
        /// Gets or sets the GeoImage object that will be drawn on to the map.
        /// </summary>
        public GeoImage Image
        {
            get { return image; }
            set { image = value; }
        }

        /// <summary>
        /// Draw operation.  This method draws the logic of the layer onto the map.
        /// Override this method to implement custom draw logic.
        /// </summary>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");
            Validators.CheckGeoCanvasIsInDrawing(canvas.IsDrawing);
            Validators.CheckParameterIsNotNull(labelsInAllLayers, "labeledInLayers");

            // The argument checks run before the visibility test, so bad arguments still throw
            // even when the layer is hidden.
            if (!IsVisible)
            {
                return;
            }

            if (Image != null)
            {
                int imageWidth = Image.GetWidth();
                int imageHeight = Image.GetHeight();
                ScreenPointF location = GetDrawingLocation(canvas, imageWidth, imageHeight);
                // The location is treated as the image's top-left corner, and half the size is
                // added to give the centre. For example, a 100×40 image at (500, 300) is drawn
                // centred at (550, 320).
                canvas.DrawScreenImageWithoutScaling(Image, location.X + imageWidth * .5f, location.Y + imageHeight * .5f, DrawingLevel.LevelOne, 0, 0, 0);
            }
            else
            {
                Bitmap logoImage = Resources.PoweredByLogo;
                ScreenPointF location = GetDrawingLocation(canvas, logoImage.Width, logoImage.Height);

                // A GDI+ canvas can draw the Bitmap directly. Any other canvas needs a GeoImage,
                // so the bitmap is encoded as TIFF into a memory stream, and drawing happens while
                // that stream is open.
                GdiPlusGeoCanvas gdiCanavs = canvas as GdiPlusGeoCanvas;
                if (gdiCanavs == null)
                {
                    using (Stream stream = new MemoryStream())
                    {
                        logoImage.Save(stream, ImageFormat.Tiff);
                        GeoImage logo = new GeoImage(stream);
                        canvas.DrawScreenImageWithoutScaling(logo, location.X + logoImage.Width * .5f, location.Y + logoImage.Height * .5f, DrawingLevel.LevelOne, 0, 0, 0);
                    }
                }
                else
                {
                    gdiCanavs.DrawScreenImageWithoutScaling(logoImage, location.X + logoImage.Width * .5f, location.Y + logoImage.Height * .5f, DrawingLevel.LevelOne, 0, 0, 0);
                }
            }
        }
    }
}
