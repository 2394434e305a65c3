// Stand-in map server (stubs/MapServer): a small HTTP server on 127.0.0.1 that answers what 001's web
// map layers ask of OpenStreetMap, Bing Maps, Google static maps, WMS, WMTS, WFS and NOAA, from what it
// draws and makes up itself. It answers requests sent to it directly and requests sent to it as an HTTP
// proxy (absolute-URI request lines), dispatching on the requested path and query, not on the host.
// Start it as a program (`mono MapServer.exe 8123`) or in-process (MapServer.Start(0)).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace DalreNia.Stubs
{
    public sealed class MapServer : IDisposable
    {
        private static readonly Regex BingMetadataPath = new Regex("/REST/v1/Imagery/Metadata/([^/]+)/?$", RegexOptions.IgnoreCase);
        private static readonly Regex BingTilePath = new Regex("/tiles/(?:[^/]+/)?([a-z])([0-3]*)\\.(png|jpeg|jpg|gif)$", RegexOptions.IgnoreCase);
        private static readonly Regex MetarCyclePath = new Regex("/metar/cycles/(\\d\\d)Z\\.TXT$", RegexOptions.IgnoreCase);
        private static readonly Regex WmtsRestPath = new Regex("^(.*/)1\\.0\\.0/(?:WMTSCapabilities\\.xml|([^/]+)/([^/]+)/([^/]+)/([^/]+)/(\\d+)/(\\d+)\\.(\\w+))$", RegexOptions.IgnoreCase);
        private static readonly Regex OpenStreetMapPath = new Regex("/(\\d+)/(\\d+)/(\\d+)\\.png$", RegexOptions.IgnoreCase);

        private readonly List<string> requestLog = new List<string>();
        private TcpListener listener;
        private Thread acceptThread;
        private volatile bool running;

        /// <summary>The port it listens on (on 127.0.0.1).</summary>
        public int Port { get; private set; }

        /// <summary>http://127.0.0.1:port/ — the address to give layers that take a server URI.</summary>
        public Uri BaseUri
        {
            get { return new Uri("http://127.0.0.1:" + Port.ToString(CultureInfo.InvariantCulture) + "/"); }
        }

        /// <summary>A proxy setting pointing at this server, for layers that reach fixed hosts (NOAA, Bing, Google, OpenStreetMap).</summary>
        public WebProxy Proxy
        {
            get { return new WebProxy(BaseUri); }
        }

        /// <summary>Starts a server on 127.0.0.1; port 0 takes a free port (read it back from Port).</summary>
        public static MapServer Start(int port)
        {
            MapServer server = new MapServer();
            server.listener = new TcpListener(IPAddress.Loopback, port);
            server.listener.Start();
            server.Port = ((IPEndPoint)server.listener.LocalEndpoint).Port;
            server.running = true;
            server.acceptThread = new Thread(server.Accept) { IsBackground = true, Name = "MapServer" };
            server.acceptThread.Start();
            return server;
        }

        public void Stop()
        {
            if (!running)
            {
                return;
            }
            running = false;
            listener.Stop();
            acceptThread.Join(5000);
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>The requests answered so far, one line each: method and the full address asked for.</summary>
        public string[] GetRequestLog()
        {
            lock (requestLog)
            {
                return requestLog.ToArray();
            }
        }

        public static int Main(string[] args)
        {
            int port = 8123;
            if (args.Length > 0 && !int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
            {
                Console.Error.WriteLine("usage: MapServer.exe [port]   (default 8123; 0 takes a free port)");
                return 2;
            }

            using (MapServer server = Start(port))
            using (ManualResetEvent stopped = new ManualResetEvent(false))
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stopped.Set();
                };
                Console.WriteLine("MapServer listening on " + server.BaseUri + " (directly and as an HTTP proxy); Ctrl+C stops it.");
                stopped.WaitOne();
            }
            return 0;
        }

        private void Accept()
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(Serve, client);
            }
        }

        private void Serve(object state)
        {
            using (TcpClient client = (TcpClient)state)
            {
                try
                {
                    // A client that sends nothing for ten seconds makes the read throw an
                    // IOException, which is caught below, so the connection is dropped without an
                    // answer.
                    client.ReceiveTimeout = 10000;
                    NetworkStream stream = client.GetStream();
                    MapRequest request = MapRequest.Read(stream);
                    if (request == null)
                    {
                        return;
                    }
                    lock (requestLog)
                    {
                        requestLog.Add(request.Method + " " + request.Url);
                    }

                    MapResponse response;
                    try
                    {
                        response = Answer(request);
                    }
                    catch (Exception exception)
                    {
                        response = MapResponse.Text(500, exception.ToString());
                    }
                    response.Write(stream, request.Method != "HEAD");
                }
                catch (IOException)
                {
                }
                catch (InvalidDataException)
                {
                }
            }
        }

        private MapResponse Answer(MapRequest request)
        {
            if (request.Method != "GET" && request.Method != "HEAD" && request.Method != "POST")
            {
                return MapResponse.Text(405, "The stand-in map server answers GET, HEAD and POST.");
            }

            string path = request.Path;
            Match match;
            if ((match = BingMetadataPath.Match(path)).Success)
            {
                return TileServices.BingMetadata(request, Uri.UnescapeDataString(match.Groups[1].Value), Port);
            }
            if (path.EndsWith("/maps/api/staticmap", StringComparison.OrdinalIgnoreCase))
            {
                return TileServices.GoogleStaticMap(request);
            }
            if (path.EndsWith("/latest_radaronly.gif", StringComparison.OrdinalIgnoreCase))
            {
                return NoaaService.RadarImage();
            }
            if (path.EndsWith("/metars/stations.txt", StringComparison.OrdinalIgnoreCase))
            {
                return NoaaService.StationList();
            }
            if ((match = MetarCyclePath.Match(path)).Success)
            {
                int hour = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                return hour < 24 ? NoaaService.MetarCycle(hour) : MapResponse.Text(404, "No such cycle.");
            }

            string service = request.Param("SERVICE") ?? string.Empty;
            string operation = request.Param("REQUEST") ?? string.Empty;
            string serviceBase = request.Scheme + "://" + request.Authority + request.Path;
            if (service.Equals("WMTS", StringComparison.OrdinalIgnoreCase) || operation.Equals("GetTile", StringComparison.OrdinalIgnoreCase))
            {
                return WmtsService.KvpRequest(request, serviceBase);
            }
            if (service.Equals("WFS", StringComparison.OrdinalIgnoreCase)
                || operation.Equals("GetFeature", StringComparison.OrdinalIgnoreCase) || operation.Equals("DescribeFeatureType", StringComparison.OrdinalIgnoreCase)
                || (request.Method == "POST" && operation.Length == 0 && request.Body.IndexOf("http://www.opengis.net/wfs", StringComparison.Ordinal) >= 0))
            {
                return WfsService.Handle(request);
            }
            if (service.Equals("WMS", StringComparison.OrdinalIgnoreCase) || operation.Length > 0)
            {
                return WmsService.Handle(request);
            }

            if ((match = WmtsRestPath.Match(path)).Success)
            {
                string restBase = request.Scheme + "://" + request.Authority + match.Groups[1].Value;
                if (!match.Groups[2].Success)
                {
                    return WmtsService.Capabilities(restBase);
                }
                string extension = match.Groups[8].Value.ToLowerInvariant();
                return WmtsService.GetTile(Unescape(match, 2), Unescape(match, 3), Unescape(match, 4), Unescape(match, 5),
                    match.Groups[6].Value, match.Groups[7].Value, "image/" + (extension == "jpg" ? "jpeg" : extension));
            }
            if ((match = BingTilePath.Match(path)).Success)
            {
                return TileServices.BingTile(match.Groups[1].Value.ToLowerInvariant(), match.Groups[2].Value, match.Groups[3].Value);
            }
            if ((match = OpenStreetMapPath.Match(path)).Success)
            {
                int zoom;
                long column;
                long row;
                if (int.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out zoom)
                    && long.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out column)
                    && long.TryParse(match.Groups[3].Value, NumberStyles.None, CultureInfo.InvariantCulture, out row))
                {
                    return TileServices.OpenStreetMapTile(zoom, column, row);
                }
            }
            return MapResponse.Text(404, "The stand-in map server has nothing at " + request.Url);
        }

        private static string Unescape(Match match, int group)
        {
            return Uri.UnescapeDataString(match.Groups[group].Value);
        }
    }
}
