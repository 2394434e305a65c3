using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Forms;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a feature layer backed by a service which exposes features via WFS 
    /// </summary>
    [Serializable]
    public class WfsFeatureLayer : FeatureLayer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WfsFeatureLayer"/> class.
        /// </summary>
        public WfsFeatureLayer()
            : this(null, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WfsFeatureLayer"/> class.
        /// </summary>
        /// <param name="serviceLocationUrl">The location of the WFS-based service.</param>
        /// <param name="typeName">Type name within wfs service that is the featuresource</param>
        public WfsFeatureLayer(string serviceLocationUrl, string typeName)
        {
            // Every property and event below casts FeatureSource back to WfsFeatureSource, so
            // assigning a different kind of source later makes them throw InvalidCastException.
            // The parameterless constructor passes null for both the URL and the type name.
            FeatureSource = new WfsFeatureSource(serviceLocationUrl, typeName);
        }

        /// <summary>
        /// Gets the last XML response.
        /// </summary>
        /// <value>The last XML response.</value>
        public string LastXmlResponse
        { get { return ((WfsFeatureSource)FeatureSource).LastXmlResponse; } }

        /// <summary>
        /// Gets or sets the base service URL.
        /// </summary>
        /// <value>The service location URL.</value>
        public string ServiceLocationUrl
        {
            // Reads and writes go straight to the feature source; the layer keeps no copy of its
            // own.
            get
            { return ((WfsFeatureSource)FeatureSource).ServiceLocationUrl; }
            set
            { ((WfsFeatureSource)FeatureSource).ServiceLocationUrl = value; }
        }

        /// <summary>
        /// Gets or sets the type name.
        /// </summary>
        /// <value>The type name.</value>
        public string TypeName
        {
            get
            { return ((WfsFeatureSource)FeatureSource).TypeName; }
            set
            { ((WfsFeatureSource)FeatureSource).TypeName = value; }
        }

        /// <summary>
        /// Gets or sets the timeout in seconds.
        /// </summary>
        /// <value>The timeout in seconds.</value>
        public int TimeoutInSeconds
        { 
            get
            { return ((WfsFeatureSource)FeatureSource).TimeoutInSeconds; } 
            set
            { ((WfsFeatureSource)FeatureSource).TimeoutInSeconds = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has bounding box.
        /// </summary>
        /// <value><c>true</c> if this instance has bounding box; otherwise, <c>false</c>.</value>
        public override bool HasBoundingBox
        { get { return true; } }

        /// <summary>
        /// Gets or sets the proxy information for web requests.
        /// </summary>
        /// <value>The web proxy.</value>
        public WebProxy WebProxy
        {
            get { return ((WfsFeatureSource)FeatureSource).WebProxy; }
            set { ((WfsFeatureSource)FeatureSource).WebProxy = value; }
        }

        /// <summary>
        /// Occurs when sending web request.
        /// </summary>
        public event EventHandler<SendingWebRequestEventArgs> SendingWebRequest 
        {
            // Handlers are attached to the current feature source, not to the layer, so replacing
            // FeatureSource leaves them on the old source.
            add { ((WfsFeatureSource)FeatureSource).SendingWebRequest += value; } 
            remove { ((WfsFeatureSource)FeatureSource).SendingWebRequest -= value; }
        }

        /// <summary>
        /// Occurs when sent web request.
        /// </summary>
        public event EventHandler<SentWebRequestEventArgs> SentWebRequest
        {
            add { ((WfsFeatureSource)FeatureSource).SentWebRequest += value; }
            remove { ((WfsFeatureSource)FeatureSource).SentWebRequest -= value; }
        }

        /// <summary>
        /// Gets a document containing a description of what the WFS-based server implements and its capabilities.
        /// </summary>
        /// <param name="serviceLocationUrl">The location of the WFS-based service.</param>
        /// <returns>Returns the XML capabilities document</returns>
        public static string GetCapabilities(string serviceLocationUrl)
        {
            // Null or empty is rejected first; a malformed URL then throws UriFormatException from
            // the Uri constructor.
            Validators.CheckParameterIsNotNullOrEmpty(serviceLocationUrl, "serviceLocationUrl");

            return GetCapabilities(new Uri(serviceLocationUrl));
        }

        /// <summary>
        /// Gets a document containing a description of what the WFS-based server implements and its capabilities.
        /// </summary>
        /// <param name="serverUri">URI of the location of the WFS-based service.</param>
        /// <returns>Returns the XML capabilities document</returns>
        public static string GetCapabilities(Uri serverUri)
        {
            Validators.CheckParameterIsNotNull(serverUri, "serverUri");

            // Uses the source's overload that takes no proxy.
            return WfsFeatureSource.GetCapabilities(serverUri);
        }

        /// <summary>
        /// Gets a document containing a description of what the WFS-based server implements and its capabilities.
        /// </summary>
        /// <param name="serverUri">URI of the location of the WFS-based service.</param>
        /// <param name="webProxy">The proxy information for web service requests.</param>
        /// <returns>Returns the XML capabilities document</returns>
        public static string GetCapabilities(Uri serverUri, WebProxy webProxy)
        {
            Validators.CheckParameterIsNotNull(serverUri, "serverUri");

            // Only the URI is validated; a null webProxy is passed through unchecked.
            return WfsFeatureSource.GetCapabilities(serverUri, webProxy);
        }
     
        /// <summary>
        /// Gets a list of layers from the WFS-based server.
        /// </summary>
        /// <param name="serviceLocationUrl">Uri of the WFS-based server.</param>
        /// <returns>Returns a list of layers from the WFS-based server.</returns>
        public static Collection<string> GetLayers(string serviceLocationUrl)
        {
            Validators.CheckParameterIsNotNullOrEmpty(serviceLocationUrl, "serviceLocationUrl");

            // Goes through the proxy overload with a null proxy, so the string and Uri forms
            // behave alike.
            return GetLayers(new Uri(serviceLocationUrl), null);
        }

        /// <summary>
        /// Gets a list of layers from the WFS-based server.
        /// </summary>
        /// <param name="serverUri">The location of the WFS-based service.</param>
        /// <param name="webProxy">The proxy information for web service requests.</param>
        /// <returns>Returns a list of layers from the WFS-based server.</returns>
        public static Collection<string> GetLayers(Uri serverUri, WebProxy webProxy)
        {
            Validators.CheckParameterIsNotNull(serverUri, "serverUri");

            return WfsFeatureSource.GetLayers(serverUri, webProxy);
        }

        /// <summary>
        /// Gets a list of layers from the WFS-based server.
        /// </summary>
        /// <param name="serverUri">Uri of the WFS-based server.</param>
        /// <returns>Returns a list of layers from the WFS-based server.</returns>
        public static Collection<string> GetLayers(Uri serverUri)
        {
            Validators.CheckParameterIsNotNull(serverUri, "serverUri");

            return GetLayers(serverUri, null);
        }
    }
}
