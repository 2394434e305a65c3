using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for the radar updated event of the NOAA radar monitor.
    /// </summary>
    [Serializable]
    public class RadarUpdatedNoaaRadarMonitorEventArgs : EventArgs
    {
    }
}
