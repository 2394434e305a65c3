// Stand-in map server (stubs/MapServer): OpenStreetMap tiles (/z/x/y.png), Bing Maps imagery metadata
// and quadkey tiles, and Google's static map, each drawn as a plain picture of its own box.
using System;
using System.Drawing;
using System.Globalization;
using System.Xml.Linq;

namespace DalreNia.Stubs
{
    /// <summary>
    /// Answers OpenStreetMap tile, Bing imagery metadata and quadkey tile, and Google static-map
    /// requests with plain boxes that carry their own labels and mercator bounds, not map imagery.
    /// </summary>
    internal static class TileServices
    {
        private static readonly Color OsmColor = Color.FromArgb(232, 240, 216);
        private static readonly Color GoogleColor = Color.FromArgb(240, 232, 216);
        private static readonly XNamespace Bing = "http://schemas.microsoft.com/search/local/ws/rest/v1";

        public static MapResponse OpenStreetMapTile(int zoom, long column, long row)
        {
            long count = 1L << Math.Min(zoom, 30);
            if (zoom > 22 || column >= count || row >= count)
            {
                return MapResponse.Text(404, "No such tile.");
            }

            using (Bitmap bitmap = MercatorTile(OsmColor, zoom, column, row, zoom + "/" + column + "/" + row))
            {
                return Pictures.Encode(bitmap, "image/png");
            }
        }

        /// <summary>
        /// Bing's imagery metadata (the XML form that o=xml asks for). Its ImageUrl template points back at this
        /// server's own address, so the tiles are fetched from it with or without a proxy.
        /// </summary>
        public static MapResponse BingMetadata(MapRequest request, string imagerySet, int port)
        {
            string letter = BingLetter(imagerySet);
            XElement response = new XElement(Bing + "Response",
                new XElement(Bing + "Copyright", "Stand-in map server"),
                new XElement(Bing + "BrandLogoUri", "http://127.0.0.1:" + port + "/logo.png"));

            // Any non-empty key passes here; the real Bing service checks the key itself and
            // rejects unknown ones.
            if (string.IsNullOrEmpty(request.Param("key")) || letter == null)
            {
                bool noKey = string.IsNullOrEmpty(request.Param("key"));
                response.Add(new XElement(Bing + "StatusCode", noKey ? 401 : 400),
                    new XElement(Bing + "StatusDescription", noKey ? "Unauthorized" : "Bad Request"),
                    new XElement(Bing + "AuthenticationResultCode", noKey ? "InvalidCredentials" : "ValidCredentials"),
                    new XElement(Bing + "ErrorDetails", new XElement(Bing + "string", noKey ? "Access was denied: no key was given." : "Unknown imagery set: " + imagerySet)),
                    new XElement(Bing + "TraceId", Guid.NewGuid().ToString("N")),
                    new XElement(Bing + "ResourceSets"));
                return MapResponse.Xml(noKey ? 401 : 400, "application/xml; charset=utf-8", new XDocument(new XDeclaration("1.0", "utf-8", null), response));
            }

            // Real Bing metadata points ImageUrl at Bing's own tile hosts; this template points at
            // the stub's loopback port instead.
            string template = "http://127.0.0.1:" + port + "/tiles/{subdomain}/" + letter + "{quadkey}.png?g=1&mkt={culture}";
            response.Add(new XElement(Bing + "StatusCode", 200),
                new XElement(Bing + "StatusDescription", "OK"),
                new XElement(Bing + "AuthenticationResultCode", "ValidCredentials"),
                new XElement(Bing + "TraceId", Guid.NewGuid().ToString("N")),
                new XElement(Bing + "ResourceSets",
                    new XElement(Bing + "ResourceSet",
                        new XElement(Bing + "EstimatedTotal", 1),
                        new XElement(Bing + "Resources",
                            new XElement(Bing + "ImageryMetadata",
                                new XElement(Bing + "ImageUrl", template),
                                new XElement(Bing + "ImageUrlSubdomains",
                                    new XElement(Bing + "string", "t0"), new XElement(Bing + "string", "t1"),
                                    new XElement(Bing + "string", "t2"), new XElement(Bing + "string", "t3")),
                                new XElement(Bing + "ImageWidth", 256),
                                new XElement(Bing + "ImageHeight", 256),
                                new XElement(Bing + "ZoomMin", 1),
                                new XElement(Bing + "ZoomMax", 21))))));
            return MapResponse.Xml(200, "application/xml; charset=utf-8", new XDocument(new XDeclaration("1.0", "utf-8", null), response));
        }

