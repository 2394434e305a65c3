// Stand-in gateway server: the gateway web service (GatewayManager.asmx) that the SDK's SOAP proxy calls.
// Every call checks the API key; replies are "Success|..." or "Error|...", command lists are DataSet XML.
using System;
using System.Globalization;
using System.Web.Services;
using System.Xml;

namespace GatewayServer
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class GatewayManager : WebService
    {
        private const string BadKey = "Error|Invalid API key.";

        /// <summary>Commands are listed until the device answers them as Completed or Failed.</summary>
        private const string OpenCommands = "Status NOT IN ('Completed', 'Failed')";

        [WebMethod]
        public string PostDeviceMessage(string apiKey, string xml)
        {
            if (!GatewayStore.IsApiKey(apiKey))
                return BadKey;
            XmlElement root;
            try
            {
                root = Load(xml).DocumentElement;
            }
            catch (XmlException ex)
            {
                return "Error|Bad XML: " + ex.Message;
            }
            if (root.Name != "LocationMessage")
                return "Error|Not a LocationMessage.";
            foreach (string name in new[] { "DeviceId", "UtcDateTime", "Longitude", "Latitude" })
                if (root[name] == null)
                    return "Error|Missing " + name + ".";
            DateTime time;
            decimal longitude, latitude;
            if (!DateTime.TryParse(root["UtcDateTime"].InnerText, CultureInfo.InvariantCulture, DateTimeStyles.None, out time)
                || !decimal.TryParse(root["Longitude"].InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out longitude)
                || !decimal.TryParse(root["Latitude"].InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out latitude))
                return "Error|Bad time or position.";
            lock (GatewayStore.Lock)
            {
                int number = GatewayStore.Messages.Rows.Count + 1;
                GatewayStore.Messages.Rows.Add(number, root["DeviceId"].InnerText, time, longitude, latitude, xml);
                return "Success|" + number;
            }
        }

        [WebMethod]
        public string UpdateDeviceCommandStatus(string apiKey, string id, string status)
        {
            if (!GatewayStore.IsApiKey(apiKey))
                return BadKey;
            Guid guid;
            if (!Guid.TryParse(id, out guid))
                return "Error|Bad command id.";
            lock (GatewayStore.Lock)
            {
                foreach (System.Data.DataRow row in GatewayStore.Commands.Rows)
                {
                    if ((Guid)row["DeviceCommandMessageID"] == guid)
                    {
                        row["Status"] = status;
                        return "Success|" + status;
                    }
                }
            }
            return "Error|No device command " + id + ".";
        }

        [WebMethod]
        public string GetDeviceCommandsForAccount(string apiKey)
        {
            if (!GatewayStore.IsApiKey(apiKey))
                return BadKey;
            return GatewayStore.ToDataSetXml(GatewayStore.Commands, OpenCommands);
        }

        [WebMethod]
        public string GetDeviceCommandsForApplication(string apiKey, string applicationId)
        {
            if (!GatewayStore.IsApiKey(apiKey))
                return BadKey;
            return GatewayStore.ToDataSetXml(GatewayStore.Commands, OpenCommands + " AND ApplicationId = '" + (applicationId ?? "").Replace("'", "''") + "'");
        }

        [WebMethod]
        public string LogDeviceError(string apiKey, string deviceId, string source, string message)
        {
            if (!GatewayStore.IsApiKey(apiKey))
                return BadKey;
            lock (GatewayStore.Lock)
            {
                int number = GatewayStore.Errors.Rows.Count + 1;
                GatewayStore.Errors.Rows.Add(number, deviceId, source, message);
                return "Success|" + number;
            }
        }

        /// <summary>
        /// Queues a command for a device, to try the SDK with. Parameters are "Name=Value" lines.
        /// Replies "Success|" and the new command's id.
        /// </summary>
        [WebMethod]
        public string AddDeviceCommand(string apiKey, string applicationId, string deviceId, string deviceCategory, string commandName, string parameters)
        {
            if (!GatewayStore.IsApiKey(apiKey))
                return BadKey;
            Guid id = Guid.NewGuid();
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("DeviceCommandMessage");
            doc.AppendChild(root);
            Add(root, "DeviceCommandMessageID", id.ToString());
            Add(root, "DeviceID", deviceId);
            Add(root, "DeviceCategory", deviceCategory);
            Add(root, "CommandName", commandName);
            XmlElement list = Add(root, "Parameters", "");
            foreach (string line in (parameters ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = line.IndexOf('=');
                if (equals < 1)
                    return "Error|Parameter '" + line + "' is not Name=Value.";
                Add(list, "Parameter", line.Substring(equals + 1)).SetAttribute("Name", line.Substring(0, equals));
            }
            lock (GatewayStore.Lock)
                GatewayStore.Commands.Rows.Add(id, applicationId, deviceId, "Pending", doc.OuterXml);
            return "Success|" + id;
        }

        /// <summary>The stored location messages as DataSet XML, to see what was posted.</summary>
        [WebMethod]
        public string GetDeviceMessages(string apiKey)
        {
            return GatewayStore.IsApiKey(apiKey) ? GatewayStore.ToDataSetXml(GatewayStore.Messages, "") : BadKey;
        }

        /// <summary>The logged device errors as DataSet XML.</summary>
        [WebMethod]
        public string GetDeviceErrors(string apiKey)
        {
            return GatewayStore.IsApiKey(apiKey) ? GatewayStore.ToDataSetXml(GatewayStore.Errors, "") : BadKey;
        }

        private static XmlDocument Load(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml ?? "");
            return doc;
        }

        private static XmlElement Add(XmlElement parent, string name, string text)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(name);
            element.InnerText = text ?? "";
            parent.AppendChild(element);
            return element;
        }
    }
}
