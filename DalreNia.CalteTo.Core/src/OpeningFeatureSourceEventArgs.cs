using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for the OpeningFeatureSource event, raised before a feature source opens.
    /// </summary>
    [Serializable]
    public class OpeningFeatureSourceEventArgs : EventArgs
    {
        public OpeningFeatureSourceEventArgs()
        {
        }
    }
}
