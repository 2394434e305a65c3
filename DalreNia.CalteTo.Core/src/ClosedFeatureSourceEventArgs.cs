using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for FeatureSource Closed Event
    /// </summary>
    [Serializable]
    public class ClosedFeatureSourceEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the <see cref="ClosedFeatureSourceEventArgs"/> instance.
        /// </summary>
        public ClosedFeatureSourceEventArgs()
            : base()
        {
        }
    }
}
