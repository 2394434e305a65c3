/*
 * Drives the device simulator's web service proxy and its Helper against the gateway server
 * fixture, which all tests in the class share. Each test gets its own proxy pointed at the
 * fixture's address and passes the account credentials on every call. The service answers with
 * strings that Helper turns into DataSets for the checks. One test posts a message through the
 * gateway SDK and reads it back as the device's last location. Another builds location-message XML
 * from a file's bytes.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DalreNia.GpstrackingServer.Geteways.DeviceSimulator.WSDeviceSimulatorManagerService;
using DalreNia.GpstrackingServer.Geteways.GatewaySdk;
using Xunit;
using SimulatorHelper = DalreNia.GpstrackingServer.Geteways.DeviceSimulator.Helper;

namespace DalreNia.Tests
{
    /// <summary>
    /// The device simulator's (004) jobs that run without WPF: its web service proxy against the stand-in
    /// (stubs/GatewayServer, DeviceSimulator/WSDeviceSimulatorManager.asmx) and its Helper.
    /// </summary>
    public class DeviceSimulatorTests : IClassFixture<GatewayServerFixture>
    {
        /// <summary>
        /// These credentials must match the accounts the server is configured with.
        /// </summary>
        private const string UserName = "try-user", Password = "try-password"; // stubs/GatewayServer/Web.config
        private readonly GatewayServerFixture server;
        private readonly WSDeviceSimulatorManager simulator;

        public DeviceSimulatorTests(GatewayServerFixture server)
        {
            this.server = server;
            simulator = new WSDeviceSimulatorManager();
            // Uri combination replaces the last path segment of GatewayUri unless it ends with a
            // slash, so the fixture's address decides the final endpoint.
            simulator.Url = new Uri(server.GatewayUri, "DeviceSimulator/WSDeviceSimulatorManager.asmx").AbsoluteUri;
        }

        [Fact]
        public void SignsInWithTheAccountsDevices()
        {
            // The first table holds one row per device of the account, in IMEI order.
            DataTable devices = SimulatorHelper.GetDatasetFromString(simulator.GetDevicesByAPIKey(UserName, Password, GatewayServerFixture.ApiKey)).Tables[0];
            Assert.Equal(new[] { "IMEI-1", "IMEI-2", "IMEI-3" }, devices.Rows.Cast<DataRow>().Select(r => (string)r["IMEI"]));
            Assert.Equal("Carrier B|Van 1", devices.Rows[2]["CarrierName"] + "|" + devices.Rows[2]["DeviceName"]);

            // A wrong password gives the error text, which LoginWindow shows instead of signing in.
            Assert.StartsWith("Error|", simulator.GetDevicesByAPIKey(UserName, "wrong", GatewayServerFixture.ApiKey));
        }

        [Fact]
        public void ADevicesLastLocationIsTheMessagePostedForItToTheGateway()
        {
            // No other test here posts for IMEI-2, so before the post the answer has no tables at
            // all, not an empty one.
            Assert.Empty(Location("IMEI-2").Tables);

            GatewayManager gateway = new GatewayManager(server.GatewayUri, GatewayServerFixture.ApiKey);
            // Longitude and latitude go in as decimals and come back unchanged as Xpoint and
            // Ypoint.
            Assert.Equal(ResultCode.Success, gateway.PostDeviceMessage(new DeviceMessage("IMEI-2", new DateTime(2024, 5, 6, 7, 8, 9), -100.5M, 40.125M, 1)).Code);

            // Single also asserts that exactly one row, the posted message, is returned.
            DataRow last = Location("IMEI-2").Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal("-100.5|40.125", last["Xpoint"] + "|" + last["Ypoint"]);
        }

        [Fact]
        public void SendsAFilesContentAsCustomDataOfTheLocationMessage()
        {
            // A random name under the temp folder keeps runs from sharing a file, and the finally
            // block removes it.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".gif");
            byte[] content = { 0x47, 0x49, 0x46, 0x00, 0xFF };
            File.WriteAllBytes(path, content);
            try
            {
                DeviceMessage message = new DeviceMessage("IMEI-1", DateTime.UtcNow, -122.25M, 37.5M, 1);
                message.Alerts.Add("SOS");
                // The custom data carries the file's content under the name Photo.
                message.CustomData.Add(new CustomData("Photo", SimulatorHelper.Serialize(path), "image/gif"));

                XElement xml = XElement.Parse(SimulatorHelper.BuildLocationMessageXmlString(message));
                Assert.Equal("IMEI-1|SOS", (string)xml.Element("DeviceId") + "|" + (string)xml.Element("DeviceAlerts").Element("DeviceAlert"));
                XElement photo = xml.Element("CustomData").Element("CustomData");
                // The MIME type given as image/gif is written into the attribute as Gif.
                Assert.Equal("Photo|Gif", (string)photo.Attribute("Name") + "|" + (string)photo.Attribute("MimeType"));
                // The element text decodes from base64 back to exactly the file's bytes.
                Assert.Equal(content, Convert.FromBase64String(photo.Value));
            }
            finally
            {
                File.Delete(path);
            }
        }

        private DataSet Location(string imei)
        {
            return SimulatorHelper.GetDatasetFromString(simulator.GetCurrentLocationByDevice(UserName, Password, imei));
        }
    }
}
