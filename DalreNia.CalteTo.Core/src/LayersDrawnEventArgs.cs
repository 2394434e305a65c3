using System;
using System.Collections.Generic;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for LayersDrawn event.
    /// </summary>
    [Serializable]
    public class LayersDrawnEventArgs : EventArgs
    {
        /// <summary>
        /// With the parameterless constructor, Layers starts as an empty array rather than null,
        /// WorldExtent as a default RectangleShape and NativeImage as null.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private IEnumerable<Layer> layers;
        [Obfuscation(Exclude = true)]
        private RectangleShape worldExtent;
        [Obfuscation(Exclude = true)]
        private object nativeImage;

        /// <summary>
        /// Initializes a new instance of LayersDrawnEventArgs class.
        /// </summary>
        public LayersDrawnEventArgs()
            : this(new Layer[0], new RectangleShape(), null)
        { }

        /// <summary>
        /// Initializes a new instance of LayersDrawnEventArgs class with provided parameters.
        /// </summary>
        /// <param name="layers">An IEnumerable of all drawn layers. 
        /// All drawn layers means, layers that get drawn within a LayerOverlay. 
        /// If the LayerOverlay is not greater than map scales defined on each layer itself or not overlaps the extent of the layer, 
        /// then the layer will not be rendered and thus not included in this IEnumerable.
        /// </param>
        /// <param name="worldExtent">The extent in world coordinates of the current map drawing action.</param>
        /// <param name="nativeImage">The image out of the current drawing action.</param>
        public LayersDrawnEventArgs(IEnumerable<Layer> layers, RectangleShape worldExtent, object nativeImage)
        {
            // Arguments are neither checked nor copied, so changes the caller makes to the layer
            // collection show through Layers.
            this.layers = layers;
            this.worldExtent = worldExtent;
            this.nativeImage = nativeImage;
        }

        /// <summary>
        /// Gets or sets world extent.
        /// </summary>
        public RectangleShape WorldExtent
        {
            get { return worldExtent; }
            set { worldExtent = value; }
        }

        /// <summary>
        /// Gets or sets native image.
        /// </summary>
        public object NativeImage
        {
            get { return nativeImage; }
            set { nativeImage = value; }
        }

        /// <summary>
        /// An IEnumerable of all drawn layers.
        /// All drawn layers means, layers that get drawn within a LayerOverlay. 
        /// If the LayerOverlay is not greater than map scales defined on each layer itself or not overlaps the extent of the layer, then the layer will not be rendered and thus not included in this IEnumerable.
        /// </summary>
        public IEnumerable<Layer> Layers
        {
            // Returns the stored reference; a lazily built sequence is evaluated again on each
            // enumeration.
            get { return layers; }
            set { layers = value; }
        }
    }
}
