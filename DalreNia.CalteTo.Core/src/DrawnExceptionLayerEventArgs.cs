using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// An event argument that has information for a drawn exception layer Event.
    /// </summary>
    [Serializable]
    public class DrawnExceptionLayerEventArgs : EventArgs
    {
        [Obfuscation(Exclude = true)]
        private Exception exception;
        /// <summary>
        /// Serializing these args also serializes the canvas and the exception, so both must be
        /// serializable at run time or serialization throws.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private GeoCanvas canvas;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Object"/> class.
        /// </summary>
        public DrawnExceptionLayerEventArgs()
        { }

        /// <summary>
        /// Gets or sets an exception.
        /// </summary>
        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }
        /// <summary>
        /// Gets or sets a canvas.
        /// </summary>
        public GeoCanvas Canvas
        {
            get { return canvas; }
            set { canvas = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Object"/> class.
        /// </summary>
        /// <param name="canvas">The canvas of the GeoImage.</param>
        /// <param name="exception">The exception occurs at the layer.</param>
        public DrawnExceptionLayerEventArgs(GeoCanvas canvas, Exception exception)
        {
            // Stores both references as given with no null check. The parameterless constructor
            // leaves both null.
            this.canvas = canvas;
            this.exception = exception;
        }
    }
}
