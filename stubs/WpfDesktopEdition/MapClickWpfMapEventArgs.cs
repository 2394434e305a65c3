// Stand-in WPF map control (stubs/WpfDesktopEdition): the arguments of WpfMap.MapClick.
using System;
using DalreNia.CalteTo.Core;

namespace DalreNia.CalteTo.WpfDesktopEdition
{
    public class MapClickWpfMapEventArgs : EventArgs
    {
        private PointShape worldLocation;

        public MapClickWpfMapEventArgs(PointShape worldLocation)
        {
            this.worldLocation = worldLocation;
        }

        /// <summary>
        /// The clicked place in the map's unit.
        /// </summary>
        public PointShape WorldLocation
        {
            get { return worldLocation; }
        }
    }
}