        /// <summary>A Bing tile named by its quadkey: one digit per level, bit 1 the column's and bit 2 the row's.</summary>
        public static MapResponse BingTile(string letter, string quadKey, string extension)
        {
            long column = 0;
            long row = 0;
            foreach (char digit in quadKey)
            {
                int value = digit - '0';
                column = column * 2 + (value & 1);
                row = row * 2 + (value >> 1);
            }

            int zoom = quadKey.Length;
            if (zoom == 0 || zoom > 23)
            {
                return MapResponse.Text(404, "No such tile.");
            }

            Color color = letter == "r" ? Color.FromArgb(236, 232, 244) : letter == "a" ? Color.FromArgb(216, 228, 240) : Color.FromArgb(224, 236, 240);
            using (Bitmap bitmap = MercatorTile(color, zoom, column, row, letter + quadKey, zoom + "/" + column + "/" + row))
            {
                return Pictures.Encode(bitmap, extension);
            }
        }

        /// <summary>Google's static map: a picture of the box around center at the zoom, of the size and format asked.</summary>
        public static MapResponse GoogleStaticMap(MapRequest request)
        {
            string[] center = (request.Param("center") ?? string.Empty).Split(',');
            string[] size = (request.Param("size") ?? string.Empty).Split('x');
            double latitude;
            double longitude;
            int zoom;
            int width;
            int height;
            // Google also takes an address as center and needs a key; this stub accepts only
            // lat,lon, answers 400 otherwise, and reads no key.
            if (center.Length != 2 || size.Length != 2
                || !double.TryParse(center[0], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                || !double.TryParse(center[1], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude)
                || !int.TryParse(request.Param("zoom"), NumberStyles.Integer, CultureInfo.InvariantCulture, out zoom)
                || !int.TryParse(size[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out width)
                || !int.TryParse(size[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out height)
                || zoom < 0 || zoom > 21 || width < 1 || height < 1 || width > 2048 || height > 2048
                || Math.Abs(latitude) > 90 || Math.Abs(longitude) > 180)
            {
                return MapResponse.Text(400, "The staticmap request needs center=lat,lon, zoom=0..21 and size=WxH.");
            }

            double resolution = 2 * Pictures.MercatorHalf / 256 / Math.Pow(2, zoom);
            double x = Pictures.MercatorX(longitude);
            double y = Pictures.MercatorY(latitude);
            double[] box = { x - width / 2.0 * resolution, y - height / 2.0 * resolution, x + width / 2.0 * resolution, y + height / 2.0 * resolution };
            string[] boxLines = Pictures.BoxLines(box);
            // maptype is only printed in the box; the picture stays the same for every type,
            // unlike Google's roadmap, satellite and other map types.
            using (Bitmap bitmap = Pictures.Box(width, height, GoogleColor,
                "center " + Pictures.Number(latitude) + "," + Pictures.Number(longitude), "zoom " + zoom + " " + (request.Param("maptype") ?? "roadmap"), boxLines[0], boxLines[1]))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                using (Pen pen = new Pen(Pictures.Outline))
                {
                    graphics.DrawLine(pen, width / 2 - 4, height / 2, width / 2 + 4, height / 2);
                    graphics.DrawLine(pen, width / 2, height / 2 - 4, width / 2, height / 2 + 4);
                }
                return Pictures.Encode(bitmap, request.Param("format") ?? "png");
            }
        }

        private static string BingLetter(string imagerySet)
        {
            switch ((imagerySet ?? string.Empty).ToLowerInvariant())
            {
                case "road": return "r";
                case "aerial": return "a";
                case "aerialwithlabels": return "h";
                case "birdseye": return "b";
                case "birdseyewithlabels": return "b";
                default: return null;
            }
        }

        private static Bitmap MercatorTile(Color color, int zoom, long column, long row, params string[] title)
        {
            double[] box = Pictures.MercatorTileBox(zoom, column, row);
            string[] lines = new string[title.Length + 2];
            title.CopyTo(lines, 0);
            lines[title.Length] = "lon " + Pictures.Number(Pictures.Longitude(box[0])) + " .. " + Pictures.Number(Pictures.Longitude(box[2]));
            lines[title.Length + 1] = "lat " + Pictures.Number(Pictures.Latitude(box[1])) + " .. " + Pictures.Number(Pictures.Latitude(box[3]));
            return Pictures.Box(256, 256, Pictures.Tone(color, column, row), lines);
        }
    }
}
