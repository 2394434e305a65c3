/*
 * Sends GPS location reports and device error logs to a remote gateway web service, and fetches
 * and acknowledges the commands queued for devices. DeviceMessage holds one location fix and turns
 * itself into a LocationMessage XML string through Helper. For each call, GatewayManager creates a
 * new service proxy, points it at GatewayUri and passes ApiKey. Helper then turns the string reply
 * into a PostResult or into DeviceCommand objects. GatewayUri must be set before any call, because
 * every call reads its AbsoluteUri.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Data;
using System.Xml;
using System.Diagnostics;
using System.Web.Services;

namespace DalreNia.GpstrackingServer.Geteways.GatewaySdk
{
	#region Objects
	// Device and Command Objects
	public class DeviceMessage
	{
		/// <summary>
		/// Chains through the overloads to the nine-argument constructor with DeviceId "-1",
		/// DateTime.MinValue and zeros, so GpsAccuracyInMeters ends up 0, not the field
		/// initializer's 1.
		/// </summary>
		public DeviceMessage() : this("-1",DateTime.MinValue,0,0,0,0,0,0){}
		/// <summary>
		/// Leaves altitude, speed and heading at 0 and Idle false.
		/// </summary>
		public DeviceMessage(string deviceId, DateTime utcDateTime, decimal longitude, decimal latitude, int gpsAccuracyInMeters) : this(deviceId, utcDateTime, longitude, latitude, gpsAccuracyInMeters,0,0,0) {}
		public DeviceMessage(string deviceId, DateTime utcDateTime, decimal longitude, decimal latitude, int gpsAccuracyInMeters, int altitudeInMeters, int speedInKph, int heading):this(deviceId, utcDateTime, longitude, latitude, gpsAccuracyInMeters, altitudeInMeters, speedInKph, heading, false){}
		public DeviceMessage(string deviceId, DateTime utcDateTime, decimal longitude, decimal latitude, int gpsAccuracyInMeters, int altitudeInMeters, int speedInKph, int heading, bool idle)
		{
			this.DeviceId = deviceId;
			this.UtcDateTime = utcDateTime;
			this.Longitude = longitude;
			this.Latitude = latitude;
			this.GpsAccuracyInMeters = gpsAccuracyInMeters;
			this.AltitudeInMeters = altitudeInMeters;
			this.SpeedInKph = speedInKph;
			this.Heading = heading;
			this.Idle = idle;
		}

		/// <summary>
		/// Field initializers run before the constructor body. Every constructor ends in the
		/// nine-argument one, which overwrites each of these fields except mRawDebugMessage and the
		/// two collections.
		/// </summary>
		private DateTime mUtcDateTime = DateTime.MinValue;
		private decimal mLongitude = 0.0M;
		private decimal mLatitude = 0.0M;
		private int mGpsAccuracyInMeters = 1;
		private int mAltitudeInMeters = 0;
		private int mSpeedInKph = 0;
		private int mHeading = 0;
		private bool mIdle = false;
		/// <summary>
		/// No constructor sets this, so it stays empty unless a caller assigns it before
		/// serialising.
		/// </summary>
		private string mRawDebugMessage = "";
		   

		/// <summary>
		/// Alerts and CustomData expose these collections without setters, so callers add items to
		/// them instead of replacing them.
		/// </summary>
		private Collection<string> mAlerts = new Collection<string>();
		private Collection<CustomData> mCustomData = new Collection<CustomData>();
		/// <summary>
		/// DeviceId has no initializer and must be non-null when GetGatewayXml runs, because the
		/// builder calls ToString on it.
		/// </summary>
		public string DeviceId { get { return mDeviceId; } set { mDeviceId = value; } } private string mDeviceId;
		public DateTime UtcDateTime { get { return mUtcDateTime; } set { mUtcDateTime = value; } }
		public decimal Longitude { get { return mLongitude; } set { mLongitude = value; } }
		public decimal Latitude { get { return mLatitude; } set { mLatitude = value; } }
		public int GpsAccuracyInMeters { get { return mGpsAccuracyInMeters; } set { mGpsAccuracyInMeters = value; } }
		public int AltitudeInMeters { get { return mAltitudeInMeters; } set { mAltitudeInMeters = value; } }
		public int SpeedInKph { get { return mSpeedInKph; } set { mSpeedInKph = value; } }
		public string RawDebugMessage { get { return mRawDebugMessage; } set { mRawDebugMessage = value; } }
		public int Heading { get { return mHeading; } set { mHeading = value; } }
		public bool Idle { get { return mIdle; } set { mIdle = value; } }
		public Collection<string> Alerts { get { return mAlerts; } }
		public Collection<CustomData> CustomData { get { return mCustomData; } }

		/// <summary>
		/// Returns a string XML representation.
		/// </summary>
		internal string GetGatewayXml()
		{
			// Helper fixes the element layout. Alerts are trimmed there, and the other values are
			// written as given.
			return Helper.BuildLocationMessageXmlString(this.DeviceId,
			this.UtcDateTime,
			this.Longitude,
			this.Latitude,
			this.GpsAccuracyInMeters,
			this.AltitudeInMeters,
			this.SpeedInKph,
			this.Heading,
            this.Idle,
			this.RawDebugMessage,
			this.Alerts,
			this.CustomData);
		}
	}

	/// <summary>
	/// Filled by Helper.LoadDeviceCommandFromXml from one XmlMessage row. XmlString keeps the full
	/// source text, so the original command can be read again.
	/// </summary>
	public class DeviceCommand
	{
		private Guid mId;
		private string mDeviceId;
		private string mDeviceAddress;
		private string mDeviceCategory;
		private string mCommand;
		private Collection<Parameter> mParameters = new Collection<Parameter>();
		private string mXmlString;

		public Guid Id { get { return mId; } set { mId = value; } }
		public string DeviceId { get { return mDeviceId; } set { mDeviceId = value; } }
		public string DeviceAddress { get { return mDeviceAddress; } set { mDeviceAddress = value; } }
		public string DeviceCategory { get { return mDeviceCategory; } set { mDeviceCategory = value; } }
		public string Command { get { return mCommand; } set { mCommand = value; } }
		public Collection<Parameter> Parameters { get { return mParameters; } }
		public string XmlString { get { return mXmlString; } set { mXmlString = value; } }

	}

	/// <summary>
	/// ErrorMessage holds the text after the '|' for both outcomes, so on success it carries the
	/// service's status text rather than an error.
	/// </summary>
	public class PostResult
	{
		private ResultCode mCode;
		private string mErrorMessage;

		public ResultCode Code { get { return mCode; } set { mCode = value; } }
		public string ErrorMessage { get { return mErrorMessage; } set { mErrorMessage = value; } }
	}

	// Gateway Manager
	public class GatewayManager
	{
	
		/// <summary>
		/// Read on every call, and each call builds a fresh proxy, so a change here applies to the
		/// next call.
		/// </summary>
		private Uri mGatewayUri;
		private string mApiKey;

		public Uri GatewayUri { get { return mGatewayUri; } set { mGatewayUri = value; } }
		public string ApiKey { get { return mApiKey; } set { mApiKey = value; } }

		public GatewayManager(){}

		public GatewayManager(Uri gatewayUri, string apiKey)
		{
			this.GatewayUri = gatewayUri;
			this.ApiKey = apiKey;
		}


		/// <summary>
		/// Posts a DeviceMessage to a Gateway Service.
		/// </summary>
		/// <param name="deviceMessage">The DeviceMessage to post.</param>
		public PostResult PostDeviceMessage(DeviceMessage deviceMessage)
		{
			// With a null deviceMessage, this Error/"Unknown" result is returned without any
			// request being sent.
			PostResult result = new PostResult();
			result.Code = ResultCode.Error;
			result.ErrorMessage = "Unknown";
            
            DeviceGatewayService.GatewayManager service = new DalreNia.GpstrackingServer.Geteways.GatewaySdk.DeviceGatewayService.GatewayManager();
			// Uri.AbsoluteUri throws for a relative Uri, so GatewayUri must be absolute.
			service.Url = this.GatewayUri.AbsoluteUri;
			if (deviceMessage != null)
			{
				string serviceResult = service.PostDeviceMessage(ApiKey, deviceMessage.GetGatewayXml());
				// This replaces the default outright: a reply with neither known prefix gives
				// Code's default value and a null ErrorMessage, not Error/"Unknown".
				result = Helper.LoadPostResult(serviceResult);
			}

			return result;
		}

		/// <summary>
		/// Sends the Guid in its standard hyphenated text form. There is no try/catch, so proxy
		/// exceptions reach the caller, unlike in LogDeviceError.
		/// </summary>
		public PostResult UpdateDeviceCommandStatus(Guid id, string status)
		{
			PostResult result = new PostResult();
			result.Code = ResultCode.Error;
			result.ErrorMessage = "Unknown";

			DeviceGatewayService.GatewayManager service = new DalreNia.GpstrackingServer.Geteways.GatewaySdk.DeviceGatewayService.GatewayManager();
			service.Url = this.GatewayUri.AbsoluteUri;
			string serviceResult = service.UpdateDeviceCommandStatus(ApiKey, id.ToString(), status);
			result = Helper.LoadPostResult(serviceResult);
			return result;
		}

		/// <summary>
		/// Reads the account's command queue. A reply that does not start with '&lt;' gives an
		/// empty DataSet and so an empty collection. Only the first table is read, and each row's
		/// XmlMessage column is parsed into one DeviceCommand.
		/// </summary>
		public Collection<DeviceCommand> GetDeviceCommands()
		{
			Collection<DeviceCommand> commands = new Collection<DeviceCommand>();
			DeviceGatewayService.GatewayManager service = new DalreNia.GpstrackingServer.Geteways.GatewaySdk.DeviceGatewayService.GatewayManager();

			service.Url = this.GatewayUri.AbsoluteUri;
			string serviceResult = service.GetDeviceCommandsForAccount(this.ApiKey);
			DataSet ds = Helper.GetDatasetFromString(serviceResult);
			if (ds.Tables.Count > 0)
			{
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					DeviceCommand command = Helper.LoadDeviceCommandFromXml(dr["XmlMessage"].ToString());
					commands.Add(command);
				}
			}
			return commands;
		}

		/// <summary>
		/// Same as the account-wide overload, but the service is asked only for commands belonging
		/// to applicationId.
		/// </summary>
		public Collection<DeviceCommand> GetDeviceCommands(string applicationId)
		{
			Collection<DeviceCommand> commands = new Collection<DeviceCommand>();
			DeviceGatewayService.GatewayManager service = new DalreNia.GpstrackingServer.Geteways.GatewaySdk.DeviceGatewayService.GatewayManager();

			service.Url = this.GatewayUri.AbsoluteUri;
			string serviceResult = service.GetDeviceCommandsForApplication(this.ApiKey, applicationId);
			DataSet ds = Helper.GetDatasetFromString(serviceResult);
			if (ds.Tables.Count > 0)
			{
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					DeviceCommand command = Helper.LoadDeviceCommandFromXml(dr["XmlMessage"].ToString());
					commands.Add(command);
				}
			}
			return commands;
		}
		
		/// <summary>
		/// Uses an error login service to save error details.
		/// </summary>
		/// <param name="deviceId">The unique Id for the device.</param>
		/// <param name="errorSource">Source of the error provided by a String.</param>
		/// <param name="errorMessage">Message of the error provided by a String.</param>
		public PostResult LogDeviceError(string deviceId, string errorSource, string errorMessage)
		{
			PostResult result = new PostResult();
			result.Code = ResultCode.Error;
			result.ErrorMessage = "Unknown";

			// The only method that catches: any failure, including a null GatewayUri, is written
			// to Trace and the Error/"Unknown" default is returned.
			try
			{
				DeviceGatewayService.GatewayManager service = new DalreNia.GpstrackingServer.Geteways.GatewaySdk.DeviceGatewayService.GatewayManager();
				service.Url = this.GatewayUri.AbsoluteUri;
				string missiveResult = service.LogDeviceError(ApiKey, deviceId, errorSource, errorMessage);
				result = Helper.LoadPostResult(missiveResult);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}

			return result;
		}
		
	}
	#endregion

	#region Helper
	/// <summary>
	/// Stateless XML helpers shared by DeviceMessage and GatewayManager.
	/// </summary>
	static internal class Helper
	{
		/// <summary>
		/// A reply such as "Error|..." does not start with '&lt;', so it gives a DataSet with no
		/// tables, which callers take as no data. DTD processing is prohibited and the resolver is
		/// null, so no external entity is fetched while reading.
		/// </summary>
		public static DataSet GetDatasetFromString(string value)
		{
			DataSet ds = new DataSet();
			if(!value.StartsWith("<"))
				return ds;
			System.Xml.XmlTextReader xtr = new XmlTextReader(new StringReader(value));
			xtr.DtdProcessing = DtdProcessing.Prohibit;
			xtr.XmlResolver = null;
			ds.ReadXml(xtr);
			string schema = ds.GetXmlSchema();
			xtr.Close();
			return ds;
		}

		/// <summary>
		/// Numbers use the invariant culture, so the decimal separator is always '.': Longitude
		/// -73.5M is written as "-73.5". The date comes out month/day/year with 24-hour time and no
		/// offset, and Idle comes out as "True" or "False".
		/// </summary>
		public static string BuildLocationMessageXmlString(string DeviceId, DateTime UtcDateTime, decimal Longitude, decimal Latitude, int GpsAccuracyInMeters, int AltitudeInMeters, int SpeedInKph, int Heading, bool Idle, string RawDebugMessage, Collection<string> Alert, Collection<CustomData> CustomData)
		{
			XmlDocument xmlDocument = new XmlDocument();
			// The root element is never appended to xmlDocument; only its OuterXml is returned,
			// with no XML declaration.
			XmlElement rootElement = xmlDocument.CreateElement("", "LocationMessage", "");
			AddNewElement(xmlDocument, rootElement, "DeviceId", DeviceId.ToString());
			AddNewElement(xmlDocument, rootElement, "UtcDateTime", UtcDateTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
			AddNewElement(xmlDocument, rootElement, "Longitude", Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
			AddNewElement(xmlDocument, rootElement, "Latitude", Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
			AddNewElement(xmlDocument, rootElement, "GpsAccuracyInMeters", GpsAccuracyInMeters.ToString(System.Globalization.CultureInfo.InvariantCulture));
			AddNewElement(xmlDocument, rootElement, "AltitudeInMeters", AltitudeInMeters.ToString(System.Globalization.CultureInfo.InvariantCulture));
			AddNewElement(xmlDocument, rootElement, "SpeedInKph", SpeedInKph.ToString(System.Globalization.CultureInfo.InvariantCulture));
			AddNewElement(xmlDocument, rootElement, "Heading", Heading.ToString(System.Globalization.CultureInfo.InvariantCulture));
            AddNewElement(xmlDocument, rootElement, "Idle", Idle.ToString(System.Globalization.CultureInfo.InvariantCulture));
			AddNewElement(xmlDocument, rootElement, "RawDebugMessage",RawDebugMessage);

			// DeviceAlerts is written even with no alerts, as an empty element, so the receiver
			// always finds the container.
			XmlElement alertsNode = AddNewElement(xmlDocument, rootElement, "DeviceAlerts", "");
			for (int i = 0; i < Alert.Count; i++)
			{
				AddNewElement(xmlDocument, alertsNode, "DeviceAlert", Alert[i].Trim());
			}

			// The container and each item are both named CustomData; items are told apart by their
			// Name and MimeType attributes.
			XmlElement customNode = AddNewElement(xmlDocument, rootElement, "CustomData", "");
			foreach (CustomData data in CustomData)
			{
				string value = data.Value;
				XmlElement element = AddNewElement(xmlDocument, customNode, "CustomData", value);

				element.SetAttribute("Name", data.Name);
				// For MimeType.Custom the free-text CustomMimeType is sent; any other value is
				// sent as its enum member name.
				if (data.MimeType == MimeType.Custom)
				{
					element.SetAttribute("MimeType", data.CustomMimeType);
				}
				else
				{
					element.SetAttribute("MimeType", data.MimeType.ToString());
				}
			}

			return rootElement.OuterXml;
		}

		/// <summary>
		/// InnerText escapes markup, so a value "a&lt;b" is stored as text "a&amp;lt;b", not parsed
		/// as XML.
		/// </summary>
		private static XmlElement AddNewElement(XmlDocument XmlDocument, XmlElement RootElement, string Element, string Value)
		{
			XmlElement e = XmlDocument.CreateElement("", Element, "");
			e.InnerText = Value;
			RootElement.AppendChild(e);
			return e;
		}

		/// <summary>
		/// Each field lookup parses the whole string again. The paths start at the root
		/// DeviceCommandMessage, so a missing node makes GetValueFromXml dereference null, and an
		/// ID that is not a GUID makes the Guid constructor throw.
		/// </summary>
		public static DeviceCommand LoadDeviceCommandFromXml(string XmlString)
		{
			DeviceCommand command = new DeviceCommand();
			command.Command = GetValueFromXml(XmlString, "DeviceCommandMessage/CommandName");
			command.Id = new Guid(GetValueFromXml(XmlString, "DeviceCommandMessage/DeviceCommandMessageID"));
			command.DeviceCategory = GetValueFromXml(XmlString, "DeviceCommandMessage/DeviceCategory");
			command.DeviceId = GetValueFromXml(XmlString, "DeviceCommandMessage/DeviceID");
			command.XmlString = XmlString;

			XmlNodeList parameterNodes = getCommandParameters(XmlString, "DeviceCommandMessage/Parameters/Parameter");
			foreach (XmlNode node in parameterNodes)
			{
				// Each Parameter element must carry a Name attribute; its text content becomes the
				// value.
				Parameter parameter = new Parameter(node.Attributes["Name"].Value.ToString(), node.InnerText.ToString());
				command.Parameters.Add(parameter);
			}

			return command;
		}

		/// <summary>
		/// Setting XmlResolver to null keeps LoadXml from resolving external resources.
		/// </summary>
		private static XmlNodeList getCommandParameters(string XmlString, string Node)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(XmlString);

			return xmlDocument.SelectNodes(Node);
		}

		/// <summary>
		/// Returns the InnerText of the first node matching the path; nested markup is flattened to
		/// its text.
		/// </summary>
		private static string GetValueFromXml(string XmlMessage, string Node)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(XmlMessage);
			XmlNode xmlNode = xmlDocument.SelectSingleNode(Node);
			return xmlNode.InnerText.ToString();
		}

		/// <summary>
		/// Parses errors and status messages.  Status messages come back as a string on success.
		/// </summary>
		public static PostResult LoadPostResult(string s)
		{
			// "Success|Saved" gives Success with "Saved", and "Error|a|b" gives Error with "a|b",
			// since the split is at the first '|'. Any other reply leaves both properties at their
			// defaults.
			PostResult result = new PostResult();
			if (s.StartsWith("Error|"))
			{
				result.Code = ResultCode.Error;
				result.ErrorMessage = s.Substring(s.IndexOf('|') + 1);
			}
			if (s.StartsWith("Success|"))
			{
				result.Code = ResultCode.Success;
				result.ErrorMessage = s.Substring(s.IndexOf('|') + 1);
			}
			return result;
		}
	}
	#endregion
}
