using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents the event args when Clearing items happened on GeoCollection.
    /// </summary>
    [Serializable]
    public class ClearingItemsGeoCollectionEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the ClearingItemsGeoCollectionEventArgs class.
        /// </summary>
        public ClearingItemsGeoCollectionEventArgs()
        { }
    }
}
