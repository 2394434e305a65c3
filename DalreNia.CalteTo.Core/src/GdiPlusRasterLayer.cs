using System;
using System.Drawing.Drawing2D;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a class that uses GDI+API to asynchronously render the raster layer.
    /// </summary>
    [Serializable]
    public class GdiPlusRasterLayer : RasterLayer
    {
        /// <summary>
        /// Occurs before the stream loading.
        /// </summary>
        public event EventHandler<StreamLoadingEventArgs> StreamLoading
        {
            // The accessors cast ImageSource to GdiPlusRasterSource, so they work only while
            // ImageSource holds that type; every constructor here sets one.
            add
            {
                ((GdiPlusRasterSource)ImageSource).StreamLoading += value;
            }
            // Removing must reach the same source the handler was added to; replacing ImageSource
            // in between leaves the handler attached to the old source.
            remove
            {
                ((GdiPlusRasterSource)ImageSource).StreamLoading -= value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GdiPlusRasterLayer"/> class.
        /// </summary>
        public GdiPlusRasterLayer()
            : this(string.Empty)
        { }

        /// <summary>
        /// Initializes a new instance of the GdiPlusRasterLayer class using a full path for the raster data to render.
        /// </summary>
        /// <param name="pathFilename">A <see cref="System.String"/> that contains the full path to the raster data.</param>
        public GdiPlusRasterLayer(string pathFilename)
        {
            // The parameterless constructor lands here with an empty path, so the layer always has
            // a source even before a file is chosen.
            ImageSource = new GdiPlusRasterSource(pathFilename);
        }

        /// <summary>
        /// Initializes a new instance of the GdiPlusRasterLayer class using a full path for the raster data and another full path to a world file.
        /// </summary>
        /// <param name="pathFilename">A <see cref="System.String"/> that contains the full path to the raster data.</param>
        /// <param name="worldfilePathFilename">A <see cref="System.String"/> that contains the full path to world file.</param>
        public GdiPlusRasterLayer(string pathFilename, string worldfilePathFilename)
        {
            ImageSource = new GdiPlusRasterSource(pathFilename, worldfilePathFilename);
        }

        /// <summary>
        /// Initializes a new instance of the GdiPlusRasterLayer class using a full path for the raster data to render and the world extent for this raster.
        /// </summary>
        /// <param name="pathFilename">A <see cref="System.String"/> that contains the full path to the raster data.</param>
        /// <param name="imageExtent">The <see cref="RectangleShape"/> of world extent.</param>
        public GdiPlusRasterLayer(string pathFilename, RectangleShape imageExtent)
        {
            ImageSource = new GdiPlusRasterSource(pathFilename, imageExtent);
        }

        /// <summary>
        /// Gets a value indicating whether the bounding box of the current <see cref="GdiPlusRasterLayer"/> has been set.
        /// </summary>
        public override bool HasBoundingBox
        {
            // Always true, whatever the source's extent or world file, so callers never treat this
            // layer as lacking a bounding box.
            get { return true; }
        }

        /// <summary>
        /// Gets or sets the full path to the raster data to render.
        /// </summary>
        public string PathFilename
        {
            get { return ((GdiPlusRasterSource)ImageSource).PathFilename; }
            // Setting the path writes through to the source; the layer keeps no copy of its own.
            set { ((GdiPlusRasterSource)ImageSource).PathFilename = value; }
        }

        /// <summary>
        /// Gets or sets the mode used to draw the layer.
        /// </summary>
        /// <value>The interpolation mode.</value>
        public InterpolationMode InterpolationMode
        {
            get { return interpolationMode; }
            set { interpolationMode = value; }
        }

        [Obfuscation(Exclude = true)]
        private InterpolationMode interpolationMode;

        /// <summary>
        /// The core drawing method.
        /// </summary>
        /// <param name="canvas">The geocanvas.</param>
        /// <param name="labelsInAllLayers">The labels in all layers.</param>
        protected override void DrawCore(GeoCanvas canvas, System.Collections.ObjectModel.Collection<SimpleCandidate> labelsInAllLayers)
        {
            // Only a GdiPlusGeoCanvas takes the interpolation mode; other canvases draw with their
            // own setting and the property is ignored.
            GdiPlusGeoCanvas gdiPlusGeoCanvas = canvas as GdiPlusGeoCanvas;
            if (gdiPlusGeoCanvas != null) gdiPlusGeoCanvas.InterpolationMode = InterpolationMode;
            // The mode is set before the base draw so the raster is drawn with it.
            base.DrawCore(canvas, labelsInAllLayers);
        }
    }
}
