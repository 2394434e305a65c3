namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for the RadarUpdating event of the NOAA radar raster source; a handler sets
    /// Cancel to keep the image the source has.
    /// </summary>
    [System.Serializable]
    public class RadarUpdatingNoaaRadarRasterSourceEventArgs : System.EventArgs
    {
        private bool cancel;

        /// <summary>
        /// Initializes a new instance of the RadarUpdatingNoaaRadarRasterSourceEventArgs class.
        /// </summary>
        public RadarUpdatingNoaaRadarRasterSourceEventArgs()
        {
            cancel = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to cancel the update.
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
    }
}
