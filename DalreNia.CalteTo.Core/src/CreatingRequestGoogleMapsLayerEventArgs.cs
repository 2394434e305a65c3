using System;
using System.Linq;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Event arguments for CreatingRequestGoogleMapsLayer event.
    /// </summary>
    [Serializable]
    public class CreatingRequestGoogleMapsLayerEventArgs : EventArgs
    {
        [Obfuscation(Exclude = true)]
        private Uri requestUri;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public CreatingRequestGoogleMapsLayerEventArgs()
            : this(null)
        {
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="requestUri">Request Uri value to initialize from.</param>
        public CreatingRequestGoogleMapsLayerEventArgs(Uri requestUri)
        {
            this.requestUri = requestUri;
        }

        /// <summary>
        /// Gets or sets the request Uri.
        /// </summary>
        public Uri RequestUri
        {
            get { return requestUri; }
            // Handlers may replace the Uri here; the setter accepts any value, including null.
            set { requestUri = value; }
        }
    }
}
