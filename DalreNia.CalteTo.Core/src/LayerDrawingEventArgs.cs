using System;
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Serializable means every field, including whatever object NativeImage holds, must itself be
    /// serializable when these args are serialized.
    /// </summary>
    [Serializable]
    public class LayerDrawingEventArgs : EventArgs
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private Layer currentLayer;
        [System.Reflection.Obfuscation(Exclude = true)]
        private RectangleShape worldExtent;
        [System.Reflection.Obfuscation(Exclude = true)]
        private object nativeImage;
        /// <summary>
        /// Starts false and nothing here resets it, so a value set by a handler stays on this
        /// instance.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private bool cancel;

        /// <summary>
        /// Initializes a new instance of the <see cref="LayerDrawingEventArgs"/> class. Internal use only.
        /// </summary>
        public LayerDrawingEventArgs()
            : this(null, new RectangleShape(), null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayerDrawingEventArgs"/> class.
        /// </summary>
        /// <param name="currentLayer">Current layer</param>
        /// <param name="worldExtent">World extent</param>
        /// <param name="nativeImage">Native image</param>
        public LayerDrawingEventArgs(Layer currentLayer, RectangleShape worldExtent, object nativeImage)
        {
            // References are stored as given, not copied, so handlers share the caller's layer,
            // extent and image. The parameterless constructor passes a new RectangleShape, so
            // there WorldExtent starts non-null while the layer and image are null.
            this.currentLayer = currentLayer;
            this.worldExtent = worldExtent;
            this.nativeImage = nativeImage;
        }


        /// <summary>
        /// Gets or sets cancel property
        /// </summary>
        /// <returns>Will return true if user cancels the drawing operation.</returns>
        [System.Reflection.Obfuscation(Exclude = true)]
        public bool Cancel { get { return cancel; } set { cancel = value; } }

        /// <summary>
        /// Gets or sets current layer
        /// </summary>
        /// <returns>Layer</returns>
        [System.Reflection.Obfuscation(Exclude = true)]
        public Layer CurrentLayer { get { return currentLayer; } set { currentLayer = value; } }


        /// <summary>
        /// Gets or sets world extent
        /// </summary>
        /// <returns>RectangleShape</returns>
        [System.Reflection.Obfuscation(Exclude = true)]
        public RectangleShape WorldExtent { get { return worldExtent; } set { worldExtent = value; } }

        /// <summary>
        /// Gets or sets native image
        /// </summary>
        /// <returns>Object</returns>
        [System.Reflection.Obfuscation(Exclude = true)]
        public object NativeImage { get { return nativeImage; } set { nativeImage = value; } }
    }
}
