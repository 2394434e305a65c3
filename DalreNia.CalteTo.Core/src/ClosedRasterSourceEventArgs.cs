using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Arguments for the ClosedRasterSource event
    /// </summary>
    [Serializable]
    public class ClosedRasterSourceEventArgs : EventArgs
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ClosedRasterSourceEventArgs()
            : base()
        {
        }
    }
}
