using System;

using System.Net;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents the SentWebRequest event arguments.
    /// </summary>
    [Serializable]
    public class SentWebRequestEventArgs : EventArgs
    {
        [Obfuscation (Exclude = true)]
        private WebResponse response;

        /// <summary>
        /// Initializes a new instance of the SentWebRequestEventArgs class.
        /// </summary>
        public SentWebRequestEventArgs() : this(null) { }

        /// <summary>
        /// Initializes a new instance of the SentWebRequestEventArgs class.
        /// </summary>
        /// <param name="response">The response of the sent web request.</param>
        public SentWebRequestEventArgs(WebResponse response)
        {
            // Null is accepted, and the parameterless constructor passes it, so Response may be
            // null.
            this.response = response;
        }

        /// <summary>
        /// Gets or sets the response of the sent web request.
        /// </summary>
        public WebResponse Response
        {
            get { return response; }
            // The public setter lets any holder of these arguments replace the response after
            // construction.
            set { response = value; }
        }
    }
}
