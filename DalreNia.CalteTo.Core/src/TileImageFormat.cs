using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The image format tiles are kept in.
    /// </summary>
    [Serializable]
    public enum TileImageFormat
    {
        /// <summary>PNG, lossless and with transparency.</summary>
        Png = 0,
        /// <summary>JPEG.</summary>
        Jpeg = 1
    }
}
