using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for the OpenedFeatureSource event, raised after a feature source has opened.
    /// </summary>
    [Serializable]
    public class OpenedFeatureSourceEventArgs : EventArgs
    {
        public OpenedFeatureSourceEventArgs()
        {
        }
    }
}
