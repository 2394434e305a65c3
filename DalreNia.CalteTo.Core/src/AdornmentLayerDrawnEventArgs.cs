using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a specific event args.
    /// </summary>
    [Serializable]
    public class AdornmentLayerDrawnEventArgs : EventArgs
    {
        /// <summary>
        /// The field name is kept as is so serialized data still matches the field.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private AdornmentLayer adornmentLayer;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdornmentLayerDrawnEventArgs"/> class.
        /// </summary>
        public AdornmentLayerDrawnEventArgs()
        : this(null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdornmentLayerDrawnEventArgs"/> class with a specific adornment layer.
        /// </summary>
        /// <param name="adornmentLayer">An <see cref="AdornmentLayer"/> instance.</param>
        public AdornmentLayerDrawnEventArgs(AdornmentLayer adornmentLayer)
        {
            this.adornmentLayer = adornmentLayer;
        }

        /// <summary>
        /// Gets or sets a value of <see cref="AdornmentLayer"/>.
        /// </summary>
        public AdornmentLayer AdornmentLayer
        {
            get { return this.adornmentLayer; }
            set { this.adornmentLayer = value; }
        }
    }
}
