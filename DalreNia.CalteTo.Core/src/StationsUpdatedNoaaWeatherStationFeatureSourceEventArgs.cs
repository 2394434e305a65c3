using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Carries no data: raised after the source has taken the monitor's new stations and rebuilt
    /// its index.
    /// </summary>
    [Serializable]
    internal class StationsUpdatedNoaaWeatherStationFeatureSourceEventArgs : EventArgs
    {
        public StationsUpdatedNoaaWeatherStationFeatureSourceEventArgs()
        {
        }
    }
}
