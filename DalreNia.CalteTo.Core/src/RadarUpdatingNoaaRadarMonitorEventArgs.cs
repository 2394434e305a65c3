namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for the RadarUpdatingNoaaRadarMonitorEventArgs.
    /// </summary>
    [System.Serializable]
    public class RadarUpdatingNoaaRadarMonitorEventArgs : System.EventArgs
    {
        /// <summary>
        /// Starts false, so the radar update goes ahead unless a handler sets Cancel to true.
        /// </summary>
        private bool cancel;

        /// <summary>
        /// Initializes a new instance of the RadarUpdatingNoaaRadarMonitorEventArgs class.
        /// </summary>
        public RadarUpdatingNoaaRadarMonitorEventArgs()
        {
            cancel = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to cancel.
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
    }
}
