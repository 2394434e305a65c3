using System;
using System.Net;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// This event fires while loading a web projection process.
    /// </summary>
    [Serializable]
    public class SendingWebRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Excluding this field from renaming keeps its name the same in serialized data for this
        /// serializable type.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private WebRequest webRequest;

        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public SendingWebRequestEventArgs()
        { }

        /// <summary>
        /// Constructor that takes a webRequest parameter
        /// </summary>
        /// <param name="webRequest">The WebRequest object</param>
        public SendingWebRequestEventArgs(WebRequest webRequest)
        {
            // A null request is stored as given; handlers read and may replace it through
            // WebRequest before it is sent.
            this.webRequest = webRequest;
        }

        /// <summary>
        /// <see cref="WebRequest"/>
        /// </summary>
        public WebRequest WebRequest
        {
            get { return webRequest; }
            set { webRequest = value; }
        }
    }
}
