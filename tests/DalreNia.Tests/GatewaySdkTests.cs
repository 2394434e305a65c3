/*
 * Tests for GatewayManager against a gateway server process. A class fixture starts that process
 * once on a loopback port, reads the URL it prints, and offers direct web calls. Tests use those
 * calls to seed commands and to read back what the server stored. Most tests give their device and
 * application ids new GUIDs so the shared server's data from other tests does not match. The last
 * tests call the Helper parsers directly, without the server.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using DalreNia.GpstrackingServer.Geteways.GatewaySdk;
using Xunit;

namespace DalreNia.Tests
{
    /// <summary>
    /// Starts the stand-in gateway server (stubs/GatewayServer) on a free 127.0.0.1 port and stops it after;
    /// given another bin folder holding a copy of its host, it serves that folder's web app instead.
    /// </summary>
    public sealed class GatewayServerFixture : IDisposable
    {
        public const string ApiKey = "try-key"; // the ApiKey of stubs/GatewayServer/Web.config
        /// <summary>
        /// Taken from the first line the server writes to standard output.
        /// </summary>
        public readonly Uri GatewayUri;
        /// <summary>
        /// Kept so that Dispose can kill the process.
        /// </summary>
        private readonly Process server;

        /// <summary>
        /// The folder path is relative to the folder holding DalreNia.slnx.
        /// </summary>
        public GatewayServerFixture() : this(Path.Combine("stubs", "GatewayServer", "bin"))
        {
        }

        internal GatewayServerFixture(string binFolder)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks upward from the test output folder until it reaches the folder that holds
            // DalreNia.slnx.
            while (!File.Exists(Path.Combine(dir, "DalreNia.slnx")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            string exe = Path.Combine(dir, binFolder, "GatewayServer.exe");
            int port = FreePort();
            // Under Mono the executable runs through the mono host, with its quoted path given
            // before the port argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            // Reading standard output requires UseShellExecute to be false.
            server = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Blocks until the server prints its first line, which must have the form "Listening
            // on <url>".
            string line = server.StandardOutput.ReadLine();
            Assert.StartsWith("Listening on ", line);
            GatewayUri = new Uri(line.Substring("Listening on ".Length));
        }

        public static int FreePort()
        {
            // Port 0 makes the system choose an unused port, which is read back before the
            // listener stops.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Calls one of the stand-in's own web methods (HTTP POST) and returns its string reply.</summary>
        public string Call(string method, params string[] namesAndValues)
        {
            // Every call carries the API key. The other arguments are read in name, value pairs,
            // so an odd count makes namesAndValues[i + 1] throw IndexOutOfRangeException.
            NameValueCollection form = new NameValueCollection { { "apiKey", ApiKey } };
            for (int i = 0; i < namesAndValues.Length; i += 2)
                form.Add(namesAndValues[i], namesAndValues[i + 1]);
            using (WebClient client = new WebClient())
                return XElement.Parse(System.Text.Encoding.UTF8.GetString(client.UploadValues(GatewayUri + "/" + method, form))).Value;
        }

        public Guid AddCommand(string applicationId, string deviceId, string command, string parameters)
        {
            string reply = Call("AddDeviceCommand", "applicationId", applicationId, "deviceId", deviceId, "deviceCategory", "Tracker", "commandName", command, "parameters", parameters);
            // A reply of the form "Success|<guid>" yields the new command's id. Any other reply
            // throws, either in Substring or in the Guid parse.
            return new Guid(reply.Substring("Success|".Length));
        }

        public void Dispose()
        {
            // Waits for the process to exit before releasing its handle.
            server.Kill();
            server.WaitForExit();
            server.Dispose();
        }
    }

    public class GatewaySdkTests : IClassFixture<GatewayServerFixture>
    {
        private readonly GatewayServerFixture server;
        private readonly GatewayManager gateway;

        public GatewaySdkTests(GatewayServerFixture server)
        {
            this.server = server;
            // xUnit builds this class for each test, so each test gets its own GatewayManager,
            // while the server fixture is shared across all of them.
            gateway = new GatewayManager(server.GatewayUri, GatewayServerFixture.ApiKey);
        }

        private static DeviceMessage Message(string deviceId)
        {
            // Longitude is -122.25 and latitude is 37.5, as the culture test reads back. The alert
            // is padded with spaces, and the PDF mime type is expected to be sent as "Pdf" while
            // the other mime type is sent unchanged.
            DeviceMessage message = new DeviceMessage(deviceId, new DateTime(2024, 5, 6, 7, 8, 9), -122.25M, 37.5M, 3, 12, 40, 90, true);
            message.Alerts.Add(" SOS ");
            message.CustomData.Add(new CustomData("Report", "%PDF-1.4", "application/pdf"));
            message.CustomData.Add(new CustomData("Raw", "0A1B", "application/x-raw"));
            return message;
        }

        [Fact]
        public void PostsADeviceMessage()
        {
            string deviceId = Guid.NewGuid().ToString();
            PostResult result = gateway.PostDeviceMessage(Message(deviceId));

            Assert.Equal(ResultCode.Success, result.Code);
            XElement stored = XDocument.Parse(server.Call("GetDeviceMessages")).Root.Elements().Single(e => (string)e.Element("DeviceId") == deviceId);
            // On success, ErrorMessage carries the value the server stored as the message's
            // Number.
            Assert.Equal(result.ErrorMessage, (string)stored.Element("Number"));
            XElement sent = XElement.Parse((string)stored.Element("XmlMessage"));
            Assert.Equal("SOS", (string)sent.Element("DeviceAlerts").Element("DeviceAlert"));
            Assert.Equal(new[] { "Report:Pdf:%PDF-1.4", "Raw:application/x-raw:0A1B" },
                sent.Element("CustomData").Elements("CustomData").Select(e => (string)e.Attribute("Name") + ":" + (string)e.Attribute("MimeType") + ":" + e.Value));
        }

        [Fact]
        public void AWrongApiKeyGivesTheErrorText()
        {
            // Seeds a command so that an empty fetch below comes from the wrong key and not from
            // an empty server.
            server.AddCommand("app", Guid.NewGuid().ToString(), "Ping", "");
            GatewayManager wrong = new GatewayManager(server.GatewayUri, "wrong-key");

            PostResult result = wrong.PostDeviceMessage(Message("d"));
            Assert.Equal(ResultCode.Error, result.Code);
            Assert.Equal("Invalid API key.", result.ErrorMessage);
            // The "Error|..." reply to a fetch is not XML, so it reads as no commands.
            Assert.Empty(wrong.GetDeviceCommands());
        }

        [Fact]
        public void FetchesTheAccountsAndAnApplicationsCommands()
        {
            string deviceId = Guid.NewGuid().ToString();
            string application = Guid.NewGuid().ToString();
            // Newline-separated parameters come back as two parameters, in order.
            Guid interval = server.AddCommand(application, deviceId, "SetInterval", "Seconds=30\nMode=fast");
            Guid ping = server.AddCommand("other", deviceId, "Ping", "");

            // The account-wide fetch returns commands of every application. Filtering by this
            // test's device leaves both, in the order they were added.
            DeviceCommand[] all = gateway.GetDeviceCommands().Where(c => c.DeviceId == deviceId).ToArray();
            Assert.Equal(new[] { interval, ping }, all.Select(c => c.Id));
            DeviceCommand command = gateway.GetDeviceCommands(application).Single();
            Assert.Equal(interval, command.Id);
            Assert.Equal("SetInterval", command.Command);
            Assert.Equal("Tracker", command.DeviceCategory);
            Assert.Equal(new[] { "Seconds=30", "Mode=fast" }, command.Parameters.Select(p => p.Name + "=" + p.Value));
            Assert.Contains("<CommandName>SetInterval</CommandName>", command.XmlString);
        }

        [Fact]
        public void UpdatesACommandsStatus()
        {
            string application = Guid.NewGuid().ToString();
            Guid id = server.AddCommand(application, "d", "Ping", "");

            PostResult completed = gateway.UpdateDeviceCommandStatus(id, "Completed");
            Assert.Equal(ResultCode.Success, completed.Code);
            // On success, ErrorMessage holds the new status.
            Assert.Equal("Completed", completed.ErrorMessage);
            // A completed command is no longer returned by a fetch.
            Assert.Empty(gateway.GetDeviceCommands(application));
        }

        [Fact]
        public void LogsADeviceErrorAndTrapsAServerThatIsDown()
        {
            string deviceId = Guid.NewGuid().ToString();
            Assert.Equal(ResultCode.Success, gateway.LogDeviceError(deviceId, "GPS", "No fix").Code);
            XElement logged = XDocument.Parse(server.Call("GetDeviceErrors")).Root.Elements().Single(e => (string)e.Element("DeviceId") == deviceId);
            Assert.Equal("GPS: No fix", (string)logged.Element("Source") + ": " + (string)logged.Element("Message"));

            // FreePort gives a port that nothing is listening on, so connecting to it fails.
            GatewayManager down = new GatewayManager(new Uri("http://127.0.0.1:" + GatewayServerFixture.FreePort() + "/GatewayManager.asmx"), GatewayServerFixture.ApiKey);
            PostResult result = down.LogDeviceError(deviceId, "GPS", "No fix");
            Assert.Equal(ResultCode.Error, result.Code);
            Assert.Equal("Unknown", result.ErrorMessage);
            // Only LogDeviceError traps; the other calls let the failure through.
            Assert.Throws<WebException>(() => down.PostDeviceMessage(Message(deviceId)));
        }

        [Fact]
        public void BuildsTheLocationMessageXmlInTheInvariantCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes a comma as the decimal separator and uses another date order, so an
            // invariant result shows that the XML ignores the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                XElement xml = XElement.Parse(Message("7").GetGatewayXml());
                Assert.Equal("-122.25|37.5|05/06/2024 07:08:09|True", string.Join("|", new[] { "Longitude", "Latitude", "UtcDateTime", "Idle" }.Select(n => (string)xml.Element(n))));
                XElement empty = XElement.Parse(new DeviceMessage().GetGatewayXml());
                // A message built with no arguments has the device id -1 and empty alert and
                // custom data lists.
                Assert.Equal("-1", (string)empty.Element("DeviceId"));
                Assert.Empty(empty.Element("DeviceAlerts").Elements());
                Assert.Empty(empty.Element("CustomData").Elements());
            }
            finally
            {
                // Restored in a finally block, because the culture belongs to the thread that runs
                // later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ParsesReplies()
        {
            PostResult error = Helper.LoadPostResult("Error|bad|key");
            Assert.Equal(ResultCode.Error, error.Code);
            // Only the first '|' separates the code from the message, so the rest of the text
            // keeps its bars.
            Assert.Equal("bad|key", error.ErrorMessage);
            // Any other reply leaves the default code, which is Success, and no message.
            PostResult other = Helper.LoadPostResult("OK");
            Assert.Equal(ResultCode.Success, other.Code);
            Assert.Null(other.ErrorMessage);
        }

        [Fact]
        public void RefusesBadXmlAndMissingNodes()
        {
            // A document that declares an entity in a DOCTYPE is refused with an XmlException.
            Assert.Throws<XmlException>(() => Helper.GetDatasetFromString("<!DOCTYPE a [<!ENTITY e \"x\">]><a><b>&e;</b></a>"));

            // The ID placeholder is filled by the first Format call. That leaves the {0} in good
            // for the parameters.
            const string head = "<DeviceCommandMessage><DeviceCommandMessageID>{0}</DeviceCommandMessageID><DeviceID>d</DeviceID><DeviceCategory>c</DeviceCategory>";
            string good = string.Format(head, Guid.Empty) + "<CommandName>Ping</CommandName><Parameters>{0}</Parameters></DeviceCommandMessage>";
            Assert.Single(Helper.LoadDeviceCommandFromXml(string.Format(good, "<Parameter Name=\"n\">v</Parameter>")).Parameters);
            // Truncated XML fails to parse.
            Assert.Throws<XmlException>(() => Helper.LoadDeviceCommandFromXml("<DeviceCommandMessage>"));
            // Without CommandName and Parameters, reading the missing node throws
            // NullReferenceException.
            Assert.Throws<NullReferenceException>(() => Helper.LoadDeviceCommandFromXml(string.Format(head, Guid.Empty) + "</DeviceCommandMessage>"));
            // A message ID that is not a GUID throws FormatException.
            Assert.Throws<FormatException>(() => Helper.LoadDeviceCommandFromXml(string.Format(good.Replace(Guid.Empty.ToString(), "42"), "")));
            // A Parameter without a Name attribute throws NullReferenceException.
            Assert.Throws<NullReferenceException>(() => Helper.LoadDeviceCommandFromXml(string.Format(good, "<Parameter>v</Parameter>")));
        }
    }
}
