using System;
using System.Collections.Generic;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides additional event data for the AdornmentLayersDrawn event.
    /// </summary>
    [Serializable]
    public class AdornmentLayersDrawnEventArgs : EventArgs
    {
        /// <summary>
        /// Holds whatever enumerable was passed, without copying. The parameterless constructor
        /// supplies an empty GeoCollection, so it is non-null unless null is passed in or set.
        /// </summary>
        [ObfuscationAttribute(Exclude = true)]
        private IEnumerable<AdornmentLayer> adornmentLayers;

        /// <summary>
        /// Initializes a new instance of the AdornmentLayersDrawnEventArgs class with an empty collection of AdornmentLayers.
        /// </summary>
        public AdornmentLayersDrawnEventArgs() : this(new GeoCollection<AdornmentLayer>())
        {

        }

        /// <summary>
        /// Initializes a new instance of the AdornmentLayersDrawnEventArgs class using a IEnumerable of AdornmentLayers.
        /// </summary>
        public AdornmentLayersDrawnEventArgs(IEnumerable<AdornmentLayer> adornmentLayers)
        {
            this.adornmentLayers = adornmentLayers;
        }

        /// <summary>
        /// Gets Or Sets the IEnumerable of AdornmentLayers.
        /// </summary>
        public IEnumerable<AdornmentLayer> AdornmentLayers
        {
            get { return adornmentLayers; }
            set { adornmentLayers = value; }
        }
    };
}
