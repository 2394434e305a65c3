// Stand-in device simulator manager server: the web service (DeviceSimulator/WSDeviceSimulatorManager.asmx) that the
// simulator's proxy calls for an account's devices and a device's last location. It runs in the gateway's
// web app: the account (UserName, Password, ApiKey) and its devices are the appSettings of Web.config, and
// a device's last location is the last location message posted for it to the gateway (GatewayStore).
// Replies are DataSet XML, or "Error|..." when the account or device is not known.
using System;
using System.Configuration;
using System.Data;
using System.Web.Services;

namespace GatewayServer
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class WSDeviceSimulatorManager : WebService
    {
        private const string BadLogin = "Error|Invalid user name, password or API key.";

        /// <summary>The account's devices: one row each with CarrierName, DeviceName and IMEI.</summary>
        [WebMethod]
        public string GetDevicesByAPIKey(string userName, string password, string apiKey)
        {
            if (!IsAccount(userName, password) || !GatewayStore.IsApiKey(apiKey))
                return BadLogin;
            DataTable devices = GetDevices();
            DataSet ds = new DataSet();
            ds.Tables.Add(devices);
            return ds.GetXml();
        }

        /// <summary>The device's last location, Xpoint (longitude) and Ypoint (latitude); no row before its first message.</summary>
        [WebMethod]
        public string GetCurrentLocationByDevice(string userName, string password, string imei)
        {
            if (!IsAccount(userName, password))
                return BadLogin;
            if (GetDevices().Select("IMEI = '" + (imei ?? "").Replace("'", "''") + "'").Length == 0)
                return "Error|No device " + imei + " in the account.";
            DataTable location = new DataTable("Location");
            location.Columns.Add("IMEI", typeof(string));
            location.Columns.Add("Xpoint", typeof(decimal));
            location.Columns.Add("Ypoint", typeof(decimal));
            location.Columns.Add("UtcDateTime", typeof(DateTime));
            lock (GatewayStore.Lock)
            {
                DataRow[] messages = GatewayStore.Messages.Select("DeviceId = '" + imei.Replace("'", "''") + "'", "Number DESC");
                if (messages.Length > 0)
                    location.Rows.Add(imei, messages[0]["Longitude"], messages[0]["Latitude"], messages[0]["UtcDateTime"]);
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(location);
            return ds.GetXml();
        }

        private static bool IsAccount(string userName, string password)
        {
            string name = ConfigurationManager.AppSettings["UserName"];
            return !string.IsNullOrEmpty(name) && name == userName && ConfigurationManager.AppSettings["Password"] == password;
        }

        /// <summary>The devices of appSettings "Devices": "IMEI,DeviceName,CarrierName" entries separated by ';'.</summary>
        private static DataTable GetDevices()
        {
            DataTable devices = new DataTable("Devices");
            devices.Columns.Add("CarrierName", typeof(string));
            devices.Columns.Add("DeviceName", typeof(string));
            devices.Columns.Add("IMEI", typeof(string));
            foreach (string entry in (ConfigurationManager.AppSettings["Devices"] ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(',');
                devices.Rows.Add(parts.Length > 2 ? parts[2].Trim() : "", parts.Length > 1 ? parts[1].Trim() : "", parts[0].Trim());
            }
            return devices;
        }
    }
}
