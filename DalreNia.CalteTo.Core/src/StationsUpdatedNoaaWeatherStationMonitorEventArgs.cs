namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for the StationsUpdatedNoaaWeatherStationMonitorEventArgs.
    /// </summary>
    [System.Serializable]
    public class StationsUpdatedNoaaWeatherStationMonitorEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the StationsUpdatedNoaaWeatherStationMonitorEventArgs class.
        /// </summary>
        public StationsUpdatedNoaaWeatherStationMonitorEventArgs()
        {
        }
    }
}
