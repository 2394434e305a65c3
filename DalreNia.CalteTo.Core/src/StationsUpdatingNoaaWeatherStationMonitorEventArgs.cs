namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for the StationsUpdatingNoaaWeatherStationMonitorEventArgs.
    /// </summary>
    [System.Serializable]
    public class StationsUpdatingNoaaWeatherStationMonitorEventArgs : System.EventArgs
    {
        /// <summary>
        /// Starts false, so the update goes ahead unless a handler sets Cancel.
        /// </summary>
        private bool cancel;

        /// <summary>
        /// Initializes a new instance of the StationsUpdatingNoaaWeatherStationMonitorEventArgs class.
        /// </summary>
        public StationsUpdatingNoaaWeatherStationMonitorEventArgs()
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
