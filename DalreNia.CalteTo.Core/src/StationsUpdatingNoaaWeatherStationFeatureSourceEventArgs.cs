/*
 * Event data holding only a Cancel flag, false at construction, which a handler may set for the
 * raiser to read.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    internal class StationsUpdatingNoaaWeatherStationFeatureSourceEventArgs : EventArgs
    {
		private bool cancel;

        public StationsUpdatingNoaaWeatherStationFeatureSourceEventArgs()
        {
            cancel = false;
        }

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
    }
}
