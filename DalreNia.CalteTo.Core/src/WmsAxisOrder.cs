using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The order of the coordinates in the BBOX of a WMS request.
    /// </summary>
    [Serializable]
    public enum WmsAxisOrder
    {
        /// <summary>X (easting, longitude) first.</summary>
        Default = 0,
        /// <summary>X (easting, longitude) first.</summary>
        XY = 1,
        /// <summary>Y (northing, latitude) first.</summary>
        YX = 2
    }
}
