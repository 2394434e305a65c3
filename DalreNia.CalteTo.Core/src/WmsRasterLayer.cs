using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a WMS layer.
    /// </summary>
    [Serializable]
    public class WmsRasterLayer : RasterLayer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WmsRasterLayer"/> class. 
        /// </summary>
        public WmsRasterLayer()
            : this((Uri)null, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WmsRasterLayer"/> class with a specific Uri.
        /// </summary>
        /// <param name="uri">An uri of the WMS server.</param>
        public WmsRasterLayer(Uri uri)
            : this(uri, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WmsRasterLayer"/> class with a specific uri and web proxy.
        /// </summary>
        /// <param name="uri">An uri of the WMS server.</param>
        /// <param name="proxy">A web proxy for the HTTP requests.</param>
        public WmsRasterLayer(Uri uri, WebProxy proxy)
        {
            // Every property, event and query below casts ImageSource to WmsRasterSource, so this
            // source must be set here and not replaced with another kind of raster source, or each
            // member throws InvalidCastException.
            WmsRasterSource wmsRasterSource = new WmsRasterSource(uri, proxy);
            // Passing a null uri and proxy is allowed at construction; the Uri setter is the only
            // member here that validates the address.
            ImageSource = wmsRasterSource;
        }

        /// <summary>
        /// Gets or sets the uri of the WMS server.
        /// </summary>
        public Uri Uri
        {
            get
            {
                return ((WmsRasterSource)ImageSource).Uri;
            }
            set
            {
                // Validation runs before the source is touched, so a rejected uri leaves the
                // previous address in place.
                Validators.CheckUriIsValid(value);

                ((WmsRasterSource)ImageSource).Uri = value;
            }
        }

        /// <summary>
        /// Gets a collection of the active layers from the WMS server.
        /// </summary>
        public Collection<string> ActiveLayerNames
        {
            get
            {
                // The collection belongs to the source, so adding or removing names here changes
                // what later requests ask for.
                return ((WmsRasterSource)ImageSource).ActiveLayerNames;
            }
        }

        /// <summary>
        /// Gets a collection of the active styles from the WMS server.
        /// </summary>
        public Collection<string> ActiveStyleNames
        {
            get
            {
                // Like the layer names, this collection belongs to the source and edits to it
                // change later requests.
                return ((WmsRasterSource)ImageSource).ActiveStyleNames;
            }
        }

        /// <summary>
        /// Gets or sets the preferred format for the output from the WMS server.
        /// </summary>
        public string OutputFormat
        {
            get
            {
                return ((WmsRasterSource)ImageSource).OutputFormat;
            }
            set
            {
                ((WmsRasterSource)ImageSource).OutputFormat = value;
            }
        }

        /// <summary>
        /// Gets or sets the credential info when send request to WMS server.
        /// </summary>
        public ICredentials Credentials
        {
            get
            {
                return ((WmsRasterSource)ImageSource).Credentials;
            }
            set
            {
                ((WmsRasterSource)ImageSource).Credentials = value;
            }
        }

        /// <summary>
        /// Gets or sets a value whether the background of the layer is transparent.
        /// </summary>
        public bool IsTransparent
        {
            get
            {
                return ((WmsRasterSource)ImageSource).IsTransparent;
            }
            set
            {
                ((WmsRasterSource)ImageSource).IsTransparent = value;
            }
        }

        /// <summary>
        /// Gets or sets the proxy server used to request WMS server.
        /// </summary>
        public WebProxy Proxy
        {
            get
            {
                return ((WmsRasterSource)ImageSource).Proxy;
            }
            set
            {
                ((WmsRasterSource)ImageSource).Proxy = value;
            }
        }

        /// <summary>
        /// Gets or sets the Coordinate Reference System (CRS) of the requested WMS layer.
        /// </summary>
        public string Crs
        {
            get
            {
                return ((WmsRasterSource)ImageSource).Crs;
            }
            set
            {
                ((WmsRasterSource)ImageSource).Crs = value;
            }
        }

        /// <summary>
        /// Gets or sets the request time out value in seconds.
        /// </summary>
        public int TimeoutInSecond
        {
            get
            {
                return ((WmsRasterSource)ImageSource).TimeoutInSecond;
            }
            set
            {
                ((WmsRasterSource)ImageSource).TimeoutInSecond = value;
            }
        }

        /// <summary>
        /// Gets or sets the preferred format to be returned when a server exception is generated. 
        /// </summary>
        public string Exceptions
        {
            get
            {
                return ((WmsRasterSource)ImageSource).Exceptions;
            }
            set
            {
                ((WmsRasterSource)ImageSource).Exceptions = value;
            }
        }

        /// <summary>
        /// Gets or sets the capabilities cache time interval value.
        /// </summary>
        public TimeSpan CapabilitesCacheTimeOut
        {
            get
            {
                // The layer spells the property TimeOut while the source spells it Timeout; both
                // names refer to the same value.
                return ((WmsRasterSource)ImageSource).CapabilitesCacheTimeout;
            }
            set
            {
                ((WmsRasterSource)ImageSource).CapabilitesCacheTimeout = value;
            }
        }

        /// <summary>
        /// Gets a collection of the additional parameters. 
        /// </summary>
        public Dictionary<string, string> Parameters
        {
            get
            {
                // Entries added to this dictionary go to the source directly, with no copy in
                // between.
                return ((WmsRasterSource)ImageSource).Parameters;
            }
        }

        /// <summary>
        /// Gets a Boolean value if the WmsLayer has a bounding box. Always return true. 
        /// </summary>
        public override bool HasBoundingBox
        {
            // Returns true even before the layer is opened or a uri is set.
            get { return true; }
        }

        /// <summary>
        /// Gets or sets the axis order of the OGC WMS layer.
        /// </summary>
        public WmsAxisOrder AxisOrder
        {
            get
            {
                return ((WmsRasterSource)ImageSource).AxisOrder;
            }
            set
            {
                ((WmsRasterSource)ImageSource).AxisOrder = value;
            }
        }

        /// <summary>
        /// An event that will be fired before the HTTP request is sent to the remote server to get image for the WMS layer.
        /// </summary>
        public event EventHandler<SendingWebRequestEventArgs> SendingWebRequest
        {
            // Handlers are stored on the source, not the layer, so they keep firing for requests
            // the source makes on its own.
            add
            {
                ((WmsRasterSource)ImageSource).SendingWebRequest += value;
            }
            remove
            {
                ((WmsRasterSource)ImageSource).SendingWebRequest -= value;
            }
        }

        /// <summary>
        /// An event that will be fired after the HTTP request is sent to the remote server to get image for the WMS layer. 
        /// </summary>
        public event EventHandler<SentWebRequestEventArgs> SentWebRequest
        {
            add
            {
                ((WmsRasterSource)ImageSource).SentWebRequest += value;
            }
            remove
            {
                ((WmsRasterSource)ImageSource).SentWebRequest -= value;
            }
        }

        /// <summary>
        /// Gets the available layer names from the WMS server. 
        /// </summary>
        /// <returns>A collection contains all the layer names.</returns>
        public Collection<string> GetServerLayerNames()
        {
            // Server queries need the source to be open first; each query below repeats this
            // check, so Open must be called beforehand.
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);

            return ((WmsRasterSource)ImageSource).GetServerLayerNames();
        }

        /// <summary>
        /// Gets the available style names from the WMS server.
        /// </summary>
        /// <returns>A collection contains all the style names.</returns>
        public Collection<string> GetServerStyleNames()
        {
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);

            return ((WmsRasterSource)ImageSource).GetServerStyleNames();
        }

        /// <summary>
        /// Gets the available output formats from the WMS server. The formats can be used as parameters to request the WMS layer.
        /// </summary>
        /// <returns>A collection contains all the output formats.</returns>
        public Collection<string> GetServerOutputFormats()
        {
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);

            return ((WmsRasterSource)ImageSource).GetServerOutputFormats();
        }

        /// <summary>
        /// Gets the available CRSs from the WMS server. The CRSs can be used as parameters to request the WMS layer.
        /// </summary>
        /// <returns>A collection contains all the CRSs.</returns>
        public Collection<string> GetServerCrss()
        {
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);

            return ((WmsRasterSource)ImageSource).GetServerCrss();
        }

        /// <summary>
        /// Gets the available exception formats from the WMS server. The formats can be used as parameters when requesting the WMS layer.
        /// </summary>
        /// <returns>A collection contains all the exception formats.</returns>
        public Collection<string> GetServerExceptionFormats()
        {
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);

            return ((WmsRasterSource)ImageSource).GetServerExceptionFormats();
        }

        /// <summary>
        /// Gets the WMS server version.
        /// </summary>
        /// <returns>A string value shows the WMS server version.</returns>
        public string GetServiceVersion()
        {
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);

            return ((WmsRasterSource)ImageSource).GetServiceVersion();
        }

        /// <summary>
        /// Gets the available feature info formats from the WMS server. The formats can be used as parameters when requesting the WMS layer.
        /// </summary>
        /// <returns>A collection contains all the feature info formats.</returns>
        public Collection<string> GetServerFeatureInfoFormats()
        {
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);

            return ((WmsRasterSource)ImageSource).GetServerFeatureInfoFormats();
        }

        /// <summary>
        /// Gets the WMS server capabilities XML string.
        /// </summary>
        /// <returns>A string value shows the WMS server capabilities XML.</returns>
        public string GetServerCapabilitiesXml()
        {
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);

            return ((WmsRasterSource)ImageSource).GetServerCapabilitiesXml();
        }

        /// <summary>
        /// Gets the URL request for the latest WMS layer parameters.
        /// </summary>
        /// <param name="worldExtent">A bounding box of the WMS layer.</param>
        /// <param name="canvasWidth">The width of the canvas in pixel.</param>
        /// <param name="canvasHeight">The height of the canvas in pixel.</param>
        /// <returns>A URL request string.</returns>
        public string GetRequestUrl(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            // Kept separate from the virtual core method so subclasses can change URL building
            // while callers keep one entry point.
            return GetRequestUrlCore(worldExtent, canvasWidth, canvasHeight);
        }

        /// <summary>
        /// Gets the URL request for the last WMS layer parameters.
        /// </summary>
        /// <param name="worldExtent">A bounding box of the WMS layer.</param>
        /// <param name="canvasWidth">The width of the canvas in pixel.</param>
        /// <param name="canvasHeight">The height of the canvas in pixel.</param>
        /// <returns>A URL request string.</returns>
        protected virtual string GetRequestUrlCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            // Width and height are both checked with the cell width rule; the canvasHeight name is
            // passed so an error reports the right argument.
            Validators.CheckCellWidth(canvasWidth, "canvasWidth");
            Validators.CheckCellWidth(canvasHeight, "canvasHeight");
            // Arguments are checked before the open state, so a bad size is reported first even on
            // a closed layer.
            Validators.CheckRasterSourceIsOpen(ImageSource.IsOpen);


            return ((WmsRasterSource)ImageSource).GetRequestUrl(worldExtent, canvasWidth, canvasHeight);
        }

        /// <summary>
        /// Sends a GetFeatureInfo request to WMS server and return the requested layer or symbol attributes information in specific screen point.
        /// </summary>
        /// <param name="screenPointF">A screen point value.</param>
        /// <returns>A dictionary contains the requested layer or symbol attributes information.</returns>
        public Dictionary<string, Collection<Feature>> GetFeatureInfo(ScreenPointF screenPointF)
        {
            // Defaults to the "text/xml" info format and at most 1 feature.
            return GetFeatureInfo(screenPointF, "text/xml", 1);
        }

        /// <summary>
        /// Sends a GetFeatureInfo request to WMS server and return the requested layer or symbol attributes information in specific screen point.
        /// </summary>
        /// <param name="screenPointF">A screen point value.</param>
        /// <param name="infoFormat">The preferred feature info format should be returned from WMS server.</param>
        /// <returns>A dictionary contains the requested layer or symbol attributes information.</returns>
        public Dictionary<string, Collection<Feature>> GetFeatureInfo(ScreenPointF screenPointF, string infoFormat)
        {
            return GetFeatureInfo(screenPointF, infoFormat, 1);
        }

        /// <summary>
        /// Sends a GetFeatureInfo request to WMS server and return the requested layer or symbol attributes information in specific screen point.
        /// </summary>
        /// <param name="screenPointF">A screen point value.</param>
        /// <param name="maxFeatures">The maximum number features for feature info request.</param>
        /// <returns>A dictionary contains the requested layer or symbol attributes information.</returns>
        public Dictionary<string, Collection<Feature>> GetFeatureInfo(ScreenPointF screenPointF, int maxFeatures)
        {
            return GetFeatureInfo(screenPointF, "text/xml", maxFeatures);
        }

        /// <summary>
        /// Sends a GetFeatureInfo request to WMS server and return the requested layer or symbol attributes information in specific screen point.
        /// </summary>
        /// <param name="screenPointF">A screen point value.</param>
        /// <param name="infoFormat">The preferred feature info format should be returned from WMS server.</param>
        /// <param name="maxFeatures">The maximum number features for feature info request.</param>
        /// <returns>A dictionary contains the requested layer or symbol attributes information.</returns>
        public Dictionary<string, Collection<Feature>> GetFeatureInfo(ScreenPointF screenPointF, string infoFormat, int maxFeatures)
        {
            // Unlike the other server queries, this overload does not check that the source is
            // open before passing the call on.
            return ((WmsRasterSource)ImageSource).GetFeatureInfo(screenPointF, infoFormat, maxFeatures);
        }
    }
}
