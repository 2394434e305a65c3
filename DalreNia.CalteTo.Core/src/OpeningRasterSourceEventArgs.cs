using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for the OpeningRasterSource  event.
    /// </summary>
    [Serializable]
    public class OpeningRasterSourceEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the OpeningRasterSourceEventArgs class.
        /// </summary>
        public OpeningRasterSourceEventArgs()
            : base()
        {
        }
    }
}
