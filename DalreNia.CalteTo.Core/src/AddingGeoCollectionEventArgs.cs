using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents the arguments of the AddingGeoCollection event.
    /// </summary>
    [Serializable]
    public class AddingGeoCollectionEventArgs : EventArgs
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private object item;

        /// <summary>
        /// Creates a new instance of the AddingGeoCollectionEventArgs class.
        /// </summary>
        public AddingGeoCollectionEventArgs() : this(null) { }

        /// <summary>
        /// Creates a new instance of the AddingGeoCollectionEventArgs class with the specified item.
        /// </summary>
        /// <param name="item">
        /// A geoCollection add item.
        /// </param>
        public AddingGeoCollectionEventArgs(object item)
        {
            // Item may be null, and the parameterless constructor passes null. It stays settable
            // after construction, so handlers can change it.
            this.item = item;
        }

        /// <summary>
        /// Represents an item in a GeoCollection.
        /// </summary>
        public object Item
        {
            get { return item; }
            set { item = value; }
        }
    }
}
