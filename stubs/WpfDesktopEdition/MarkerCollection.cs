// Stand-in WPF map control (stubs/WpfDesktopEdition): the markers of a SimpleMarkerOverlay, reached by
// index or by the key they were added with.
using DalreNia.CalteTo.Core;

namespace DalreNia.CalteTo.WpfDesktopEdition
{
    public class MarkerCollection : GeoCollection<Marker>
    {
        /// <summary>
        /// Returns whether a marker has the key.
        /// </summary>
        public bool Contains(string key)
        {
            return ContainsKey(key);
        }

        /// <summary>
        /// Removes the marker with the key; returns false when no marker has it.
        /// </summary>
        public bool Remove(string key)
        {
            int index = GetKeys().IndexOf(key);
            if (index == -1)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }
    }
}
