using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a raster layer from a GeoTIFF file.
    /// </summary>
    [Serializable]
    public class GeoTiffRasterLayer : RasterLayer
    {
        [Obfuscation(Exclude = true)]
        private DrawingQuality drawingQuality;

        /// <summary>
        /// Initializes a new instance of the GeoTiffRasterLayer class.
        /// </summary>
        public GeoTiffRasterLayer()
            : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GeoTiffRasterLayer class with a filename of a GeoTIFF file.
        /// </summary>
        /// <param name="imagePathFilename">A string that contains the filename of a GeoTIFF file.</param>
        public GeoTiffRasterLayer(string imagePathFilename)
            : this(imagePathFilename, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GeoTiffRasterLayer class with a filename of a GeoTIFF file and a filename of the associated world file.
        /// </summary>
        /// <param name="imagePathFilename">A string that contains the filename of a GeoTIFF file.</param>
        /// <param name="worldfilePathFilename">A string that contains the filename of the associated world file.</param>
        public GeoTiffRasterLayer(string imagePathFilename, string worldfilePathFilename)
        {
            ImageSource = new GeoTiffRasterSource(imagePathFilename, worldfilePathFilename);
            ((GeoTiffRasterSource)ImageSource).PathFilename = imagePathFilename;
        }

        /// <summary>
        /// Initializes a new instance of the GeoTiffRasterLayer class with a filename of a GeoTIFF file and a bounding box of the associated world file.
        /// </summary>
        /// <param name="imagePathFilename">A string that contains the filename of a GeoTIFF file.</param>
        /// <param name="imageExtent">The RectangleShape of the bounding box of the GeoTIFF file.</param>
        public GeoTiffRasterLayer(string imagePathFilename, RectangleShape imageExtent)
        {
            ImageSource = new GeoTiffRasterSource(imagePathFilename, imageExtent);
            ((GeoTiffRasterSource)ImageSource).PathFilename = imagePathFilename;
            // Only this constructor sets the quality explicitly; the other constructors leave the
            // field at the enum's default value.
            this.DrawingQuality =  DrawingQuality.HighQuality;
        }

        /// <summary>
        /// Gets or sets which GeoTiff library is used to read the GeoTiff layer.
        /// </summary>
        public GeoTiffLibraryType LibraryType
        {
            // Every cast to GeoTiffRasterSource throws InvalidCastException if ImageSource has
            // been replaced with another source type.
            get { return ((GeoTiffRasterSource)ImageSource).LibraryType; }
            set { ((GeoTiffRasterSource)ImageSource).LibraryType = value; }
        }

        /// <summary>
        /// Gets a value indicating whether there is a valid bounding box.
        /// </summary>
        public override bool HasBoundingBox
        {
            // Reading this property can open the image source, and the source stays open after it
            // returns. Any exception from opening or reading the box yields false rather than
            // propagating.
            get 
            {
                bool result = false;

                try
                {
                    if (!ImageSource.IsOpen)
                    {
                        ImageSource.Open();
                    }
                   
                    // Only success matters here; the returned box is discarded.
                    ImageSource.GetBoundingBox();
                    result = true;
                }
                catch {
                    result = false;
                }

                return result; 
            }
        }

        /// <summary>
        /// Gets or sets the drawing quality.
        /// </summary>
        public DrawingQuality DrawingQuality
        {
            get { return drawingQuality; }
            set { drawingQuality = value; }
        }

        /// <summary>
        /// Gets or sets the filename of the GeoTiff file.
        /// </summary>
        public string PathFilename
        {
            get { return ((GeoTiffRasterSource)ImageSource).PathFilename; }
            set { ((GeoTiffRasterSource)ImageSource).PathFilename = value; }
        }

        /// <summary>
        /// The DrawCore function that overrides the base function.
        /// </summary>
        /// <param name="canvas">GeoCanvas</param>
        /// <param name="labelsInAllLayers">Collection(SimpleCandidate>object</param>
        protected override void DrawCore(GeoCanvas canvas, System.Collections.ObjectModel.Collection<DalreNia.CalteTo.Core.SimpleCandidate> labelsInAllLayers)
        {
            // The quality is set before the base draw so that the raster is rendered with it. The
            // canvas keeps this setting after the call because it is never restored.
            canvas.DrawingQuality = this.DrawingQuality;
            base.DrawCore(canvas, labelsInAllLayers);
        }
    }
}
