/*
 * Event data for a drawing exception: it carries the exception, the GeoCanvas being drawn on and a
 * Cancel flag. All three are plain settable fields, so a handler reads and changes the same object
 * the raiser passed in.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public class DrawingExceptionLayerEventArgs : EventArgs
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private Exception exception;
		[System.Reflection.Obfuscation(Exclude = true)]
        private GeoCanvas canvas;
		[System.Reflection.Obfuscation(Exclude = true)]
        private bool cancel;

        /// <summary>
        /// Leaves canvas and exception null and cancel false until set.
        /// </summary>
        public DrawingExceptionLayerEventArgs()
        {
        }

		public DrawingExceptionLayerEventArgs(GeoCanvas canvas, Exception exception,bool cancel)
        {
            this.canvas = canvas;
            this.exception = exception;
            this.cancel = cancel;
        }

        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }

        public GeoCanvas Canvas
        {
            get { return canvas; }
            set { canvas = value; }
        }

        /// <summary>
        /// Only stored here; any effect of true depends on the code that reads it back after
        /// raising the event.
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
    }
}
