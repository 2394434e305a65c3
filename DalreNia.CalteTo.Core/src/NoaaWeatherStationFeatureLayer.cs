using System;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A layer for showing current real-time observation reports from Noaa weather stations around the world.
    /// </summary>
    [Serializable]
    public class NoaaWeatherStationFeatureLayer : FeatureLayer
    {
        /// <summary>
        /// Initializes a new instance of the NoaaWeatherStationFeatureLayer class.
        /// </summary>
        public NoaaWeatherStationFeatureLayer()
        {
            // A 40 percent drawing margin lets station symbols near the edge of the view still be
            // drawn.
            Name = "NOAA Weather Stations";
            NoaaWeatherStationFeatureSource source = new NoaaWeatherStationFeatureSource();
            FeatureSource = source;
            DrawingMarginPercentage = 40;
        }

        /// <summary>
        /// Opens the layer.
        /// </summary>
        protected override void OpenCore()
        {
            ((NoaaWeatherStationFeatureSource)FeatureSource).StationsUpdated -= NoaaWeatherStationFeatureLayer_StationsUpdated;
            ((NoaaWeatherStationFeatureSource)FeatureSource).StationsUpdated += NoaaWeatherStationFeatureLayer_StationsUpdated;
            base.OpenCore();
        }

        /// <summary>
        /// Draws the current layer.
        /// </summary>
        /// <param name="canvas">The canvas to be drawn to.</param>
        /// <param name="labelsInAllLayers">The labels in all layers.</param>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            base.DrawCore(canvas, labelsInAllLayers);
        }

        private void NoaaWeatherStationFeatureLayer_StationsUpdated(object sender, StationsUpdatedNoaaWeatherStationFeatureSourceEventArgs e)
        {
            // A redraw is requested with a 10-second delay after the station data updates.
            RequestDrawing(new TimeSpan(0, 0, 10));
        }

        /// <summary>
        /// Closes the layer.
        /// </summary>
        protected override void CloseCore()
        {
            ((NoaaWeatherStationFeatureSource)FeatureSource).StationsUpdated -= NoaaWeatherStationFeatureLayer_StationsUpdated;
            // The handler is detached on close so a closed layer does not request redraws.
            base.CloseCore();
        }
    }
}
