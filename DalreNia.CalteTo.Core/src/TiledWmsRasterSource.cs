/*
 * Draws a map image for a requested extent by fetching fixed-size tiles from one or more WMS
 * endpoints and stitching them into one PNG-backed GeoImage. Opening the source reads the
 * GetCapabilities document from the first server URI, or from a temp-folder cache while it is
 * fresh, and flattens its layer tree into lists of layer, style, CRS and format names that later
 * requests are checked against. Each image request snaps the extent's scale to the zoom level set
 * and lays a tile matrix over the extent. It then builds and signs one GetMap URL per cell and
 * fetches the cells either on the calling thread or in batches of worker threads, one thread per
 * endpoint. A failed tile gets an embedded placeholder and sets a shared flag that stops batched
 * fetching until the clock's minute changes. GetFeatureInfo reuses the extent stored by the last
 * GetMap call and the canvas size stored by the last GetImageCore call, so both must have run
 * first.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// A tiled raster source that requests its images from a Web Map Service (WMS).
	/// </summary>
	[Serializable]
	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	public class TiledWmsRasterSource : RasterSource
	{
		#region Private Fileds

		/// <summary>
		/// Layer names sent, comma-joined, as LAYERS in every GetMap and GetFeatureInfo URL;
		/// GetImageCore checks them against serverLayerNames before fetching anything.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private Collection<string> activeLayerNames;

		/// <summary>
		/// Style names sent, comma-joined, as STYLES; GetImageCore checks them against
		/// serverStyleNames before fetching.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private Collection<string> activeStyleNames;

		/// <summary>
		/// Capabilities document from the last ProcessCapabilities run. It is not serialized, so
		/// after deserialization GetServerCapabilitiesXml returns an empty string until the source
		/// is opened again.
		/// </summary>
		[NonSerialized]
		private XmlDocument xmlDocument;

		/// <summary>
		/// CRS code such as EPSG:4326. When the axis order was never set explicitly, GetRequestUrl
		/// parses the part after the colon as an integer to choose the BBOX order.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private string crs;

		/// <summary>
		/// Stays null unless the capabilities contain a Capability/Exception element.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private string[] exceptionFormats;

		/// <summary>
		/// Set only by GetMap and read by BuildWmsGetFeatureInfoUri as the BBOX of a feature query.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private RectangleShape currentExtent;

		/// <summary>
		/// Scales that GetScale snaps every requested extent to; the ground size of a tile follows
		/// the snapped scale, not the exact canvas scale.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private ZoomLevelSet zoomLevelSet;

		/// <summary>
		/// Used for the BBOX order only while userSetAxisOrder is true.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private WmsAxisOrder axisOrder;

		/// <summary>
		/// Becomes true only through the AxisOrder setter and is never reset; while it is false,
		/// the BBOX order is derived from crs and version instead of axisOrder.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private bool userSetAxisOrder;

		/// <summary>
		/// How long a cached capabilities file counts as fresh, measured against the file's last
		/// write time.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private TimeSpan capabilitesCacheTimeout;

		/// <summary>
		/// Backing delegate for SendingWebRequest, updated by the compare-exchange loops in the
		/// event accessors.
		/// </summary>
		private System.EventHandler<SendingWebRequestEventArgs> _SendingWebRequest;

		private System.EventHandler<SentWebRequestEventArgs> _SentWebRequest;

		/// <summary>
		/// GetMap endpoints from the capabilities plus one for each extra server URI; its count
		/// sets how many tile threads run per batch. It is null until a capabilities document with
		/// a GetMap HTTP element has been parsed.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private Collection<WmsOnlineResource> wmsRequests;

		[Obfuscation(Exclude = true)]
		private ICredentials credentials;

		/// <summary>
		/// Canvas height of the last GetImageCore call; GetImageHeightCore reports it and feature
		/// queries send it as HEIGHT.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private int height;

		/// <summary>
		/// Set when any tile response was an XML exception report; nothing in this class clears it.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private bool isError;

		/// <summary>
		/// Makes OpenCore parse the capabilities once per instance; OnDeserialized clears it so a
		/// deserialized copy parses again.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private bool hasParsedCapabilities;

		/// <summary>
		/// Set by AddServerErrorBackgroundImage whenever a tile fails. While it is true, GetOneTile
		/// returns placeholders without sending and batched fetches are skipped. All tile threads
		/// share it.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private bool isTimeout;

		/// <summary>
		/// Unit used for the scale math and sent as MAPUNIT; it stays DecimalDegree until GetMap
		/// copies the canvas unit.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private GeographyUnit mapUnit;

		[Obfuscation(Exclude = true)]
		private string outputFormat;

		/// <summary>
		/// Extra query keys that ProcessParameters merges into each GetMap URL, either overriding
		/// the value of a key already in the URL or appending a new key.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private Dictionary<string, string> parameters;

		/// <summary>
		/// Upper-cased CRS codes gathered from layers at every depth, each recorded once.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private Collection<string> serverCrss;

		[Obfuscation(Exclude = true)]
		private Collection<string> serverLayerNames;

		[Obfuscation(Exclude = true)]
		private Collection<string> serverOutputFormats;

		[Obfuscation(Exclude = true)]
		private Collection<string> serverFeatureInfoFormats;

		[Obfuscation(Exclude = true)]
		private Collection<string> serverStyleNames;

		[NonSerialized]
		private WmsServiceDescription serviceDescription;

		/// <summary>
		/// Pixel height requested per tile and the base height that GetBitMapCoveringUncachingTiles
		/// rescales.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private int tileHeight;

		/// <summary>
		/// Pixel width requested per tile and the base width that GetBitMapCoveringUncachingTiles
		/// rescales.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private int tileWidth;

		/// <summary>
		/// Holds milliseconds, not seconds; the TimeoutInSeconds property converts in both
		/// directions, so the default 100000 reads back as 100.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private int timeoutInSeconds;

		/// <summary>
		/// Version attribute of the capabilities root; a value containing 1.3. switches between CRS
		/// and SRS and can change the BBOX axis order.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private string version;

		/// <summary>
		/// Exposed through both the Proxy and the WebProxy properties.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private WebProxy proxy;

		[Obfuscation(Exclude = true)]
		private int width;

		[Obfuscation(Exclude = true)]
		private string exceptions;

		[Obfuscation(Exclude = true)]
		private string clientId;

		/// <summary>
		/// Key text, encoded as ASCII, that SignUrl uses for the HMAC-SHA1 signature appended to
		/// each tile URL.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private string privateKey;

		/// <summary>
		/// Top-level layers of the parsed capabilities, each holding a tree of child layers. The
		/// field is not serialized and OnDeserialized recreates it. GetBoundingBoxCore reads only
		/// the first entry.
		/// </summary>
		[NonSerialized]
		private Collection<WmsServerLayer> wmsServerLayers;

		/// <summary>
		/// The first URI supplies the capabilities and receives feature queries; each further URI
		/// becomes an extra GetMap endpoint when the capabilities are parsed.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private Collection<Uri> serverUris;

		/// <summary>
		/// Time of the last tile failure; GetImageCore compares only its minute field with the
		/// clock's minute.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private DateTime currentTime;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="TiledWmsRasterSource"/> class.
		/// </summary>
		/// <param name="uris">The uris.</param>
		public TiledWmsRasterSource(IEnumerable<Uri> uris)
		{
			// Starts empty; GetScale reads its scales, so zoom levels must be added before images
			// are requested.
			zoomLevelSet = new ZoomLevelSet();

			serverUris = new Collection<Uri>();
			// Copies the URIs, so later changes to the caller's sequence do not affect this
			// source; a null sequence throws here.
			foreach (Uri uri in uris)
			{
				serverUris.Add(uri);
			}

			// Default tiles are 256 by 256 pixels; these sizes are passed to the tile matrix that
			// sizes each GetMap request.
			this.tileWidth = 256;
			this.tileHeight = 256;
			mapUnit = GeographyUnit.DecimalDegree;
			wmsServerLayers = new Collection<WmsServerLayer>();
			activeLayerNames = new Collection<string>();
			activeStyleNames = new Collection<string>();
			parameters = new Dictionary<string, string>();
			// Because of this entry, CLIENTMODE is appended to every GetMap URL unless a caller
			// removes it from Parameters.
			parameters.Add("CLIENTMODE", "TiledWmsRasterSource");
			// 100000 milliseconds, which reads back as 100 through TimeoutInSeconds.
			timeoutInSeconds = 100000;
			crs = "EPSG:4326";
			axisOrder = WmsAxisOrder.XY;
			userSetAxisOrder = false;
			// Capabilities files younger than this are reused from the temp folder instead of
			// being downloaded.
			capabilitesCacheTimeout = TimeSpan.FromMinutes(10);
			privateKey = string.Empty;
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurs just before a web request is sent to the server.
		/// </summary>
		public event EventHandler<SendingWebRequestEventArgs> SendingWebRequest
		{
			// Lock-free add: if another thread replaced the delegate between the read and the
			// swap, CompareExchange returns a different value and the combine is retried, so no
			// subscription is lost.
			add
			{
				EventHandler<SendingWebRequestEventArgs> origin;
				EventHandler<SendingWebRequestEventArgs> assumed;
				origin = _SendingWebRequest;
				do
				{
					assumed = origin;
					EventHandler<SendingWebRequestEventArgs> updated = (EventHandler<SendingWebRequestEventArgs>)Delegate.Combine(assumed, value);
					origin = System.Threading.Interlocked.CompareExchange(ref _SendingWebRequest, updated, assumed);
				} while (origin != assumed);
			}
			// Same retry loop as the add accessor, using Delegate.Remove on the latest delegate.
			remove
			{
				EventHandler<SendingWebRequestEventArgs> origin;
				EventHandler<SendingWebRequestEventArgs> assumed;
				origin = _SendingWebRequest;
				do
				{
					assumed = origin;
					EventHandler<SendingWebRequestEventArgs> updated = (EventHandler<SendingWebRequestEventArgs>)Delegate.Remove(assumed, value);
					origin = System.Threading.Interlocked.CompareExchange(ref _SendingWebRequest, updated, assumed);
				} while (origin != assumed);
			}
		}

		/// <summary>
		/// Occurs just after a web request is sent to the server and a response is received.
		/// </summary>
		public event EventHandler<SentWebRequestEventArgs> SentWebRequest
		{
			// Same compare-exchange retry pattern as the SendingWebRequest add accessor.
			add
			{
				EventHandler<SentWebRequestEventArgs> origin;
				EventHandler<SentWebRequestEventArgs> assumed;
				origin = _SentWebRequest;
				do
				{
					assumed = origin;
					EventHandler<SentWebRequestEventArgs> updated = (EventHandler<SentWebRequestEventArgs>)Delegate.Combine(assumed, value);
					origin = System.Threading.Interlocked.CompareExchange(ref _SentWebRequest, updated, assumed);
				} while (origin != assumed);
			}
			// Same compare-exchange retry pattern as the SendingWebRequest remove accessor.
			remove
			{
				EventHandler<SentWebRequestEventArgs> origin;
				EventHandler<SentWebRequestEventArgs> assumed;
				origin = _SentWebRequest;
				do
				{
					assumed = origin;
					EventHandler<SentWebRequestEventArgs> updated = (EventHandler<SentWebRequestEventArgs>)Delegate.Remove(assumed, value);
					origin = System.Threading.Interlocked.CompareExchange(ref _SentWebRequest, updated, assumed);
				} while (origin != assumed);
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Sends the web request.
		/// </summary>
		/// <param name="webRequest">The web request.</param>
		/// <returns></returns>
		protected WebResponse SendWebRequest(WebRequest webRequest)
		{
			// SendingWebRequest handlers run first and the request is read back from their event
			// args before SendWebRequestCore sends it. The method returns the response held by the
			// sent args after the SentWebRequest handlers run. Tile, capabilities and feature
			// requests all pass through here.
			SendingWebRequestEventArgs sendingWebRequestEventArgs = new SendingWebRequestEventArgs(webRequest);
			OnSendingWebRequest(sendingWebRequestEventArgs);
			WebResponse webResponse = SendWebRequestCore(sendingWebRequestEventArgs.WebRequest);
			SentWebRequestEventArgs sentWebRequestEventArgs = new SentWebRequestEventArgs(webResponse);
			OnSentWebRequest(sentWebRequestEventArgs);
			return sentWebRequestEventArgs.Response;
		}

		/// <summary>
		/// Sends the web request core.
		/// </summary>
		/// <param name="webRequest">The web request.</param>
		/// <returns></returns>
		protected virtual WebResponse SendWebRequestCore(WebRequest webRequest)
		{
			// Blocking send that a subclass can override; errors reported by the server, such as a
			// WebException, propagate to the caller.
			return webRequest.GetResponse();
		}

		/// <summary>
		/// Raises the <see cref="E:SendingWebRequest"/> event.
		/// </summary>
		/// <param name="e">The <see cref="DalreNia.CalteTo.Core.SendingWebRequestEventArgs"/> instance containing the event data.</param>
		protected virtual void OnSendingWebRequest(SendingWebRequestEventArgs e)
		{
			// Copying the delegate to a local first means an unsubscribe on another thread between
			// the null check and the call cannot leave it null.
			EventHandler<SendingWebRequestEventArgs> handler = _SendingWebRequest;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Raises the <see cref="E:SentWebRequest"/> event.
		/// </summary>
		/// <param name="e">The <see cref="DalreNia.CalteTo.Core.SentWebRequestEventArgs"/> instance containing the event data.</param>
		protected virtual void OnSentWebRequest(SentWebRequestEventArgs e)
		{
			EventHandler<SentWebRequestEventArgs> handler = _SentWebRequest;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		#endregion

		#region Public Properties



		/// <summary>
		/// Returns the live collection; URIs added after opening become GetMap endpoints only when
		/// the capabilities are parsed again.
		/// </summary>
		public Collection<Uri> ServerUris
		{
			get { return serverUris; }
		}

		/// <summary>  Gets or sets the height of the tile.</summary>
		/// <value>The height of the tile.</value>
		public int TileHeight
		{
			get { return tileHeight; }
			set
			{
				tileHeight = value;
			}
		}

		/// <summary>  Gets or sets the width of the tile.</summary>
		/// <value>The width of the tile.</value>
		public int TileWidth
		{
			get { return tileWidth; }
			set
			{
				tileWidth = value;
			}
		}

		/// <summary>
		/// Gets or sets the credentials.
		/// </summary>
		/// <value>The credentials.</value>
		public ICredentials Credentials
		{
			get { return credentials; }
			set { credentials = value; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is error.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is error; otherwise, <c>false</c>.
		/// </value>
		internal bool IsError
		{
			get { return isError; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is time out.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is time out; otherwise, <c>false</c>.
		/// </value>
		internal bool IsTimeOut
		{
			get { return isTimeout; }
		}

		/// <summary>  Gets or sets the client identifier.</summary>
		/// <value>The client id.</value>
		public string ClientId
		{
			get { return clientId; }
			set { clientId = value; }
		}

		/// <summary>  Gets or sets the private key.</summary>
		/// <value>The private key.</value>
		public string PrivateKey
		{
			get { return privateKey; }
			set { privateKey = value; }
		}

		/// <summary>
		/// Gets or sets the web proxy.
		/// </summary>
		/// <value>The web proxy.</value>
		public WebProxy Proxy
		{
			get { return proxy; }
			set { proxy = value; }
		}

		/// <summary>  Gets or sets the layers.</summary>
		/// <value>The layers.</value>
		public Collection<string> ActiveLayerNames
		{
			get { return activeLayerNames; }
		}

		/// <summary>  Gets or sets the styles.</summary>
		/// <value>The styles.</value>
		public Collection<string> ActiveStyleNames
		{
			get { return activeStyleNames; }
		}

		/// <summary>  Gets or sets the timeoutInSeconds.</summary>
		/// <value>The timeoutInSeconds in seconds.</value>
		public int TimeoutInSeconds
		{
			// The field holds milliseconds, so dividing by 1000 gives seconds.
			get { return timeoutInSeconds / 1000; }
			set
			{
				// Values of 2147483 or more are ignored without any error, because multiplying
				// them by 1000 would overflow an int. Zero and negative values are stored as
				// given.
				if (value < int.MaxValue / 1000)
				{
					timeoutInSeconds = value * 1000;
				}
			}
		}

		/// <summary>  Gets or sets the image format.</summary>
		/// <value>The image format.</value>
		public string OutputFormat
		{
			get { return outputFormat; }
			set { outputFormat = value; }
		}

		/// <summary>  Gets or sets the exceptions.</summary>
		/// <value>The exceptions.</value>
		public string Exceptions
		{
			get { return exceptions; }
			set { exceptions = value; }
		}

		/// <summary>Gets or sets the CRS.</summary>
		/// <value>The CRS.</value>
		public string Crs
		{
			get { return crs; }
			set { crs = value; }
		}

		/// <summary>Gets or sets the web proxy.</summary>
		/// <value>The web proxy.</value>
		public WebProxy WebProxy
		{
			// Shares its field with Proxy, so setting either property changes both.
			get { return proxy; }
			set { proxy = value; }
		}

		/// <summary>  Gets or sets the parameters.</summary>
		/// <value>The parameters.</value>
		public Dictionary<string, string> Parameters
		{
			// Live dictionary whose changes apply to the next GetMap URL; its keys are matched
			// case-insensitively against keys already in the URL.
			get { return parameters; }
		}

		/// <summary>  Gets or sets the zoomLevelSet.</summary>
		public ZoomLevelSet ZoomLevelSet
		{
			get { return zoomLevelSet; }
			set
			{
				zoomLevelSet = value;
			}
		}

		/// <summary>
		/// Gets or sets the Axis order. (more specifically the order of BBox coordinates)
		/// </summary>
		/// <value>The axis order.</value>
		/// <remarks>Some WMS servers expect the lattitude and longitude in a
		/// BBox coordinate to be reversed. Use this setting to set the
		/// WMS server into the correct mode.
		/// </remarks>
		public WmsAxisOrder AxisOrder
		{
			get { return axisOrder; }
			set
			{
				// Any assignment, even of the current value, makes GetRequestUrl use axisOrder for
				// the rest of the instance's life.
				axisOrder = value;
				userSetAxisOrder = true;
			}
		}

		/// <summary>
		/// Gets or sets the length of time to cache the server capabilities document.
		/// </summary>
		/// <value>The length of time to cache the server capabilities document.</value>
		public TimeSpan CapabilitesCacheTimeout
		{
			get { return capabilitesCacheTimeout; }
			set { capabilitesCacheTimeout = value; }
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Gets the server layer names.
		/// </summary>
		/// <returns></returns>
		public Collection<string> GetServerLayerNames()
		{
			// Returns a copy, so callers cannot change the list used for validation. Before the
			// source is opened the list is null and enumerating it throws.
			return CloneCollection(serverLayerNames);
		}

		/// <summary>
		/// Gets the server style names.
		/// </summary>
		/// <returns></returns>
		public Collection<string> GetServerStyleNames()
		{
			return CloneCollection(serverStyleNames);
		}

		/// <summary>
		/// Gets the server output formats.
		/// </summary>
		/// <returns></returns>
		public Collection<string> GetServerOutputFormats()
		{
			return CloneCollection(serverOutputFormats);
		}

		/// <summary>
		/// Gets the server crss list.
		/// </summary>
		/// <returns></returns>
		public Collection<string> GetServerCrss()
		{
			return CloneCollection(serverCrss);
		}

		/// <summary>
		/// Gets the server exception formats.
		/// </summary>
		/// <returns></returns>
		public Collection<string> GetServerExceptionFormats()
		{
			// exceptionFormats stays null when the capabilities had no Exception element, and the
			// copy then throws.
			return CloneCollection(exceptionFormats);
		}

		/// <summary>
		/// Gets the service version.
		/// </summary>
		/// <returns></returns>
		public string GetServiceVersion()
		{
			// Null until a capabilities document with a version attribute has been parsed.
			return version;
		}

		/// <summary>
		/// Gets the server featuer info formats.
		/// </summary>
		/// <returns></returns>
		public Collection<string> GetServerFeatureInfoFormats()
		{
			return CloneCollection(serverFeatureInfoFormats);
		}

		/// <summary>
		/// Gets the server capabilities XML.
		/// </summary>
		/// <returns></returns>
		public string GetServerCapabilitiesXml()
		{
			// Serializes the cached or downloaded capabilities document back to text; returns an
			// empty string before opening or after deserialization.
			if (xmlDocument != null)
			{
				StringWriter stringWriter = null;
				XmlTextWriter xmlTextWriter = null;
				try
				{
					stringWriter = new StringWriter(CultureInfo.InvariantCulture);
					xmlTextWriter = new XmlTextWriter(stringWriter);
					xmlDocument.WriteTo(xmlTextWriter);
					return stringWriter.ToString();
				}
				finally
				{
					if (xmlTextWriter != null)
						xmlTextWriter.Close();
					if (stringWriter != null)
						stringWriter.Dispose();
				}
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>  Get Request Uris</summary>
		/// <returns>Uris</returns>
		public Collection<Uri> GetRequestUris(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
		{
			// Builds one unsigned GetMap URL per endpoint for the whole extent, with no tiling and
			// without the signature that tile requests carry. It throws if called before the
			// capabilities have filled wmsRequests.
			Collection<Uri> uris = new Collection<Uri>();
			foreach (WmsOnlineResource wmsRequest in wmsRequests)
			{
				string url = this.GetRequestUrl(wmsRequest, worldExtent, canvasWidth, canvasHeight);
				// new Uri throws UriFormatException if a built URL is not a valid absolute URI.
				uris.Add(new Uri(url));
			}
			return uris;
		}

		#endregion

		#region Protected Methods

		/// <summary>  Called when [open].</summary>
		protected override
			void OpenCore()
		{
			// Runs only once per instance. The server lists are created before ProcessCapabilities
			// because ParseRequest adds output and feature info formats to them while parsing;
			// after that, each top-level layer tree is walked for names, styles and CRSs.
			if (!hasParsedCapabilities)
			{
				//Initialize filed.
				serverOutputFormats = new Collection<string>();
				serverFeatureInfoFormats = new Collection<string>();
				serverLayerNames = new Collection<string>();
				serverStyleNames = new Collection<string>();
				serverCrss = new Collection<string>();

				// An empty serverUris collection makes this indexer throw
				// ArgumentOutOfRangeException.
				ProcessCapabilities(serverUris[0]);
				foreach (WmsServerLayer wmsServerLayer in wmsServerLayers)
				{
					SetServerLayerNames(wmsServerLayer);
					SetServerStyleNames(wmsServerLayer);
					SetServerCrsNames(wmsServerLayer);
				}

				// Runs after parsing so it can choose from the server's formats; an OutputFormat
				// already set by the caller is kept.
				SetDefaultOutputFormat();

				hasParsedCapabilities = true;
			}
		}

		/// <summary>  Gets the width.</summary>
		/// <returns>width value</returns>
		protected override int GetImageWidthCore()
		{
			return width;
		}

		/// <summary>  Gets the height.</summary>
		/// <returns>height value</returns>
		protected override int GetImageHeightCore()
		{
			return height;
		}

		/// <summary>  Get the bounding box</summary>
		/// <returns>bounding box</returns>
		protected override RectangleShape GetBoundingBoxCore()
		{
			// Uses the first top-level layer's box. When that layer has none, the boxes of its
			// direct children are folded together, starting from the first child that has one.
			// Deeper descendants are not consulted, and the result is null when no child has a
			// box.
			RectangleShape rectangle = wmsServerLayers[0].BoudingBox;
			if (rectangle == null)
			{
				foreach (WmsServerLayer layer in wmsServerLayers[0].ChildLayers)
				{
					if (rectangle == null)
					{
						rectangle = layer.BoudingBox;
					}
					else
					{
						rectangle.ExpandToInclude(layer.BoudingBox);
					}
				}
			}
			return rectangle;
		}

		/// <summary>
		/// Gets the map.
		/// </summary>
		/// <param name="canvans"></param>
		/// <returns></returns>
		internal GeoImage GetMap(GeoCanvas canvans)
		{
			// Stores the canvas unit and extent first, because the scale math in GetImageCore and
			// later feature queries read these fields.
			mapUnit = canvans.MapUnit;
			currentExtent = canvans.CurrentWorldExtent;
			return GetImage(canvans.CurrentWorldExtent, (int)canvans.Width, (int)canvans.Height);
		}

		/// <summary>
		/// Retrieves the image.
		/// </summary>
		/// <param name="worldExtent">The world extent.</param>
		/// <param name="canvasWidth">The canvas width.</param>
		/// <param name="canvasHeight">The canvas height.</param>
		/// <returns></returns>
		protected override GeoImage GetImageCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
		{
			//Check if the currernt TiledWMSRasterSource has been oped,if not throw the Exception.
			Validators.CheckRasterSourceIsOpen(this.IsOpen);

			//Check if the input worldExtent is nothing ;if yes,throw the ArgumentNullException
			Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");

			//Check if the input worldExtent is valid,if not throw the ArguementExcepiton.
			Validators.CheckParameterIsValid(worldExtent, "worldExtent");

			//Check if the input canvasWidth is a valid value.
			Validators.CheckIfInputValueIsBiggerThan(canvasWidth, "canvasWidth", 0.0, RangeCheckingInclusion.ExcludeValue);

			//Check if the input canvasHeight is a valid value.
			Validators.CheckIfInputValueIsBiggerThan(canvasHeight, "canvasHeight", 0.0, RangeCheckingInclusion.ExcludeValue);

			//Check if the input output format is supported by this wms service.
			Validators.CheckWmsImageFormat(outputFormat, serverOutputFormats, string.Empty);

			//Check if the activeLayerNames is in the server layername list,if not,throw the exception.
			Validators.CheckWmsLayerExists(activeLayerNames, serverLayerNames, string.Empty);

			//Check if the activeStyle is in the server style list,if not throw the exception.
			Validators.CheckWmsStyleExists(activeStyleNames, serverStyleNames, string.Empty);

			//Check if the crs is in the server crs list ,if not throw the exception.
			Validators.CheckWmsCRSExists(crs, serverCrss, string.Empty);


			// Stored for GetImageWidthCore and GetImageHeightCore, and used as WIDTH and HEIGHT of
			// later feature queries.
			width = canvasWidth;
			height = canvasHeight;

			//Gets the scales
			double scale = GetScale(worldExtent, canvasWidth, canvasHeight, mapUnit);
			// Tiles are cut at the snapped scale, so their ground size matches a zoom level rather
			// than the exact canvas scale; GetBitMapCoveringUncachingTiles later resizes them to
			// fit.
			TileMatrix tileMatrix = new CalteToTileMatrix(scale, tileWidth, tileHeight, mapUnit);
			// Every cell that touches the extent, including edge cells that are only partly
			// visible.
			Collection<TileMatrixCell> tileMatrixCells = tileMatrix.GetIntersectingCells(worldExtent);
			Collection<BitmapTile> tiles = new Collection<BitmapTile>();

			// A single cell is fetched on the calling thread from the first endpoint, and no
			// thread is started.
			if (tileMatrixCells.Count == 1)
			{
				TileMatrixCell tileMatrixCell = tileMatrixCells[0];
				WmsOnlineResource wmsOnlineResource = wmsRequests[0];
				//Add signuatre for google maps aceess
				string requestUrl = this.GetRequestUrl(wmsOnlineResource, tileMatrixCell.BoundingBox, tileMatrix.TileWidth, tileMatrix.TileHeight);
				Uri uri = new Uri(requestUrl);
				// The signature covers the path and query of the unsigned URL and is appended as
				// its last query parameter.
				string signedUrl = SignUrl(requestUrl, privateKey);
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(signedUrl));
				// The element name taken from the capabilities DCPType, such as Get, becomes the
				// HTTP method.
				httpWebRequest.Method = wmsOnlineResource.Type;
				// timeoutInSeconds already holds milliseconds, which is the unit
				// HttpWebRequest.Timeout expects.
				httpWebRequest.Timeout = this.timeoutInSeconds;
				if (this.credentials != null)
				{
					httpWebRequest.Credentials = credentials;
				}
				else
				{
					// Without explicit credentials, the process's default credentials are sent.
					httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
				}
				httpWebRequest.Proxy = proxy;
				SendingWebRequestEventArgs e = new SendingWebRequestEventArgs(httpWebRequest);
				RequestState requestState = new RequestState(e.WebRequest, tileMatrixCell, tiles);

				// GetOneTile adds its tile, real or placeholder, to tiles, which the compositing
				// step reads.
				GetOneTile(requestState);
			}
			else
			{
				Collection<Thread> threads = new Collection<Thread>();
				int count = wmsRequests.Count;

				// Number of batches, which is the cell count divided by the endpoint count and
				// rounded up. With 10 cells and 3 endpoints, 10 % 3 is 1, so step is 10 / 3 + 1 =
				// 4, giving batches of 3, 3, 3 and 1 cells.
				int step = tileMatrixCells.Count % count == 0 ? tileMatrixCells.Count / count : tileMatrixCells.Count / count + 1;

				// Clears the failure flag once the clock's minute-of-hour differs from the minute
				// stored at the last failure; a failure at 10:15:59 is cleared by a call at
				// 10:16:01.
				if (Math.Abs(DateTime.Now.Minute - currentTime.Minute) > 0)
				{
					isTimeout = false;
				}
				// While the flag stays set, no threads start and tiles stays empty, so the
				// returned image is fully transparent.
				if (!isTimeout)
				{
					for (int j = 0; j < step; j++)
					{
						threads.Clear();
						for (int i = 0; i < count; i++)
						{
							// Index i + count * j walks the cells in order, batch by batch; the
							// break ends the last, shorter batch.
							if (i + count * j >= tileMatrixCells.Count) { break; }
							TileMatrixCell tileMatrixCell = tileMatrixCells[i + count * j];
							// Because i is below count, i % wmsRequests.Count equals i, so each
							// endpoint gets at most one cell per batch.
							WmsOnlineResource wmsOnlineResource = wmsRequests[i % wmsRequests.Count];
							string requestUrl = this.GetRequestUrl(wmsOnlineResource, tileMatrixCell.BoundingBox, tileMatrix.TileWidth, tileMatrix.TileHeight);
							Uri uri = new Uri(requestUrl);
							string signedUrl = SignUrl(requestUrl, privateKey);
							HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(signedUrl));
							httpWebRequest.Method = wmsOnlineResource.Type;
							httpWebRequest.Timeout = this.timeoutInSeconds;
							if (this.credentials != null)
							{
								httpWebRequest.Credentials = credentials;
							}
							else
							{
								httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
							}
							httpWebRequest.Proxy = proxy;
							SendingWebRequestEventArgs e = new SendingWebRequestEventArgs(httpWebRequest);
							RequestState requestState = new RequestState(e.WebRequest, tileMatrixCell, tiles);
							// Each cell gets its own thread; RequestState carries the request, the
							// cell and the shared tiles list through the single object argument.
							Thread thread = new Thread(new ParameterizedThreadStart(GetOneTile));
							threads.Add(thread);
							thread.Start(requestState);
						}

						// Joining every thread before the next batch limits concurrent requests to
						// one per endpoint and ensures all tiles are in the list before
						// compositing.
						foreach (Thread thread in threads)
						{
							thread.Join();
						}
					}
				}
			}

			// Compositing reads only the tiles list, so a cell whose tile is missing stays
			// transparent.
			Bitmap bitmap = GetBitMapCoveringUncachingTiles(worldExtent, canvasWidth, canvasHeight, tiles);
			MemoryStream memoryStream = new MemoryStream();
			// The stitched image is passed on as PNG bytes; after that the canvas bitmap and every
			// tile bitmap are disposed.
			bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
			bitmap.Dispose();
			foreach (BitmapTile tile in tiles)
			{
				if (tile.Bitmap != null)
				{
					tile.Bitmap.Dispose();
				}
			}

			return new GeoImage(memoryStream);
		}

		/// <summary>
		/// Computes HMAC-SHA1 over the ASCII bytes of the URL's path plus query, keyed with the
		/// ASCII bytes of privateKey, and Base64-encodes the hash. ASCIIEncoding turns characters
		/// outside ASCII into question marks before hashing. The returned URL is rebuilt from
		/// scheme, authority, path and query, so any fragment is dropped.
		/// </summary>
		private static string SignUrl(string url, string privateKey)
		{
			ASCIIEncoding encoding = new ASCIIEncoding();
			Byte[] keyBytes = encoding.GetBytes(privateKey);
			Uri uri = new Uri(url);
			Byte[] urlBytes = encoding.GetBytes(uri.LocalPath + uri.Query);
			HMACSHA1 hmacSha1 = new HMACSHA1(keyBytes);
			Byte[] hash = hmacSha1.ComputeHash(urlBytes);

			//Replace '+'=>'-' , '/'=>'_'
			string signature = Convert.ToBase64String(hash).Replace("+", "-").Replace("/", "_");
			// GetRequestUrl always produces a query, so joining the signature with & adds one more
			// parameter.
			return uri.Scheme + "://" + uri.Authority + uri.LocalPath + uri.Query + "&signature=" + signature;
		}

		/// <summary>
		/// Composites the downloaded tiles onto a transparent canvas of the requested size. Tiles
		/// were cut at the snapped zoom scale, so each one is resized by the ratio of the snapped
		/// scale to the canvas's real scale. The tiles are then laid on a grid anchored at the
		/// screen position of the top-left cell.
		/// </summary>
		private Bitmap GetBitMapCoveringUncachingTiles(RectangleShape worldExtent, int canvasWidth, int canvasHeight, Collection<BitmapTile> tiles)
		{
			Bitmap bitmap = new Bitmap(canvasWidth, canvasHeight);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(Color.Transparent);
				double scale = GetScale(worldExtent, canvasWidth, canvasHeight, mapUnit);
				double scale_wmslayer = ExtentHelper.GetScale(worldExtent, canvasWidth, mapUnit);

				// Example: a snapped scale of 1200 against a real scale of 1000 gives a snapScale
				// of 1.2, so a 256-pixel tile is drawn ceil(307.2) = 308 pixels wide.
				float snapScale = (float)(scale / scale_wmslayer);
				int unSnapTileWidth = (int)Math.Ceiling((tileWidth * snapScale));
				int unSnapTileHeight = (int)Math.Ceiling((tileHeight * snapScale));

				// Keeps the size at least 1 pixel when the snapped scale is tiny compared with the
				// real one, because a Bitmap of zero width or height cannot be created.
				if (unSnapTileWidth == 0)
				{
					unSnapTileWidth = 1;
				}
				if (unSnapTileHeight == 0)
				{
					unSnapTileHeight = 1;
				}

				// Rebuilt with the same scale and tile size as in GetImageCore, so its cells'
				// bounding boxes line up with those of the downloaded tiles.
				TileMatrix tileMatrix = new CalteToTileMatrix(scale, tileWidth, tileHeight, mapUnit);
				RowColumnRange rowColumnRange = tileMatrix.GetIntersectingRowColumnRange(worldExtent);
				TileMatrixCell tileMatrixCell = tileMatrix.GetCell(rowColumnRange.MinRowIndex, rowColumnRange.MinColumnIndex);

				// Every other tile is offset from this rounded point by whole tile sizes, so
				// neighbouring tiles share edges instead of each being rounded separately.
				ScreenPointF tileLocation = ExtentHelper.ToScreenCoordinate(worldExtent, tileMatrixCell.BoundingBox.UpperLeftPoint, canvasWidth, canvasHeight);
				int firstTileStartX = (int)Math.Round(tileLocation.X);
				int firstTileStartY = (int)Math.Round(tileLocation.Y);

				// Placeholder that is swapped for the scaled first tile when that tile is found;
				// it is disposed in either case.
				System.Drawing.Image image = new Bitmap(unSnapTileWidth, unSnapTileHeight);
				foreach (BitmapTile bitmapTile in tiles)
				{
					// Tiles are matched to cells by bounding box because threads add them in
					// completion order, not in cell order.
					if (isEqual(bitmapTile.BoundingBox, tileMatrixCell.BoundingBox))
					{
						image.Dispose();
						image = GetScaledImage(unSnapTileWidth, unSnapTileHeight, bitmapTile.Bitmap);
						graphics.DrawImageUnscaled(image, firstTileStartX, firstTileStartY);
						break;
					}
				}
				image.Dispose();

				for (long rowIndex = rowColumnRange.MinRowIndex; rowIndex <= rowColumnRange.MaxRowIndex; rowIndex++)
				{
					for (long columnIndex = rowColumnRange.MinColumnIndex; columnIndex <= rowColumnRange.MaxColumnIndex; columnIndex++)
					{
						// The first cell was already drawn above.
						if (columnIndex == rowColumnRange.MinColumnIndex && rowIndex == rowColumnRange.MinRowIndex)
						{ continue; }

						tileMatrixCell = tileMatrix.GetCell(rowIndex, columnIndex);
						foreach (BitmapTile bitmapTile in tiles)
						{
							if (isEqual(bitmapTile.BoundingBox, tileMatrixCell.BoundingBox))
							{
								Bitmap newImage = this.GetScaledImage(unSnapTileWidth, unSnapTileHeight, bitmapTile.Bitmap);
								// Example: column 3 in a range that starts at column 1, with
								// 308-pixel tiles, is drawn at firstTileStartX + 2 * 308 =
								// firstTileStartX + 616.
								int startX = (int)(firstTileStartX + ((columnIndex - rowColumnRange.MinColumnIndex) * unSnapTileWidth));
								int startY = (int)(firstTileStartY + ((rowIndex - rowColumnRange.MinRowIndex) * unSnapTileHeight));
								graphics.DrawImageUnscaled(newImage, startX, startY);
								newImage.Dispose();
								break;
							}
						}
					}
				}
			}


			return bitmap;
		}

		/// <summary>
		/// Stretches the tile to one pixel more than the target in each direction and lets the
		/// bitmap border clip it. The result is then written to a PNG stream and the returned
		/// bitmap is read back from that stream.
		/// </summary>
		private Bitmap GetScaledImage(int unSnapTileWidth, int unSnapTileHeight, Bitmap image)
		{
			Bitmap scaledImage = new Bitmap(unSnapTileWidth, unSnapTileHeight);
			using (Graphics scaledImageGraphics = Graphics.FromImage(scaledImage))
			{
				scaledImageGraphics.DrawImage(image, 0, 0, (unSnapTileWidth + 1), (unSnapTileHeight + 1));
			}
			MemoryStream scaledImageMemory = new MemoryStream();
			scaledImage.Save(scaledImageMemory, System.Drawing.Imaging.ImageFormat.Png);
			scaledImageMemory.Seek(0, System.IO.SeekOrigin.Begin);//This for exception： Parameter is not valid.
			scaledImage.Dispose();
			scaledImage = new Bitmap(scaledImageMemory);
			return scaledImage;
		}


		/// <summary>
		/// Gets the scale.
		/// </summary>
		/// <param name="worldExtent">The world extent.</param>
		/// <param name="screenWidth">Width of the screen.</param>
		/// <param name="screenHeight">Height of the screen.</param>
		/// <param name="worldExtentUnit">The world extent unit.</param>
		/// <returns></returns>
		private double GetScale(RectangleShape worldExtent, float screenWidth, float screenHeight, GeographyUnit worldExtentUnit)
		{
			// The scales are kept in the order GetZoomLevels returns them; the extent's horizontal
			// scale picks an index through GetSnappedZoomLevelIndex, and the scale at that index
			// is returned.
			Collection<double> sortedScales = new Collection<double>();
			foreach (ZoomLevel zoomLevel in ZoomLevelSet.GetZoomLevels())
			{
				sortedScales.Add(zoomLevel.Scale);
			}
			double scaleX = ExtentHelper.GetScale(worldExtent, screenWidth, worldExtentUnit);
			int mapZoomLevelIndex = ExtentHelper.GetSnappedZoomLevelIndex(scaleX, sortedScales);
			double scale = sortedScales[mapZoomLevelIndex];
			return scale;
		}

		/// <summary>
		/// Fetches one tile and adds one BitmapTile for the cell to the shared list. The tile holds
		/// the server image, a transparent tile with the exception text for an XML reply, or the
		/// embedded placeholder otherwise. In the batched path this runs on worker threads, so
		/// every addition locks the list.
		/// </summary>
		private void GetOneTile(object o)
		{
			RequestState state = (RequestState)o;
			HttpWebRequest request = (HttpWebRequest)state.Request;
			TileMatrixCell tileMatrixCell = state.Cell;
			Collection<BitmapTile> tiles = state.Tiles;
			BitmapTile tile = new BitmapTile();
			tile.BoundingBox = tileMatrixCell.BoundingBox;
			// A failure recorded earlier skips the request entirely: the placeholder is added
			// without contacting the server.
			if (isTimeout)
			{
				AddServerErrorBackgroundImage(tile);
				lock (tiles)
				{
					tiles.Add(tile);
				}
			}
			else
			{
				try
				{
					using (HttpWebResponse response = (HttpWebResponse)SendWebRequest(request))
					{
						// The content type decides the tile: types starting with image are decoded
						// as they are, and types ending in xml are treated as WMS exception
						// reports.
						if (response.ContentType.StartsWith("image", StringComparison.OrdinalIgnoreCase))
						{
							Bitmap bitmap = new Bitmap(response.GetResponseStream());
							tile.Bitmap = bitmap;
						}
						else if (response.ContentType.EndsWith("xml", StringComparison.OrdinalIgnoreCase))
						{
							XmlTextReader reader = new XmlTextReader(response.GetResponseStream());
							reader.DtdProcessing = DtdProcessing.Ignore;
							reader.XmlResolver = null;
							XmlDocument XmlTextReader = new XmlDocument();
							XmlTextReader.Load(reader);
							Bitmap bitmap = new Bitmap(tileWidth, tileHeight);
							using (Graphics graphics = Graphics.FromImage(bitmap))
							{
								graphics.Clear(Color.Transparent);
								string errorMessage = string.Empty;
								// Text from ServiceExceptionReport/ServiceException is wrapped and
								// drawn at x 8 and half the tile height; an XML reply without that
								// element yields a blank transparent tile.
								if (XmlTextReader.SelectSingleNode("ServiceExceptionReport/ServiceException") != null)
								{
									errorMessage = GetFormattedErrorMessage(XmlTextReader.SelectSingleNode("ServiceExceptionReport/ServiceException").InnerText, this.tileWidth);
								}
								graphics.DrawString(errorMessage, new Font("Consolas", 9), new SolidBrush(Color.Black), 8, tileHeight / 2);
								tile.Bitmap = bitmap;
							}

							// An XML reply sets isError but not isTimeout, so later tiles are
							// still requested.
							isError = true;
						}
						response.Close();

					}

				}

				catch (Exception ex)
				{
					// Errors such as timeouts and HTTP failures are only traced, and Trace.Write
					// is compiled in because TRACE is defined at the top; the finally block then
					// adds the placeholder.
					Trace.Write("DalreNia WMS Client Trace(TiledWmsRasterSource.GetImageCore): " + ex.Message);
				}
				finally
				{
					// Reached without a bitmap after an exception or a content type that is
					// neither image nor xml; both cases set isTimeout through
					// AddServerErrorBackgroundImage.
					if (tile.Bitmap == null)
					{
						AddServerErrorBackgroundImage(tile);
					}
					lock (tiles)
					{
						tiles.Add(tile);
					}
				}
			}
		}

		/// <summary>
		/// Loads the embedded placeholder image and records the failure time; setting isTimeout
		/// here is what pauses further fetching.
		/// </summary>
		private void AddServerErrorBackgroundImage(BitmapTile tile)
		{
			// Looked up in the executing assembly; if the resource is missing the stream is null
			// and the Bitmap constructor throws.
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DalreNia.CalteTo.GeoLayers.TiledWmsLayer.TiledWmsLayerNotResponse.png");
			Bitmap bitmap = new Bitmap(stream);
			tile.Bitmap = bitmap;
			isTimeout = true;
			currentTime = DateTime.Now;
		}

		/// <summary>
		/// Builds a GetMap URL from the endpoint's base address. For a base with no query the
		/// result takes the form
		/// base?REQUEST=GetMap&amp;WIDTH=256&amp;HEIGHT=256&amp;LAYERS=a,b&amp;FORMAT=image/png&amp;SRS=EPSG:4326&amp;BBOX=...&amp;VERSION=1.1.1&amp;STYLES=&amp;MAPUNIT=DecimalDegree,
		/// and Parameters are merged into it afterwards.
		/// </summary>
		private string GetRequestUrl(WmsOnlineResource resource, RectangleShape worldExtent, int canvasWidth, int canvasHeight)
		{
			StringBuilder stringBuilder = new StringBuilder(resource.OnlineResource);
			if (!resource.OnlineResource.Contains("?"))
			{
				stringBuilder.Append("?");
			}
			// A base that already ends in & or ? needs no separator; a base with an existing query
			// gets & before REQUEST.
			if (!stringBuilder.ToString().EndsWith("&", StringComparison.OrdinalIgnoreCase) && !stringBuilder.ToString().EndsWith("?", StringComparison.OrdinalIgnoreCase))
			{
				stringBuilder.Append("&");
			}
			stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "REQUEST=GetMap");
			stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "&WIDTH={0}&HEIGHT={1}", canvasWidth, canvasHeight);

			//LAYERS
			stringBuilder.Append("&LAYERS=");
			if (activeLayerNames != null && activeLayerNames.Count > 0)
			{
				foreach (string layerName in activeLayerNames)
				{
					stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0},", layerName);
				}
				// Drops the trailing comma after the last name; with no active layers, LAYERS is
				// sent empty.
				stringBuilder.Remove(stringBuilder.Length - 1, 1);
			}

			//FORMAT
			stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "&FORMAT={0}", outputFormat);

			//CRS
			if (version.Contains("1.3."))
			{
				//For WMS 1.3.0 version, only use CRS
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "&CRS={0}", crs);
			}
			else
			{
				//For WMS 1.1.1 version or less, only use SRS
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "&SRS={0}", crs);
			}


			//BBOX - Depends on axis order.
			if (userSetAxisOrder)
			{
				// Default is treated the same as XY, giving minX,minY,maxX,maxY.
				if (axisOrder == WmsAxisOrder.XY || axisOrder == WmsAxisOrder.Default)
				{
					stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "&BBOX={0},{1},{2},{3}",
						worldExtent.UpperLeftPoint.X,
						worldExtent.LowerRightPoint.Y,
						worldExtent.LowerRightPoint.X,
						worldExtent.UpperLeftPoint.Y
						);
				}
				else
				{
					// Any other axis order swaps each pair, giving minY,minX,maxY,maxX.
					stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "&BBOX={1},{0},{3},{2}",
						worldExtent.UpperLeftPoint.X,
						worldExtent.LowerRightPoint.Y,
						worldExtent.LowerRightPoint.X,
						worldExtent.UpperLeftPoint.Y
						);
				}
			}
			else
			{
				// The text after the first colon is parsed as an int; a CRS without a colon is
				// parsed whole, and a part that is not an integer throws FormatException.
				int indexOfColon = crs.IndexOf(":");
				// Example: EPSG:4326 with version 1.3.0 gives BBOX=minY,minX,maxY,maxX, while the
				// same CRS with 1.1.1, or EPSG:3857 with any version, keeps minX,minY,maxX,maxY.
				string numerical = crs.Substring(indexOfColon + 1);

				//SRID's between 4000 and 5000 are Geographic CRS SRID's. I.e. uses Lat/Lon instead Lon/Lat.
				if (int.Parse(numerical) >= 4000 && int.Parse(numerical) <= 5000 && version.Contains("1.3."))
				{
					//Lat/Lon
					stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "&BBOX={1},{0},{3},{2}",
						worldExtent.UpperLeftPoint.X,
						worldExtent.LowerRightPoint.Y,
						worldExtent.LowerRightPoint.X,
						worldExtent.UpperLeftPoint.Y
						);
				}
				else
				{
					//Lon/Lat
					stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "&BBOX={0},{1},{2},{3}",
						worldExtent.UpperLeftPoint.X,
						worldExtent.LowerRightPoint.Y,
						worldExtent.LowerRightPoint.X,
						worldExtent.UpperLeftPoint.Y
						);
				}
			}

			//VERSION
			stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "&VERSION={0}", version);

			//STYLES
			stringBuilder.Append("&STYLES=");
			if (activeStyleNames != null && activeStyleNames.Count > 0)
			{
				foreach (string styleName in activeStyleNames)
				{
					stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0},", styleName);
				}
				// Drops the trailing comma; with no active styles, STYLES is sent empty.
				stringBuilder.Remove(stringBuilder.Length - 1, 1);
			}
			// Sends the enum name of the unit, such as DecimalDegree.
			stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "&MAPUNIT={0}", mapUnit);
			string requestString = stringBuilder.ToString();
			// Parameters starts out holding CLIENTMODE, so this merge runs unless a caller empties
			// the dictionary.
			if (parameters.Count > 0)
			{
				requestString = ProcessParameters(stringBuilder.ToString());
			}
			return requestString;
		}

		/// <summary>
		/// Inserts a line break every width / 10 positions. For a 256-pixel tile the step is 25, so
		/// a 60-character message gets breaks inserted at builder positions 25 and 50. A width
		/// under 10 leaves the message unbroken, which also keeps the step from being zero.
		/// </summary>
		private static string GetFormattedErrorMessage(string message, int width)
		{
			StringBuilder stringBuilder = new StringBuilder(message);
			for (int startIndex = width / 10; width >= 10 && startIndex < message.Length; startIndex += width / 10)
			{
				stringBuilder.Insert(startIndex, Environment.NewLine);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Looks for &amp;KEY= case-insensitively for each key. If it is found, the text up to the
		/// next &amp; is replaced by the configured value; otherwise &amp;KEY=value is appended.
		/// Example: a key format with value image/jpeg turns &amp;FORMAT=image/png into
		/// &amp;FORMAT=image/jpeg. REQUEST follows ? rather than &amp;, so a REQUEST key is
		/// appended instead of replacing it.
		/// </summary>
		private string ProcessParameters(string requestString)
		{
			foreach (string keyString in parameters.Keys)
			{
				string pKeyString = "&" + keyString + "=";
				if (requestString.IndexOf(pKeyString, StringComparison.OrdinalIgnoreCase) != -1)
				{
					//& is already in URL
					int startIndex = requestString.IndexOf(pKeyString, StringComparison.OrdinalIgnoreCase) + pKeyString.Length;//Capitalize

					string firstPart = requestString.Substring(0, startIndex);
					string lastPart = string.Empty;
					// When the key is the last parameter, no & follows it and the new value runs
					// to the end of the URL.
					if (requestString.IndexOf("&", startIndex, StringComparison.OrdinalIgnoreCase) != -1)
					{
						lastPart = requestString.Substring(requestString.IndexOf("&", startIndex, StringComparison.OrdinalIgnoreCase));//Capitalize
					}
					requestString = firstPart + parameters[keyString] + lastPart;
				}
				else
				{
					requestString = requestString + pKeyString + parameters[keyString];
				}
			}
			return requestString;
		}

		/// <summary>
		/// Keeps a format chosen by the caller. Otherwise it prefers image/png, then image/jpeg,
		/// then image/gif from the server's list. As a last resort it takes the first installed
		/// GDI+ encoder whose upper-cased MIME type appears in the list exactly; with no match,
		/// outputFormat stays unset.
		/// </summary>
		private void SetDefaultOutputFormat()
		{
			if (string.IsNullOrEmpty(outputFormat))
			{
				if (serverOutputFormats.Contains("image/png"))
				{
					outputFormat = "image/png";
				}
				else if (serverOutputFormats.Contains("image/jpeg"))
				{
					outputFormat = "image/jpeg";
				}
				else if (serverOutputFormats.Contains("image/gif"))
				{
					outputFormat = "image/gif";
				}
				else
				{
					foreach (System.Drawing.Imaging.ImageCodecInfo info in System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders())
					{
						if (serverOutputFormats.Contains(info.MimeType.ToUpperInvariant()))
						{
							outputFormat = info.MimeType;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks the layer tree depth-first and records every non-empty Name once; unnamed grouping
		/// layers contribute only their children's names.
		/// </summary>
		private void SetServerLayerNames(WmsServerLayer serverLayer)
		{
			if (!string.IsNullOrEmpty(serverLayer.Name) && !serverLayerNames.Contains(serverLayer.Name))
			{
				serverLayerNames.Add(serverLayer.Name);
			}
			for (int i = 0; i < serverLayer.ChildLayers.Length; i++)
			{
				SetServerLayerNames(serverLayer.ChildLayers[i]);
			}
		}

		/// <summary>
		/// Collects style names from every level, skipping null names and recording each once.
		/// Children that inherited their parent's styles repeat names, which the duplicate check
		/// drops.
		/// </summary>
		private void SetServerStyleNames(WmsServerLayer serverLayer)
		{
			for (int i = 0; i < serverLayer.Styles.Length; i++)
			{
				if (serverLayer.Styles[i].Name != null && !serverStyleNames.Contains(serverLayer.Styles[i].Name))
				{
					serverStyleNames.Add(serverLayer.Styles[i].Name);
				}
			}
			foreach (WmsServerLayer wmsServerLayer in serverLayer.ChildLayers)
			{
				SetServerStyleNames(wmsServerLayer);
			}
		}

		/// <summary>
		/// Collects CRS codes, already upper-cased by ParseLayer, from every level and skips empty
		/// entries.
		/// </summary>
		private void SetServerCrsNames(WmsServerLayer serverLayer)
		{
			for (int i = 0; i < serverLayer.Crs.Length; i++)
			{
				if (!string.IsNullOrEmpty(serverLayer.Crs[i]) && !serverCrss.Contains(serverLayer.Crs[i]))
				{
					serverCrss.Add(serverLayer.Crs[i]);
				}
			}
			foreach (WmsServerLayer wmsServerLayer in serverLayer.ChildLayers)
			{
				SetServerCrsNames(wmsServerLayer);
			}
		}

		/// <summary>
		/// A child with no styles receives the parent's style array itself, not a copy. The child
		/// is assigned before the recursion, so a grandchild without styles inherits what its
		/// parent has just inherited. For example, if A has style s and neither child B nor
		/// grandchild C has styles, all three end up with s.
		/// </summary>
		private void SetSubLayersDefaultAttributes(WmsServerLayer layer)
		{
			for (int i = 0; i < layer.ChildLayers.Length; i++)
			{
				if (layer.ChildLayers[i].Styles.Length == 0)
				{
					layer.ChildLayers[i].Styles = layer.Styles;
				}
				SetSubLayersDefaultAttributes(layer.ChildLayers[i]);
			}
		}

		#region ParseCapabilities

		/// <summary>
		/// Turns the server URI into a GetCapabilities request: a URI with no query becomes
		/// ...?SERVICE=WMS&amp;REQUEST=GetCapabilities&amp;, with the trailing &amp; left in place.
		/// The temp-folder cache is tried first, and a downloaded document is cached before
		/// parsing. A null URI leaves everything unparsed.
		/// </summary>
		private void ProcessCapabilities(Uri uri)
		{
			if (uri != null)
			{
				string uriString = uri.ToString();
				StringBuilder stringBuilder = new StringBuilder(uriString);

				//Add in `?` or `&` if needed.
				if (!uriString.Contains("?"))
				{
					stringBuilder.Append("?");
				}
				if (!stringBuilder.ToString().EndsWith("&", StringComparison.OrdinalIgnoreCase) && !stringBuilder.ToString().EndsWith("?", StringComparison.OrdinalIgnoreCase))
				{
					stringBuilder.Append("&");
				}

				//Only append SERVICE=WMS if does not exist already.
				if (!uriString.ToUpperInvariant().Contains("SERVICE=WMS"))
				{
					stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "SERVICE=WMS&");
				}

				//Only append REQUEST=GETCAPABILITIES if does not exist already.
				if (!uriString.ToUpperInvariant().Contains("REQUEST=GETCAPABILITIES"))
				{
					stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "REQUEST=GetCapabilities&");
				}

				//One of the reasons to use `stringBuilder.ToString()` instead of `uriString` is that some servers don't allow white space in the URI,
				//otherwise you will get WebException:The remote server returned an error:(400) Bad Reuqest.
				string requestCapabilities = stringBuilder.ToString();
				// The cache key is the full request string, so different query text for the same
				// server produces separate cache entries.
				xmlDocument = GetCacheXml(requestCapabilities);
				if (xmlDocument == null)
				{
					// A download failure propagates out of OpenCore and leaves
					// hasParsedCapabilities false.
					xmlDocument = GetRemoteXml(requestCapabilities, proxy, credentials);
					CacheXml(requestCapabilities, xmlDocument);
				}
				if (xmlDocument != null)
				{
					XmlNamespaceManager namespaceManager = new XmlNamespaceManager(this.xmlDocument.NameTable);

					ParseCapabilities(xmlDocument, namespaceManager);
				}
			}
		}

		/// <summary>
		/// Saves the document in the temp folder under CalteTo\TiledWmsRasterLayer, named by the
		/// hash code of the request string, and creates the folder when it is missing. Only
		/// FileLoadException is swallowed; other IO errors reach the caller.
		/// </summary>
		private void CacheXml(string requestCapabilities, XmlDocument xmlDocument)
		{
			string hashCode = requestCapabilities.GetHashCode().ToString();
			string path = Path.GetTempPath() + @"CalteTo\TiledWmsRasterLayer\" + hashCode + ".xml";
			if (!Directory.Exists(Path.GetDirectoryName(path)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
			}

			DirectoryInfo directoryInfo = new DirectoryInfo(Path.GetTempPath() + @"CalteTo\TiledWmsRasterLayer\");
			FileInfo[] xmlFileInfo = directoryInfo.GetFiles();

			try
			{
				xmlDocument.Save(path);
			}
			catch (FileLoadException)
			{
			}
		}

		/// <summary>
		/// Searches the cache folder for a file whose full path contains the hash code and loads
		/// the first one written within capabilitesCacheTimeout. Example: with a 10-minute timeout,
		/// a file written 9 minutes ago is loaded, while one written 11 minutes ago is ignored, so
		/// the caller downloads the document again and overwrites the file.
		/// </summary>
		private XmlDocument GetCacheXml(string requestCapabilities)
		{
			//Load xml from CalteTo Temp directory
			XmlDocument returnValue = null;

			//Create a path to be used to store the file
			string hashCode = requestCapabilities.GetHashCode().ToString();
			string path = Path.GetTempPath() + @"CalteTo\TiledWmsRasterLayer\" + hashCode + ".xml";
			if (!Directory.Exists(Path.GetDirectoryName(path)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
			}

			DirectoryInfo directoryInfo = new DirectoryInfo(Path.GetTempPath() + @"CalteTo\TiledWmsRasterLayer\");
			FileInfo[] tempFileInfos = directoryInfo.GetFiles();

			foreach (FileInfo fileInfo in tempFileInfos)
			{
				if (fileInfo.FullName.Contains(hashCode))
				{
					//Caching time:Default is 10 minutes.
					DateTime lastWriteTime = File.GetLastWriteTime(fileInfo.FullName);
					if ((DateTime.Now.Subtract(lastWriteTime) < this.capabilitesCacheTimeout))
					{
						returnValue = new XmlDocument();
						returnValue.Load(fileInfo.FullName);
						break;
					}
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Sends the capabilities request through SendWebRequest, so event handlers see it too, and
		/// loads the reply with DTD processing ignored and no XML resolver, so external entities
		/// are not fetched. Only the response stream is closed in the finally block; an exception
		/// from the request or the XML load reaches the caller.
		/// </summary>
		private XmlDocument GetRemoteXml(string requestCapabilities, WebProxy webProxy, ICredentials credentials)
		{
			XmlDocument returnValue = null;
			Stream stream = null;
			try
			{
				WebRequest webRequest = WebRequest.Create(requestCapabilities);
				if (credentials != null)
				{
					webRequest.Credentials = credentials;
				}
				else
				{
					webRequest.Credentials = CredentialCache.DefaultCredentials;
				}
				webRequest.Proxy = webProxy;
				WebResponse response = SendWebRequest(webRequest);
				stream = response.GetResponseStream();
				XmlTextReader xmlTextReader = new XmlTextReader(requestCapabilities, stream);
				xmlTextReader.DtdProcessing = DtdProcessing.Ignore;
				xmlTextReader.XmlResolver = null;
				returnValue = new XmlDocument();
				returnValue.XmlResolver = null;
				returnValue.Load(xmlTextReader);

			}
			finally
			{
				//Shutdown the stream securely
				if (stream != null)
				{
					stream.Close();
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Reads the version from the root's version attribute. The prefix sm is bound to the WMS
		/// namespace for 1.3.x documents and to the empty namespace otherwise, so one set of sm:
		/// paths serves both kinds. The Service and Capability sections are parsed only when
		/// present.
		/// </summary>
		private void ParseCapabilities(XmlDocument xmlDocument, XmlNamespaceManager namespaceManager)
		{
			if (xmlDocument.DocumentElement.Attributes["version"] != null)
			{
				version = xmlDocument.DocumentElement.Attributes["version"].Value;
				namespaceManager.AddNamespace(string.Empty, "http://www.opengis.net/wms");
				if (version.Contains("1.3."))
				{
					namespaceManager.AddNamespace("sm", "http://www.opengis.net/wms");
				}
				else
				{
					namespaceManager.AddNamespace("sm", "");
				}
				namespaceManager.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
				namespaceManager.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
			}
			XmlNode xmlNodeServiceDescription = xmlDocument.DocumentElement.SelectSingleNode("sm:Service", namespaceManager);
			XmlNode xmlNodeCapability = xmlDocument.DocumentElement.SelectSingleNode("sm:Capability", namespaceManager);
			if (xmlNodeServiceDescription != null)
			{
				ParseServiceDescription(xmlNodeServiceDescription, namespaceManager);
			}
			if (xmlNodeCapability != null)
			{
				ParseCapability(xmlNodeCapability, namespaceManager);
			}
		}

		/// <summary>
		/// Copies the title, online resource link, abstract, fees, access constraints, keywords and
		/// contact details into serviceDescription; any missing element becomes null through
		/// ParseOneNode.
		/// </summary>
		private void ParseServiceDescription(XmlNode nodeServiceDescription, XmlNamespaceManager namespaceManager)
		{
			serviceDescription.Title = ParseOneNode(nodeServiceDescription, "sm:Title", namespaceManager);
			serviceDescription.OnlineResource = ParseOneNode(nodeServiceDescription, "sm:OnlineResource/@xlink:href", namespaceManager);
			serviceDescription.Abstract = ParseOneNode(nodeServiceDescription, "sm:Abstract", namespaceManager);
			serviceDescription.Fees = ParseOneNode(nodeServiceDescription, "sm:Fees", namespaceManager);
			serviceDescription.AccessConstraints = ParseOneNode(nodeServiceDescription, "sm:AccessConstraints", namespaceManager);

			XmlNodeList nodeList = nodeServiceDescription.SelectNodes("sm:KeywordList/sm:Keyword", namespaceManager);
			if (nodeList != null)
			{
				serviceDescription.KeyWords = new string[nodeList.Count];
				for (int i = 0; i <= nodeList.Count - 1; i++)
				{
					serviceDescription.KeyWords[i] = nodeList[i].InnerText;
				}
			}

			// Contact information is reset before it is filled, so values from an earlier parse do
			// not survive.
			serviceDescription.contactInformation = default(WmsContactInformation);
			serviceDescription.contactInformation.address.Address = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactAddress/sm:Address", namespaceManager);
			serviceDescription.contactInformation.address.AddressType = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactAddress/sm:AddressType", namespaceManager);
			serviceDescription.contactInformation.address.City = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactAddress/sm:City", namespaceManager);
			serviceDescription.contactInformation.address.Country = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactAddress/sm:Country", namespaceManager);
			serviceDescription.contactInformation.address.PostCode = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactAddress/sm:PostCode", namespaceManager);
			serviceDescription.contactInformation.address.StateOrProvince = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:StateOrProvince", namespaceManager);
			serviceDescription.contactInformation.ElectronicMailAddress = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactElectronicMailAddress", namespaceManager);
			serviceDescription.contactInformation.FacsimileTelephone = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactFacsimileTelephone", namespaceManager);
			serviceDescription.contactInformation.personPrimary.Organization = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactPersonPrimary/sm:ContactOrganisation", namespaceManager);
			serviceDescription.contactInformation.personPrimary.Person = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactPersonPrimary/sm:ContactPerson", namespaceManager);
			serviceDescription.contactInformation.VoiceTelephone = ParseOneNode(nodeServiceDescription, "sm:ContactInformation/sm:ContactVoiceTelephone", namespaceManager);
		}

		/// <summary>
		/// Returns the inner text of the first match, or null when the path matches nothing.
		/// </summary>
		private static string ParseOneNode(XmlNode node, string nodeName, XmlNamespaceManager namespaceManager)
		{
			if (node.SelectSingleNode(nodeName, namespaceManager) != null)
			{
				return node.SelectSingleNode(nodeName, namespaceManager).InnerText;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// The Request element must be present, because ParseRequest dereferences it without a
		/// check. Each top-level Layer is parsed recursively, added to wmsServerLayers and given
		/// inherited styles.
		/// </summary>
		private void ParseCapability(XmlNode nodeCapability, XmlNamespaceManager namespaceManager)
		{
			// Parse requests
			XmlNode xmlNodeRequest = nodeCapability.SelectSingleNode("sm:Request", namespaceManager);
			ParseRequest(xmlNodeRequest, namespaceManager);

			// Parse layers
			XmlNodeList xmlNodeLayers = nodeCapability.SelectNodes("sm:Layer", namespaceManager);
			foreach (XmlNode xmlNodeLayer in xmlNodeLayers)
			{
				//process layer resursivly. Floor level means that there
				//are no child layers within layer object.
				WmsServerLayer wmsServerLayer = ParseLayer(xmlNodeLayer, namespaceManager);
				// Layers are appended, not replaced; OpenCore's once-only guard keeps a second
				// parse from adding them twice.
				wmsServerLayers.Add(wmsServerLayer);
				SetSubLayersDefaultAttributes(wmsServerLayer);
			}

			//parse exceptions formats
			XmlNode xmlNodeException = nodeCapability.SelectSingleNode("sm:Exception", namespaceManager);
			if (xmlNodeException != null)
			{
				ParseExceptions(xmlNodeException, namespaceManager);
			}
		}

		/// <summary>
		/// Creates wmsRequests from the HTTP children of GetMap's DCPType, one entry per method
		/// element, and then adds one endpoint for each further server URI using the first entry's
		/// method. A missing GetMap element or a method element without OnlineResource causes a
		/// NullReferenceException. Output and feature info formats are appended to the lists
		/// OpenCore created.
		/// </summary>
		private void ParseRequest(XmlNode xmlRequestNode, XmlNamespaceManager namespaceManager)
		{
			// Fill WMS requests...
			XmlNode xmlGetMap = xmlRequestNode.SelectSingleNode("sm:GetMap", namespaceManager);
			XmlNode xmlGetMapHttp = xmlGetMap.SelectSingleNode("sm:DCPType/sm:HTTP", namespaceManager);
			if (xmlGetMapHttp != null && xmlGetMapHttp.HasChildNodes)
			{
				wmsRequests = new Collection<WmsOnlineResource>();
				for (int i = 0; i < xmlGetMapHttp.ChildNodes.Count; i++)
				{
					WmsOnlineResource request = new WmsOnlineResource();
					request.Type = xmlGetMapHttp.ChildNodes[i].Name;
					request.OnlineResource = xmlGetMapHttp.ChildNodes[i].SelectSingleNode("sm:OnlineResource", namespaceManager).Attributes["xlink:href"].InnerText;
					wmsRequests.Add(request);
				}

				//Add an OnlineResource for each of the other uris, using the type of the first request.
				if (wmsRequests.Count > 0)
				{
					string wmsType = wmsRequests[0].Type;
					//Start from 1 because the first uri is the one the capabilities came from.
					for (int i = 1; i < serverUris.Count; i++)
					{
						// Example: with three server URIs and a capabilities document that lists
						// only a Get endpoint, URIs two and three are added as Get endpoints,
						// giving three endpoints and three tile threads per batch.
						WmsOnlineResource onlineResource = new WmsOnlineResource(serverUris[i].ToString(), wmsType);
						if (!wmsRequests.Contains(onlineResource))
						{
							wmsRequests.Add(onlineResource);
						}
					}
				}
			}
			// Formats are appended in document order, and duplicates in the capabilities are kept.
			XmlNodeList xmlFormats = xmlGetMap.SelectNodes("sm:Format", namespaceManager);
			for (int i = 0; i <= xmlFormats.Count - 1; i++)
			{
				serverOutputFormats.Add(xmlFormats[i].InnerText);
			}


			XmlNodeList xmlGetFeatureInfo = xmlRequestNode.SelectNodes("sm:GetFeatureInfo/sm:Format", namespaceManager);
			for (int i = 0; i <= xmlGetFeatureInfo.Count - 1; i++)
			{
				serverFeatureInfoFormats.Add(xmlGetFeatureInfo[i].InnerText);
			}
		}

		/// <summary>
		/// Builds one WmsServerLayer and recurses into nested Layer elements. Each child is parsed
		/// with the same namespace manager, so the lookups follow the same version rules at every
		/// depth.
		/// </summary>
		private WmsServerLayer ParseLayer(XmlNode xmlLayer, XmlNamespaceManager nameSpaceManager)
		{
			WmsServerLayer layer = new WmsServerLayer();
			layer.Name = ParseOneNode(xmlLayer, "sm:Name", nameSpaceManager);
			layer.Title = ParseOneNode(xmlLayer, "sm:Title", nameSpaceManager);
			layer.Abstract = ParseOneNode(xmlLayer, "sm:Abstract", nameSpaceManager);

			XmlAttribute xmlQueryableAttrib = xmlLayer.Attributes["queryable"];
			// A layer counts as queryable only when the attribute text is exactly 1.
			layer.Queryable = (xmlQueryableAttrib != null && xmlQueryableAttrib.InnerText == "1");

			XmlNodeList xmlNodeList = xmlLayer.SelectNodes("sm:KeywordList/sm:Keyword", nameSpaceManager);
			if (xmlNodeList != null)
			{
				layer.KeyWords = new string[xmlNodeList.Count];
				for (int i = 0; i <= xmlNodeList.Count - 1; i++)
				{
					layer.KeyWords[i] = xmlNodeList[i].InnerText;
				}
			}

			XmlNodeList xmlNodeListCrs = xmlLayer.SelectNodes("sm:CRS", nameSpaceManager);
			XmlNodeList xmlNodeListSrs = xmlLayer.SelectNodes("sm:SRS", nameSpaceManager);
			// CRS elements take precedence over SRS elements, and every code is upper-cased, so
			// epsg:4326 is stored as EPSG:4326.
			if (xmlNodeListCrs != null && xmlNodeListCrs.Count > 0)
			{
				layer.Crs = new string[xmlNodeListCrs.Count];
				for (int i = 0; i <= xmlNodeListCrs.Count - 1; i++)
				{
					layer.Crs[i] = xmlNodeListCrs[i].InnerText.ToUpperInvariant();
				}
			}
			else
			{
				layer.Crs = new string[xmlNodeListSrs.Count];
				for (int i = 0; i <= xmlNodeListSrs.Count - 1; i++)
				{
					layer.Crs[i] = xmlNodeListSrs[i].InnerText.ToUpperInvariant();
				}
			}

			XmlNodeList xmlStyleNodeList = xmlLayer.SelectNodes("sm:Style", nameSpaceManager);
			if (xmlStyleNodeList != null)
			{
				layer.Styles = new WmsLayerStyle[xmlStyleNodeList.Count];
				for (int i = 0; i <= xmlStyleNodeList.Count - 1; i++)
				{
					layer.Styles[i].Name = ParseOneNode(xmlStyleNodeList[i], "sm:Name", nameSpaceManager);
					layer.Styles[i].Title = ParseOneNode(xmlStyleNodeList[i], "sm:Title", nameSpaceManager);
					layer.Styles[i].Abstract = ParseOneNode(xmlStyleNodeList[i], "sm:Abstract", nameSpaceManager);

					XmlNode xmlLengendUrl = xmlStyleNodeList[i].SelectSingleNode("sm:LegendUrl", nameSpaceManager);
					if (xmlLengendUrl != null)
					{
						layer.Styles[i].lengendUrl = new WmsStyleLegend();
						// LegendUrl needs width, height, OnlineResource and Format; a missing one
						// throws a NullReferenceException, and a size that is not an integer
						// throws FormatException.
						int width = int.Parse(xmlLengendUrl.Attributes["width"].InnerText, CultureInfo.InvariantCulture);
						int height = int.Parse(xmlLengendUrl.Attributes["height"].InnerText, CultureInfo.InvariantCulture);
						layer.Styles[i].lengendUrl.Width = width;
						layer.Styles[i].lengendUrl.Height = height;
						layer.Styles[i].lengendUrl.OnLineResource.OnlineResource = xmlLengendUrl.SelectSingleNode("sm:OnlineResource", nameSpaceManager).Attributes["xlink:href"].InnerText;
						layer.Styles[i].lengendUrl.OnLineResource.Type = xmlLengendUrl.SelectSingleNode("sm:Format", nameSpaceManager).InnerText;
					}

					XmlNode xmlStyleSheetUrl = xmlStyleNodeList[i].SelectSingleNode("sm:StyleSheetURL", nameSpaceManager);
					if (xmlStyleSheetUrl != null)
					{
						layer.Styles[i].styleSheetUrl = new WmsOnlineResource();
						layer.Styles[i].styleSheetUrl.OnlineResource = xmlStyleSheetUrl.SelectSingleNode("sm:OnlineResource", nameSpaceManager).Attributes["xlink:href"].InnerText;
					}
				}
			}

			XmlNodeList xmlChildLayerNodeList = xmlLayer.SelectNodes("sm:Layer", nameSpaceManager);
			if (xmlChildLayerNodeList != null)
			{
				layer.ChildLayers = new WmsServerLayer[xmlChildLayerNodeList.Count];
				for (int i = 0; i <= xmlChildLayerNodeList.Count - 1; i++)
				{
					layer.ChildLayers[i] = ParseLayer(xmlChildLayerNodeList[i], nameSpaceManager);
				}
			}

			// The geographic LatLonBoundingBox is preferred; otherwise the first BoundingBox is
			// used, whatever CRS it is given in.
			XmlNode xmlLatLonBboxNode = xmlLayer.SelectSingleNode("sm:LatLonBoundingBox", nameSpaceManager);
			if (xmlLatLonBboxNode == null)
			{
				xmlLatLonBboxNode = xmlLayer.SelectSingleNode("sm:BoundingBox", nameSpaceManager);
			}
			if (xmlLatLonBboxNode != null)
			{
				//Independent from (WMS) version due to client implementation. Version is accesable but not used by choice.
				double minX = double.Parse(xmlLatLonBboxNode.Attributes["minx"].Value, CultureInfo.InvariantCulture);
				double minY = double.Parse(xmlLatLonBboxNode.Attributes["miny"].Value, CultureInfo.InvariantCulture);
				double maxX = double.Parse(xmlLatLonBboxNode.Attributes["maxx"].Value, CultureInfo.InvariantCulture);
				double maxY = double.Parse(xmlLatLonBboxNode.Attributes["maxy"].Value, CultureInfo.InvariantCulture);
				// The rectangle is built from upper-left and lower-right corners: minx -10, miny
				// 20, maxx 30 and maxy 60 give an upper-left of (-10, 60) and a lower-right of
				// (30, 20).
				layer.BoudingBox = new RectangleShape(minX, maxY, maxX, minY);
			}

			return layer;
		}

		private void ParseExceptions(XmlNode xnException, XmlNamespaceManager namespaceManager)
		{
			XmlNodeList xmlExceptions = xnException.SelectNodes("sm:Format", namespaceManager);
			if (xmlExceptions != null)
			{
				exceptionFormats = new string[xmlExceptions.Count];
				for (int i = 0; i <= xmlExceptions.Count - 1; i++)
				{
					exceptionFormats[i] = xmlExceptions[i].InnerText;
				}
			}
		}
		#endregion
		#endregion

		#region Private Methods
		/// <summary>
		/// Copies into a new Collection; a null source throws when it is enumerated.
		/// </summary>
		private static Collection<string> CloneCollection(IEnumerable<string> collection)
		{
			Collection<string> tempCollection = new Collection<string>();

			foreach (string item in collection)
			{
				tempCollection.Add(item);
			}

			return tempCollection;
		}

		/// <summary>
		/// Compares each corner coordinate by its relative difference, divided by the first
		/// rectangle's value, against a tolerance of 1e-8. Example: an upper-left X of 100 against
		/// 100.0000005 differs by 5e-7, which is 5e-9 relative, so they count as equal; 100.00001
		/// gives 1e-7 and does not match.
		/// </summary>
		private static bool isEqual(RectangleShape rectangleShape1, RectangleShape rectangleShape2)
		{
			double differenceX1 = rectangleShape1.UpperLeftPoint.X - rectangleShape2.UpperLeftPoint.X;
			double differenceY1 = rectangleShape1.UpperLeftPoint.Y - rectangleShape2.UpperLeftPoint.Y;
			double differenceX2 = rectangleShape1.LowerRightPoint.X - rectangleShape2.LowerRightPoint.X;
			double differenceY2 = rectangleShape1.LowerRightPoint.Y - rectangleShape2.LowerRightPoint.Y;

			differenceX1 /= rectangleShape1.UpperLeftPoint.X;
			differenceY1 /= rectangleShape1.UpperLeftPoint.Y;
			differenceX2 /= rectangleShape1.LowerRightPoint.X;
			differenceY2 /= rectangleShape1.LowerRightPoint.Y;

			bool differenceX1Ifsmall = Math.Abs(differenceX1) > 0.00000001;
			bool differenceY1Ifsmall = Math.Abs(differenceY1) > 0.00000001;
			bool differenceX2Ifsmall = Math.Abs(differenceX2) > 0.00000001;
			bool differenceY2Ifsmall = Math.Abs(differenceY2) > 0.00000001;
			if (differenceX1Ifsmall || differenceY1Ifsmall || differenceX2Ifsmall || differenceY2Ifsmall)
			{
				return false;
			}
			else
				return true;
		}

		/// <summary>
		/// Gets the feature info.
		/// </summary>
		/// <param name="screenPointF">The screen point F.</param>
		/// <param name="infoFormat">The info format.</param>
		/// <param name="maxFeatures">The max features.</param>
		/// <returns></returns>
		public Dictionary<string, Collection<Feature>> GetFeatureInfo(ScreenPointF screenPointF, string infoFormat, int maxFeatures)
		{
			return GetFeatureInfoCore(screenPointF, infoFormat, maxFeatures);
		}

		/// <summary>
		/// Gets the feature info core.
		/// </summary>
		/// <param name="screenPointF">The screen point F.</param>
		/// <param name="infoFormat">The info format.</param>
		/// <param name="maxFeatures">The max features.</param>
		/// <returns></returns>
		protected virtual Dictionary<string, Collection<Feature>> GetFeatureInfoCore(ScreenPointF screenPointF, string infoFormat, int maxFeatures)
		{
			// Queries the first server URI at a pixel of the last drawn map. TimeoutInSeconds
			// times 1000 restores the millisecond value, and unlike tile requests this URL carries
			// no signature.
			Uri uri = BuildWmsGetFeatureInfoUri(screenPointF, maxFeatures, infoFormat);
			WebRequest request = (HttpWebRequest)WebRequest.Create(uri);
			request.Timeout = TimeoutInSeconds * 1000;
			request.Proxy = WebProxy;
			request.Credentials = credentials ?? CredentialCache.DefaultCredentials;

			HttpWebRequest httpRequest = (HttpWebRequest)request;

			return HandleResponse(httpRequest);
		}

		/// <summary>
		/// Build the Wms get feature info uri.
		/// </summary>
		/// <param name="clickedPosition"></param>
		/// <param name="maxFeatures"></param>
		/// <param name="infoFormat"></param>
		/// <returns></returns>
		protected virtual Uri BuildWmsGetFeatureInfoUri(ScreenPointF clickedPosition, int maxFeatures, string infoFormat)
		{
			// Starts from the first server URI's own query and appends a GetFeatureInfo query for
			// version 1.1.1, which uses SRS, X and Y, even when the capabilities report 1.3.x.
			// BBOX comes from currentExtent and WIDTH and HEIGHT from the last image request, so
			// the clicked point must refer to that image; currentExtent stays null until GetMap
			// has run.
			UriBuilder uriBuilder = new UriBuilder(ServerUris[0]);
			StringBuilder getFeatureInfoAppend = new StringBuilder();
			StringBuilder activeLayersAppend = new StringBuilder();
			StringBuilder activeStylesAppend = new StringBuilder();
			if (ActiveLayerNames != null && ActiveLayerNames.Count > 0)
			{
				foreach (string layerName in ActiveLayerNames)
				{
					activeLayersAppend.AppendFormat(CultureInfo.InvariantCulture, "{0},", layerName);
				}
				activeLayersAppend.Remove(activeLayersAppend.Length - 1, 1);
			}
			if (ActiveStyleNames != null && ActiveStyleNames.Count > 0)
			{
				foreach (string styleName in ActiveStyleNames)
				{
					activeStylesAppend.AppendFormat(CultureInfo.InvariantCulture, "{0},", styleName);
				}
				activeStylesAppend.Remove(activeStylesAppend.Length - 1, 1);
			}
			// Values of Parameters keys named layers or styles, in any letter case, are appended
			// to the joined name text.
			foreach (string key in parameters.Keys)
			{
				if (key.Equals("layers", StringComparison.OrdinalIgnoreCase))
				{
					activeLayersAppend.AppendFormat(CultureInfo.InvariantCulture, Parameters[key]);
				}
				if (key.Equals("styles", StringComparison.OrdinalIgnoreCase))
				{
					activeStylesAppend.AppendFormat(CultureInfo.InvariantCulture, Parameters[key]);
				}
			}
			// This BBOX always uses minX,minY,maxX,maxY order, whatever AxisOrder is set to.
			string extentString = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", currentExtent.UpperLeftPoint.X, currentExtent.LowerRightPoint.Y, currentExtent.LowerRightPoint.X, currentExtent.UpperLeftPoint.Y);
			getFeatureInfoAppend.AppendFormat(CultureInfo.InvariantCulture, "SERVICE=WMS&REQUEST=GetFeatureInfo&VERSION={0}&LAYERS={1}&QUERY_LAYERS={1}&STYLES={2}&BBOX={3}&FEATURE_COUNT={4}&WIDTH={5}&HEIGHT={6}&FORMAT={7}&INFO_FORMAT={8}&SRS={9}&X={10}&Y={11}", "1.1.1", activeLayersAppend, activeStylesAppend, extentString, maxFeatures, width, height, OutputFormat, infoFormat, Crs, clickedPosition.X, clickedPosition.Y);

			uriBuilder.Query = uriBuilder.Query + "&" + getFeatureInfoAppend.ToString();
			// Removes leading ? characters so that the query built by the concatenation does not
			// begin with repeated question marks.
			uriBuilder.Query = uriBuilder.Query.TrimStart(new char[] { '?' });

			return uriBuilder.Uri;
		}

		internal Dictionary<string, Collection<Feature>> HandleResponse(WebRequest reqeust)
		{
			return HandleResponseCore(reqeust);
		}

		/// <summary>
		/// Handles the response core.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <returns></returns>
		internal virtual Dictionary<string, Collection<Feature>> HandleResponseCore(WebRequest request)
		{
			// Only replies whose content type ends in xml are parsed; any other type returns an
			// empty dictionary. A ServiceException in the reply becomes an
			// InvalidOperationException carrying its text. The response is closed in the finally
			// block.
			Dictionary<string, Collection<Feature>> featureDictionary = new Dictionary<string, Collection<Feature>>();
			HttpWebResponse httpResponse = (HttpWebResponse)SendWebRequest(request);
			string contentType = httpResponse.ContentType;

			try
			{
				if (contentType.EndsWith("xml", StringComparison.OrdinalIgnoreCase))
				{
					XmlTextReader xmlReader = new XmlTextReader(httpResponse.GetResponseStream());
					xmlReader.DtdProcessing = DtdProcessing.Ignore;
					xmlReader.XmlResolver = null;
					XmlDocument xmlDom = new XmlDocument();
					xmlDom.Load(xmlReader);


					if (xmlDom.SelectSingleNode("ServiceExceptionReport/ServiceException") != null)
					{
						string errmsg = xmlDom.SelectSingleNode("ServiceExceptionReport/ServiceException").InnerText;
						throw new InvalidOperationException(errmsg);

					}
					featureDictionary = HandleXmlInfoFormatResponse(xmlDom);
				}
			}
			finally
			{
				httpResponse.Close();
			}
			return featureDictionary;
		}

		/// <summary>
		/// Gets the feature response message.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns></returns>
		internal Dictionary<string, Collection<Feature>> HandleXmlInfoFormatResponse(XmlDocument xmlDocument)
		{
			Validators.CheckParameterIsNotNull(xmlDocument, "xmlDocument");

			return HandleXmlInfoFormatResponseCore(xmlDocument);
		}

		/// <summary>
		/// Handles the XML info format response core.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns></returns>
		internal virtual Dictionary<string, Collection<Feature>> HandleXmlInfoFormatResponseCore(XmlDocument xmlDocument)
		{
			// Expects each Name element anywhere in the document to be followed by a sibling whose
			// children are features. Each feature holds an id, a WKT geometry and
			// ColumnValues/ColumnValue pairs of name then value. Results are keyed by layer name,
			// and a repeated layer name or column name makes Dictionary.Add throw.
			Dictionary<string, Collection<Feature>> featureDictionary = new Dictionary<string, Collection<Feature>>();
			XmlNodeList layers = xmlDocument.SelectNodes("//Name");
			foreach (XmlNode layer in layers)
			{
				XmlNodeList items = layer.NextSibling.ChildNodes;
				Collection<Feature> features = new Collection<Feature>();
				foreach (XmlNode item in items)
				{
					string id = item.ChildNodes[0].FirstChild.Value;
					string wkt = item.ChildNodes[1].FirstChild.Value;

					XmlNodeList fieldItems = item.SelectNodes("ColumnValues/ColumnValue");
					Dictionary<string, string> columnValues = new Dictionary<string, string>();
					foreach (XmlNode fieldItem in fieldItems)
					{
						string columnName = fieldItem.FirstChild.FirstChild.Value;
						string columnValue = fieldItem.LastChild.FirstChild.Value;
						columnValues.Add(columnName, columnValue);
					}

					BaseShape shape = BaseShape.CreateShapeFromWellKnownData(wkt);
					// An empty or null id leaves the shape's own Id unchanged.
					if (!string.IsNullOrEmpty(id))
					{
						shape.Id = id;
					}
					Feature feature = new Feature(shape, columnValues);
					features.Add(feature);
				}
				// The key is the text node of the Name element.
				featureDictionary.Add(layer.FirstChild.Value, features);
			}
			return featureDictionary;
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			// wmsServerLayers is not serialized, so the next OpenCore parses the capabilities again.
			wmsServerLayers = new Collection<WmsServerLayer>();
			hasParsedCapabilities = false;
		}
		#endregion

		#region Nested classes

		/// <summary>
		/// Carries a tile request, its cell and the shared result list into GetOneTile, whose
		/// thread entry point accepts a single object.
		/// </summary>
		private class RequestState
		{
			public TileMatrixCell Cell;
			public WebRequest Request;
			public Collection<BitmapTile> Tiles;

			public RequestState(WebRequest request, TileMatrixCell cell, Collection<BitmapTile> tiles)
			{
				Request = request;
				Cell = cell;
				Tiles = tiles;
			}
		}


		#endregion

	}
}
