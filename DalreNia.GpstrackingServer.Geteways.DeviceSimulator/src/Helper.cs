using System;
using System.Configuration;
using System.Data;
using System.IO;
using DalreNia.GpstrackingServer.Geteways.GatewaySdk;

namespace DalreNia.GpstrackingServer.Geteways.DeviceSimulator
{
    /// <summary>
    /// The simulator's settings and conversions. The XML work is the gateway SDK's own Helper.
    /// </summary>
    static internal class Helper
    {
        /// <summary>
        /// The gateway web service's address, the "GatewayURL" setting of App.config.
        /// </summary>
        public static string GetGatewayURL()
        {
            return ConfigurationManager.AppSettings["GatewayURL"];
        }

        /// <summary>
        /// The device simulator manager web service's address, the "WebServiceURL" setting of
        /// App.config.
        /// </summary>
        public static string GetWebServiceURL()
        {
            return ConfigurationManager.AppSettings["WebServiceURL"];
        }

        /// <summary>
        /// A web service reply read as a DataSet; a reply that is not XML gives one with no tables.
        /// </summary>
        public static DataSet GetDatasetFromString(string value)
        {
            return GatewaySdk.Helper.GetDatasetFromString(value);
        }

        /// <summary>
        /// The LocationMessage XML that posting the message sends to the gateway.
        /// </summary>
        public static string BuildLocationMessageXmlString(DeviceMessage deviceMessage)
        {
            return deviceMessage.GetGatewayXml();
        }

        /// <summary>
        /// The content of a file as Base64 text, to send the file as a custom data value.
        /// </summary>
        public static string Serialize(string filePath)
        {
            return Convert.ToBase64String(File.ReadAllBytes(filePath));
        }
    }
}
