using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Event arguments to pass when finishing to drawing layers.
    /// </summary>
    [Serializable]
    public class LayerDrawnEventArgs : EventArgs
    {
        [Obfuscation(Exclude = true)]
        private Layer currentLayer;
        [Obfuscation(Exclude = true)]
        private RectangleShape worldExtent;
        /// <summary>
        /// Held as object so the image type produced by whichever drawing code ran can be passed;
        /// readers cast it back to that type.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private object nativeImage;

        /// <summary>Empty constructor.</summary>
        public LayerDrawnEventArgs()
            : this(null, new RectangleShape(), null)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="LayerDrawnEventArgs"/> class.</summary>
        /// <param name="currentLayer">The current layer.</param>
        /// <param name="worldExtent">The world extent.</param>
        /// <param name="nativeImage">The native image.</param>
        public LayerDrawnEventArgs(Layer currentLayer, RectangleShape worldExtent, Object nativeImage)
        {
            // Values are stored as given with no checks; the parameterless constructor itself
            // passes a null layer, a null image and an empty RectangleShape.
            this.currentLayer = currentLayer;
            this.worldExtent = worldExtent;
            this.nativeImage = nativeImage;
        }

        /// <summary>Gets or sets the current layer.</summary>
        /// <value>The current layer.</value>
        public Layer CurrentLayer
        {
            get { return currentLayer; }
            set { currentLayer = value; }
        }

        /// <summary>Gets or sets the world extent.</summary>
        /// <value>The world extent.</value>
        public RectangleShape WorldExtent
        {
            get { return worldExtent; }
            set { worldExtent = value; }
        }

        /// <summary>Gets or sets the native image.</summary>
        /// <value>The native image.</value>
        public Object NativeImage
        {
            get { return nativeImage; }
            set { nativeImage = value; }
        }
    }
}
