using System;
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents arguments of the AdornmentLayerDrawing event.
    /// </summary>
    [Serializable]
    public class AdornmentLayerDrawingEventArgs : EventArgs
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private AdornmentLayer adornmentLayer;

        /// <summary>
        /// Creates a new instance of the AdornmentLayerDrawingEventArgs class.
        /// </summary>
        public AdornmentLayerDrawingEventArgs() : this(null) { }

        /// <summary>
        /// Creates a new instance of the AdornmentLayerDrawingEventArgs class with the specified adornment layer
        /// </summary>
        /// <param name="adornmentLayer">
        /// An AdornmentLayer class instance.
        /// </param>
        public AdornmentLayerDrawingEventArgs(AdornmentLayer adornmentLayer)
        {
            // The layer may be null, and the parameterless constructor passes null. The setter
            // allows replacing it afterward.
            this.adornmentLayer = adornmentLayer;
        }

        /// <summary>
        /// Gets or sets an AdornmentLayer.
        /// </summary>
        public AdornmentLayer AdornmentLayer
        {
            get { return adornmentLayer; }
            set { adornmentLayer = value; }
        }
    }
}
