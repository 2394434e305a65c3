using System;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A layer that contains the downloaded NOAA standard weather radar overlay.
    /// </summary>
    [Serializable]
    public class NoaaRadarRasterLayer : RasterLayer
    {
        /// <summary>
        /// Initializes an instance of the NoaaRadarRasterLayer class.
        /// </summary>
        public NoaaRadarRasterLayer()
        {
            NoaaRadarRasterSource noaaRadarRasterSource = new NoaaRadarRasterSource();
            ImageSource = noaaRadarRasterSource;
            Name = "NOAA Weather Radar";
        }

        /// <summary>
        /// Opens the layer and make it ready for use.
        /// </summary>
        protected override void OpenCore()
        {
            ((NoaaRadarRasterSource)ImageSource).RadarUpdated -= noaaRadarRasterSource_ImageUpdated;
            ((NoaaRadarRasterSource)ImageSource).RadarUpdated += noaaRadarRasterSource_ImageUpdated;
            base.OpenCore();
        }

        /// <summary>
        /// Closes the layer and release resources.
        /// </summary>
        protected override void CloseCore()
        {
            ((NoaaRadarRasterSource)ImageSource).RadarUpdated -= noaaRadarRasterSource_ImageUpdated;
            base.CloseCore();
        }

        /// <summary>
        /// The draw layer method internal use only.
        /// </summary>
        /// <param name="canvas">The canvas to be drawn to.</param>
        /// <param name="labelsInAllLayers">The labels in all layers.</param>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            base.DrawCore(canvas, labelsInAllLayers);
        }

        private void noaaRadarRasterSource_ImageUpdated(object sender, RadarUpdatedNoaaRadarRasterSourceEventArgs e)
        {
            // A redraw is requested with a 3-second delay after the radar image updates.
            RequestDrawing(new TimeSpan(0,0,3));
        }

        /// <summary>
        /// Gets the bounding box of all features in the feature source.
        /// </summary>
        /// <returns>Returns the boundingbox of current layer.</returns>
        protected override RectangleShape GetBoundingBoxCore()
        {
            // The extent comes from the radar source rather than from the layer.
            return ((NoaaRadarRasterSource)ImageSource).GetBoundingBox();
        }

        /// <summary>
        /// Gets whether the layer has a bounding box.
        /// </summary>
        public override bool HasBoundingBox
        {
            get { return true; }
        }
    }
}
