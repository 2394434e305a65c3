using System;
using System.Net;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a TiledWmsLayer notification message arguement.
    /// </summary>
    [Serializable]
    public class SentRequestTiledWmsLayerEventArgs : EventArgs
    {
        [Obfuscation(Exclude = true)]
        private HttpWebResponse response;

        /// <summary>
        /// Initializes a new instance of <see cref="SentRequestTiledWmsLayerEventArgs"/> class.
        /// </summary>
        public SentRequestTiledWmsLayerEventArgs()
        { }

        /// <summary>
        /// Initializes a new instance of <see cref="SentRequestTiledWmsLayerEventArgs"/> class.
        /// </summary>
        /// <param name="response">An instance of <see cref="HttpWebResponse"/>.</param>
        public SentRequestTiledWmsLayerEventArgs(HttpWebResponse response)
        {
            // Only the reference is kept. This class never disposes the response, so disposing it
            // is left to whoever holds it.
            this.response = response;
        }

        /// <summary>
        /// Gets or sets an instance of <see cref="HttpWebResponse"/> that is the response of the tiled wms server.
        /// </summary>
        public HttpWebResponse Response
        {
            get { return response; }
            // Handlers may replace the response seen by later readers of this argument.
            set { response = value; }
        }
    }
}
