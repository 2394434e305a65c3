using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides additional event data for the RequestedDataWfsFeatureSource event.
    /// </summary>
    [Serializable]
    public class RequestedDataWfsFeatureSourceEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are fixed at construction. The parameterless constructor sets them to empty
        /// strings rather than null.
        /// </summary>
        [ObfuscationAttribute(Exclude = true)]
        private string xmlResponse;
        [ObfuscationAttribute(Exclude = true)]
        private string serviceUrl;

        /// <summary>
        /// Initializes a new instance of the RequestedDataWfsFeatureSourceEventArgs class.
        /// </summary>
        public RequestedDataWfsFeatureSourceEventArgs() : this(string.Empty, string.Empty)
        { }

        /// <summary>
        /// Initializes a new instance of the RequestedDataWfsFeatureSourceEventArgs class using a string.
        /// </summary>
        public RequestedDataWfsFeatureSourceEventArgs(string serviceUrl, string xmlResponse)
        {
            // Stored without checks, so a null passed here is returned as-is by the getters.
            this.serviceUrl = serviceUrl;
            this.xmlResponse = xmlResponse;
        }

        /// <summary>
        /// Gets the xml returned for the request.
        /// </summary>
        public string XmlResponse
        {
            get { return xmlResponse; }
        }

        /// <summary>
        /// Gets the string that describes the request the WfsFeatureSource issued to grab features.  Useful when caching, etc.
        /// </summary>
        public string ServiceUrl
        {
            get { return serviceUrl; }
        }

    }
}
