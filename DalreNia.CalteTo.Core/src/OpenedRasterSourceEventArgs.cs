using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for the OpenedRasterSource event.
    /// </summary>
    [Serializable]
    public class OpenedRasterSourceEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the OpenedRasterSourceEventArgs class.
        /// </summary>
        public OpenedRasterSourceEventArgs()
            : base()
        {
        }
    }
}
