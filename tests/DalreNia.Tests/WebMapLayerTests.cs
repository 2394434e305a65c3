/*
 * Each test starts its own MapServer from DalreNia.Stubs, points a web map layer or source at it,
 * and draws or queries a small extent. It then checks two things: the lines in the server's
 * request log, and sampled pixel colours of the drawn 256 by 256 bitmap. Requests reach the server
 * either through the layer's own proxy argument or through WebRequest.DefaultWebProxy, which two
 * tests swap and restore in a finally block. The per-test temp folder holds tile caches and is
 * removed in Dispose. Each server is disposed at the end of its test, so no server state crosses
 * tests.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DalreNia.CalteTo.Core;
using DalreNia.Stubs;
using Xunit;

namespace DalreNia.Tests
{
    /// <summary>
    /// The web map layers and sources against the stand-in map server (stubs/MapServer), which
    /// answers each tile with a plain picture of its own box: a fill colour (two tones, alternating
    /// like a chessboard), an outline and a few lines of text in the middle.
    /// </summary>
    /// <remarks>
    /// libgdiplus crashes when two threads draw text at once, and these layers and the server draw
    /// on several threads, so the class runs apart from the other test classes.
    /// </remarks>
    [Collection(WebMapLayerTests.Collection)]
    public class WebMapLayerTests : IDisposable
    {
        /// <summary>
        /// Shared by the Collection attribute on the class and the CollectionDefinition at the end
        /// of the file; both must use this constant, or xUnit puts the class in a collection
        /// without the non-parallel setting.
        /// </summary>
        public const string Collection = "Web map layers";

        /// <summary>Half the side of the spherical mercator square.</summary>
        private const double Half = 20037508.342789244;
        /// <summary>Tile 1/1 of zoom level 2 (OpenStreetMap and Bing numbering), the south-east quarter of the north-west quarter of the world.</summary>
        private static readonly RectangleShape MercatorTile211 = new RectangleShape(-Half / 2, Half / 2, 0, 0);

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder name ("N"
        /// gives 32 hex digits without hyphens). Nothing is created here; tests and layers create
        /// subfolders as they write caches.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "WebMapLayerTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs after every test. Many tests never write into the folder, hence the existence
        /// check; the delete is recursive because caches nest zoom and tile folders.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Every test bitmap is 256 by 256 pixels, so pixel (20, 128) sits on the left edge halfway
        /// down, and (20, 20) sits near the top-left corner. Both are clear of tile outlines and
        /// the centred text.
        /// </summary>
        private static Bitmap Draw(Layer layer, RectangleShape extent, GeographyUnit unit)
        {
            return LayerDrawing.Draw(256, 256, extent, unit, layer);
        }

        /// <summary>
        /// Allows 6 per channel for resampling and JPEG loss, and requires alpha above 200. For
        /// example, expected (232, 240, 216) passes against (229, 243, 216, 255) but fails against
        /// the same colour at alpha 0.
        /// </summary>
        private static void AssertColor(Color expected, Color actual)
        {
            Assert.True(Math.Abs(expected.R - actual.R) <= 6 && Math.Abs(expected.G - actual.G) <= 6 && Math.Abs(expected.B - actual.B) <= 6 && actual.A > 200,
                "expected about " + expected + ", was " + actual);
        }

        [Fact]
        public void OpenStreetMapLayerDrawsTheTilesOfTheExtent()
        {
            using (MapServer server = MapServer.Start(0))
            {
                // At zoom 2 the world is 4 by 4 tiles of side Half/2. The extent's west edge gives
                // column (-Half/2 + Half) / (Half/2) = 1, and its north edge gives row (Half -
                // Half/2) / (Half/2) = 1, hence /2/1/1.png in the log.
                Bitmap bitmap = Draw(new OpenStreetMapLayer(server.Proxy), MercatorTile211, GeographyUnit.Meter);

                Assert.Contains(server.GetRequestLog(), line => line.EndsWith(".tile.openstreetmap.org/2/1/1.png"));
                AssertColor(Color.FromArgb(232, 240, 216), bitmap.GetPixel(20, 128));
            }
        }

        [Fact]
        public void ClearingTheOpenStreetMapCacheKeepsFreshTilesUnderTheLimit()
        {
            // The cache is laid out with one folder per zoom level, so ClearCache has to look
            // inside subfolders to find these files.
            string level = Path.Combine(folder, "2");
            Directory.CreateDirectory(level);
            string expired = Path.Combine(level, "expired.png");
            string fresh = Path.Combine(level, "fresh.png");
            File.WriteAllBytes(expired, new byte[1000]);
            File.WriteAllBytes(fresh, new byte[1000]);
            // Mono takes a file's creation time as the older of its change and last write times.
            File.SetCreationTime(expired, DateTime.Now.AddDays(-10));
            // Both times are set back ten days so the file is older than the one-day limit
            // whichever of the two is read.
            File.SetLastWriteTime(expired, DateTime.Now.AddDays(-10));

            // The size limit is given in megabytes: 1500 bytes is about 0.00143. The two files
            // total 2000 bytes, over the limit. Removing the expired one leaves 1000 bytes, under
            // it, so the fresh one must survive.
            new OpenStreetMapLayer().ClearCache(folder, TimeSpan.FromDays(1), 1500 / (1024.0 * 1024.0));

            Assert.False(File.Exists(expired));
            Assert.True(File.Exists(fresh));
        }

        [Fact]
        public void BingMapsLayerDrawsQuadkeyTiles()
        {
            using (MapServer server = MapServer.Start(0))
            {
                // BingMapsLayer is built without a proxy argument, so the process-wide default is
                // pointed at the server. It is restored in finally so that later tests see the
                // original proxy.
                IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
                WebRequest.DefaultWebProxy = server.Proxy;
                try
                {
                    BingMapsLayer layer = new BingMapsLayer("key", BingMapsMapType.Road, folder + "/bing/");
                    Bitmap bitmap = Draw(layer, MercatorTile211, GeographyUnit.Meter);

                    string[] log = server.GetRequestLog();
                    // The layer first reads the imagery metadata, passing the key in the query,
                    // before any tile is requested.
                    Assert.Contains(log, line => line.Contains("/REST/v1/Imagery/Metadata/Road?") && line.Contains("key=key"));
                    // Quadkey digits come from the bits of column 1 and row 1 at zoom 2, most
                    // significant first. The first digit is 0 + 2 × 0 = 0 and the second is 1 + 2
                    // × 1 = 3, giving 03 after the r prefix.
                    Assert.Contains(log, line => line.Contains("/tiles/t1/r03.png"));
                    AssertColor(Color.FromArgb(236, 232, 244), bitmap.GetPixel(20, 128));
                }
                finally
                {
                    WebRequest.DefaultWebProxy = defaultProxy;
                }
            }
        }

        [Fact]
        public void GoogleMapsLayerDrawsStaticMaps()
        {
            using (MapServer server = MapServer.Start(0))
            {
                IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
                // A dead default proxy: only the layer's own proxy reaches the server.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
                try
                {
                    // The arguments are the cache folder, the key and the layer's own proxy; the
                    // jpg files checked below are written under this cache folder.
                    GoogleMapsLayer layer = new GoogleMapsLayer(Path.Combine(folder, "google"), "key", server.Proxy);
                    Bitmap bitmap = Draw(layer, MercatorTile211, GeographyUnit.Meter);

                    // The extent is one zoom-2 tile, so the static map request carries zoom=2
                    // along with the centre and key.
                    Assert.Contains(server.GetRequestLog(), line => line.Contains("/maps/api/staticmap?center=") && line.Contains("zoom=2") && line.Contains("key=key"));
                    AssertColor(Color.FromArgb(240, 232, 216), bitmap.GetPixel(20, 20));
                    Assert.NotEmpty(Directory.GetFiles(Path.Combine(folder, "google"), "*.jpg", SearchOption.AllDirectories));
                    // The whole world: its tiles end at the world's edge.
                    AssertColor(Color.FromArgb(240, 232, 216), Draw(layer, new RectangleShape(-Half, Half, Half, -Half), GeographyUnit.Meter).GetPixel(20, 20));
                    // A client id and private key sign the requests of both tile modes; a metre map needs no projection.
                    layer = new GoogleMapsLayer(null, "client", "a2V5", server.Proxy);
                    // Draws in the default tile mode and only checks the log for the signed
                    // parameters.
                    Draw(layer, MercatorTile211, GeographyUnit.Meter);
                    Assert.Contains(server.GetRequestLog(), line => line.Contains("&client=client&signature="));
                    // Single-tile mode asks for the whole extent in one request, so the most
                    // recent log line is that request, and it must be signed too.
                    layer.TileMode = GoogleMapsTileMode.SingleTile;
                    AssertColor(Color.FromArgb(240, 232, 216), Draw(layer, MercatorTile211, GeographyUnit.Meter).GetPixel(20, 20));
                    Assert.Contains("&client=client&signature=", server.GetRequestLog().Last());
                }
                finally
                {
                    WebRequest.DefaultWebProxy = defaultProxy;
                }
            }
        }

        /// <summary>
        /// Shared setup for the WMTS tests: the server's base URI is the only server, and layer,
        /// style and matrix set are chosen by name. Tests change single properties afterwards, for
        /// example the style to provoke an error.
        /// </summary>
        private static WmtsLayer NewWmtsLayer(MapServer server)
        {
            WmtsLayer layer = new WmtsLayer(new[] { server.BaseUri });
            layer.ActiveLayerName = "StandInTiles";
            layer.ActiveStyleName = "default";
            layer.TileMatrixSetName = "EPSG:4326";
            return layer;
        }

        [Fact]
        public void WmtsLayerDrawsTheTilesOfItsMatrix()
        {
            using (MapServer server = MapServer.Start(0))
            {
                WmtsLayer layer = NewWmtsLayer(server);
                // Tile 0/2 of matrix 2: 90 degrees square, 0..90 east, 0..90 north. The limits of
                // the layer listed first (StandInNorthWest) leave it out; this layer's own keep it.
                Bitmap bitmap = Draw(layer, new RectangleShape(0, 90, 90, 0), GeographyUnit.DecimalDegree);

                // In this set, the TileMatrix value is the set name followed by the matrix number,
                // EPSG:4326:2.
                Assert.Contains(server.GetRequestLog(), line => line.Contains("request=GetTile") && line.Contains("TileMatrix=EPSG:4326:2&TileRow=0&TileCol=2"));
                AssertColor(Color.FromArgb(228, 228, 244), bitmap.GetPixel(20, 128));
            }
        }

        [Fact]
        public void WmtsRequestsTheTilesOfTheExtentAtTheZoomOfItsScale()
        {
            using (MapServer server = MapServer.Start(0))
            {
                WmtsLayer layer = NewWmtsLayer(server);
                layer.Open();
                layer.Close();
                layer.Open();
                // The layers are named by identifier, not by title ("Stand-in tiles, north-west"),
                // and listed once after reopening.
                Assert.Equal(new[] { "StandInNorthWest", "StandInTiles" }, layer.GetServerLayerNames());

                // 180 by 90 degrees over 512 by 256 pixels is the scale of matrix 2, whose tiles
                // are 90 degrees square: columns 1 and 2, rows 0 and 1.
                string[] tiles = layer.GetRequestUris(new RectangleShape(-90, 45, 90, -45), 512, 256)
                    .Select(uri => uri.Query.Substring(uri.Query.IndexOf("TileMatrix=", StringComparison.Ordinal))).ToArray();

                // Matrix 2 has 90-degree tiles counted from -180 east and 90 north. Columns run
                // from (-90 + 180) / 90 = 1 up to (90 + 180) / 90 = 3 exclusive, giving 1 and 2.
                // Rows run from (90 - 45) / 90 = 0 to (90 + 45) / 90 = 1.5, giving 0 and 1. The
                // URIs come row by row.
                Assert.Equal(new[]
                {
                    "TileMatrix=EPSG:4326:2&TileRow=0&TileCol=1", "TileMatrix=EPSG:4326:2&TileRow=0&TileCol=2",
                    "TileMatrix=EPSG:4326:2&TileRow=1&TileCol=1", "TileMatrix=EPSG:4326:2&TileRow=1&TileCol=2",
                }, tiles);

                // A set named without an EPSG code has the unit of its SupportedCRS; TileMatrix is
                // the matrix's own identifier.
                layer.TileMatrixSetName = "WorldDegrees";
                // The extent is exactly one tile, column (0 + 180) / 90 = 2 and row 0, so Single
                // holds and the query ends in that order.
                Assert.EndsWith("TileMatrixSet=WorldDegrees&TileMatrix=2&TileRow=0&TileCol=2", layer.GetRequestUris(new RectangleShape(0, 90, 90, 0), 256, 256).Single().Query);

                // EPSG:3857 gives its corner x first: the north-east quarter is tile 0/1 of matrix 1.
                layer.TileMatrixSetName = "EPSG:3857";
                // Matrix 1 has tiles of side Half: column (0 + Half) / Half = 1, row (Half - Half)
                // / Half = 0.
                Assert.EndsWith("TileMatrix=EPSG:3857:1&TileRow=0&TileCol=1", layer.GetRequestUris(new RectangleShape(0, Half, Half, 0), 256, 256).Single().Query);
                // Set back before the RESTful check, whose expected path names EPSG:4326.
                layer.TileMatrixSetName = "EPSG:4326";

                // In RESTful mode the request becomes a path of version, layer, style, set,
                // matrix, row and column. The file extension follows OutputFormat, which is why
                // jpeg appears below.
                layer.WmtsSeverEncodingType = WmtsSeverEncodingType.Restful;
                layer.OutputFormat = "image/jpeg";
                Assert.Equal(server.BaseUri + "1.0.0/StandInTiles/default/EPSG:4326/EPSG:4326:2/0/2.jpeg",
                    layer.GetRequestUris(new RectangleShape(0, 90, 90, 0), 256, 256).Single().AbsoluteUri);
            }
        }

        [Fact]
        public void TiledWmsLayerDrawsTileByTile()
        {
            using (MapServer server = MapServer.Start(0))
            {
                TiledWmsLayer layer = new TiledWmsLayer(new[] { new Uri(server.BaseUri, "wms") });
                layer.ActiveLayerNames.Add("Countries");
                // A 200-degree square at 256 pixels spans more than one 256-pixel tile, so several
                // GetMap requests must appear, each of them tile-sized.
                Bitmap bitmap = Draw(layer, new RectangleShape(-100, 100, 100, -100), GeographyUnit.DecimalDegree);

                string[] getMaps = server.GetRequestLog().Where(line => line.Contains("REQUEST=GetMap")).ToArray();
                Assert.True(getMaps.Length > 1);
                Assert.All(getMaps, line => Assert.Contains("WIDTH=256&HEIGHT=256&LAYERS=Countries", line));
                AssertColor(Color.FromArgb(216, 236, 208), bitmap.GetPixel(20, 20));
            }
        }

        [Fact]
        public void TiledWmsLayerLeavesTheKeyColorsOfTheCanvas()
        {
            using (MapServer server = MapServer.Start(0))
            {
                TiledWmsLayer layer = new TiledWmsLayer(new[] { new Uri(server.BaseUri, "wms") });
                layer.ActiveLayerNames.Add("Countries");
                GdiPlusGeoCanvas canvas = new GdiPlusGeoCanvas();
                // The canvas starts with one key colour. After drawing it must hold exactly that
                // colour, so a layer that added or removed entries while drawing its tiles fails.
                canvas.KeyColors.Add(GeoColor.StandardColors.White);
                canvas.BeginDrawing(new Bitmap(256, 256), new RectangleShape(-100, 100, 100, -100), GeographyUnit.DecimalDegree);
                // Open is called by hand because the layer is drawn directly on the canvas rather
                // than through LayerDrawing.
                layer.Open();
                layer.Draw(canvas, new Collection<SimpleCandidate>());
                canvas.EndDrawing();

                Assert.Equal(new[] { GeoColor.StandardColors.White }, canvas.KeyColors);
            }
        }

        [Fact]
        public async Task ServerErrorsOnImagesUnderTenPixelsWideAreDrawn()
        {
            using (MapServer server = MapServer.Start(0))
            {
                // The missing style makes the server answer GetMap with an error instead of a map,
                // here for an image only 8 pixels wide.
                WmsRasterSource wms = new WmsRasterSource(new Uri(server.BaseUri, "wms"));
                wms.ActiveLayerNames.Add("Countries");
                wms.Parameters.Add("STYLES", "missing");
                wms.Open();
                // Run on the thread pool and raced against a 30-second delay, so a call that never
                // returns fails the test instead of hanging it; Assert.Same proves the image task
                // finished first.
                Task<GeoImage> image = Task.Run(() => wms.GetImage(new RectangleShape(0, 90, 90, 0), 8, 8));
                Assert.Same(image, await Task.WhenAny(image, Task.Delay(TimeSpan.FromSeconds(30))));
                // The error is still drawn into an image of the requested width.
                Assert.Equal(8, (await image).GetWidth());

                TiledWmsLayer tiled = new TiledWmsLayer(new[] { new Uri(server.BaseUri, "wms") });
                tiled.ActiveLayerNames.Add("Countries");
                tiled.Parameters.Add("STYLES", "missing");
                // 8-pixel tiles send the same under-ten-pixel requests through the tiled layer.
                tiled.TileWidth = 8;
                tiled.TileHight = 8;
                Task<Bitmap> bitmap = Task.Run(() => LayerDrawing.Draw(8, 8, new RectangleShape(0, 90, 90, 0), GeographyUnit.DecimalDegree, tiled));
                Assert.Same(bitmap, await Task.WhenAny(bitmap, Task.Delay(TimeSpan.FromSeconds(30))));
            }
        }

        [Fact]
        public void CopiesOfWmsSourcesReadTheCapabilitiesAgain()
        {
            using (MapServer server = MapServer.Start(0))
            {
                RasterSource[] sources =
                {
                    new TiledWmsRasterSource(new[] { new Uri(server.BaseUri, "wms") }),
                    new WorldMapKitWmsRasterSource(new Uri(server.BaseUri, "CachedWmsServer/WmsServer.axd"), null),
                };
                foreach (RasterSource source in sources)
                {
                    source.Open();
                    // Compared as well-known text, which lets the two boxes be checked by plain
                    // string equality.
                    string box = source.GetBoundingBox().GetWellKnownText();
                    // Only a closed source can be copied.
                    source.Close();
                    // The copy must fetch capabilities itself when opened, and it has to arrive at
                    // the same bounding box as the original.
                    RasterSource copy = source.CloneDeep();
                    copy.Open();
                    Assert.Equal(box, copy.GetBoundingBox().GetWellKnownText());
                }
            }
        }

        [Fact]
        public void WorldMapKitSourceDrawsSignedTiles()
        {
            using (MapServer server = MapServer.Start(0))
            {
                WorldMapKitWmsRasterSource source = new WorldMapKitWmsRasterSource(new Uri(server.BaseUri, "CachedWmsServer/WmsServer.axd"), null);
                source.ActiveLayerNames.Add("WorldMapKitLayer");
                // With a client id and private key set, the requests carry a signature parameter,
                // checked in the log below.
                source.ClientId = "client";
                source.PrivateKey = "secret";
                source.Open();

                RectangleShape extent = new RectangleShape(-100, 100, 100, -100);
                Bitmap bitmap = new Bitmap(256, 256);
                GdiPlusGeoCanvas canvas = new GdiPlusGeoCanvas();
                canvas.BeginDrawing(bitmap, extent, GeographyUnit.DecimalDegree);
                // The image is already 256 by 256 for this extent, so it is drawn unscaled at the
                // canvas origin.
                canvas.DrawWorldImageWithoutScaling(source.GetImage(extent, 256, 256), 0, 0, DrawingLevel.LevelOne);
                canvas.EndDrawing();

                // WMS 1.1.1, as the WorldMapKit server answers, takes the box longitude first, as the source sends it.
                Assert.Contains(server.GetRequestLog(), line => line.Contains("LAYERS=WorldMapKitLayer") && line.Contains("VERSION=1.1.1") && line.Contains("CLIENTMODE=WmsRasterSource") && line.Contains("&signature="));
                AssertColor(Color.FromArgb(208, 224, 244), bitmap.GetPixel(20, 20));
            }
        }

        [Fact]
        public void WmsCapabilitiesListLayersStylesAndFormats()
        {
            using (MapServer server = MapServer.Start(0))
            {
                WmsRasterLayer layer = new WmsRasterLayer(new Uri(server.BaseUri, "wms"));
                layer.Open();

                Assert.Equal("1.3.0", layer.GetServiceVersion());
                Assert.Equal(new[] { "Countries", "Cities", "WorldMapKitLayer" }, layer.GetServerLayerNames());
                // Style names are listed per layer in capability order without removing
                // duplicates, so default appears twice.
                Assert.Equal(new[] { "default", "outline", "default", "WorldMapKitDefaultStyle", "WorldMapKitDefaultStyles" }, layer.GetServerStyleNames());
                Assert.Equal(new[] { "image/png", "image/jpeg", "image/gif" }, layer.GetServerOutputFormats());
                Assert.Contains("EPSG:3857", layer.GetServerCrss());
            }
        }

        [Fact]
        public void WmsRasterLayerDrawsTheMapOfTheExtent()
        {
            using (MapServer server = MapServer.Start(0))
            {
                WmsRasterLayer layer = new WmsRasterLayer(new Uri(server.BaseUri, "wms"));
                layer.ActiveLayerNames.Add("Cities");
                // The extent runs -90 to 30 east and -60 to 60 north. Latitude first, the box is
                // minY, minX, maxY, maxX = -60, -90, 60, 30.
                Bitmap bitmap = Draw(layer, new RectangleShape(-90, 60, 30, -60), GeographyUnit.DecimalDegree);

                // WMS 1.3.0 takes an EPSG:4326 box latitude first.
                Assert.Contains(server.GetRequestLog(), line => line.Contains("REQUEST=GetMap&WIDTH=256&HEIGHT=256&LAYERS=Cities") && line.Contains("BBOX=-60,-90,60,30"));
                AssertColor(Color.FromArgb(244, 228, 204), bitmap.GetPixel(20, 20));
            }
        }

        [Fact]
        public void TilesSavedInABitmapTileCacheAreDrawnWithTheServerStopped()
        {
            // Tiles are written as PNG files under folder/countries; a matrix of 256-pixel tiles
            // matches the canvas size.
            BitmapTileCache cache = new BitmapTileCache(folder, "countries", TileImageFormat.Png, new CalteToTileMatrix(0, 256, 256, GeographyUnit.DecimalDegree));
            // An extent at the scale of a zoom level, so that the cached tiles are drawn at their size.
            RectangleShape extent = ExtentHelper.SnapToZoomLevel(new RectangleShape(-100, 100, 100, -100), GeographyUnit.DecimalDegree, 256, 256, new ZoomLevelSet());
            // Declared outside the using block so that the layer and the first bitmap outlive the
            // server.
            TiledWmsLayer layer;
            Bitmap fromServer;
            using (MapServer server = MapServer.Start(0))
            {
                layer = new TiledWmsLayer(new[] { new Uri(server.BaseUri, "wms") });
                layer.ActiveLayerNames.Add("Countries");
                layer.TileCache = cache;
                fromServer = Draw(layer, extent, GeographyUnit.DecimalDegree);
            }
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(folder, "countries"), "*.png", SearchOption.AllDirectories));

            // The server is already disposed, so this draw can only succeed from the cached tiles.
            Bitmap fromCache = Draw(layer, extent, GeographyUnit.DecimalDegree);

            // Samples a 16 by 16 grid, one pixel in the middle of each 16-pixel cell, comparing
            // the cached draw with the server draw.
            for (int x = 8; x < 256; x += 16)
            {
                for (int y = 8; y < 256; y += 16)
                {
                    AssertColor(fromServer.GetPixel(x, y), fromCache.GetPixel(x, y));
                }
            }
            AssertColor(Color.FromArgb(216, 236, 208), fromCache.GetPixel(20, 20));
        }

        [Fact]
        public void ServerErrorsDrawNoMapImage()
        {
            using (MapServer server = MapServer.Start(0))
            {
                // A WMS exception report is drawn as its text on a transparent image.
                TiledWmsLayer wms = new TiledWmsLayer(new[] { new Uri(server.BaseUri, "wms") });
                wms.ActiveLayerNames.Add("Countries");
                wms.Parameters.Add("STYLES", "missing");
                Bitmap bitmap = Draw(wms, new RectangleShape(0, 90, 90, 0), GeographyUnit.DecimalDegree);
                // The pixel at (20, 20) is fully transparent: no map picture was drawn there.
                Assert.Equal(0, bitmap.GetPixel(20, 20).A);

                // A WMTS tile the server refuses fails the draw, or draws the error's message.
                WmtsLayer wmts = NewWmtsLayer(server);
                wmts.ActiveStyleName = "missing";
                // Under the default DrawingExceptionMode the failed tile request surfaces as a
                // WebException.
                Assert.Throws<WebException>(() => Draw(wmts, new RectangleShape(0, 90, 90, 0), GeographyUnit.DecimalDegree));
                wmts.DrawingExceptionMode = DrawingExceptionMode.DrawException;
                bitmap = Draw(wmts, new RectangleShape(0, 90, 90, 0), GeographyUnit.DecimalDegree);
                Assert.Equal(0, bitmap.GetPixel(20, 20).A);
                // The message text lands in rows 100 to 155. At least one opaque dark pixel there
                // shows the text was drawn, while (20, 20) above stays transparent.
                Assert.Contains(Enumerable.Range(0, 256).SelectMany(x => Enumerable.Range(100, 56).Select(y => bitmap.GetPixel(x, y))), color => color.A > 200 && color.R < 100);
            }
        }

        [Fact]
        public void WfsFeaturesAreReadByExtent()
        {
            using (MapServer server = MapServer.Start(0))
            {
                // GetLayers is static and lists the feature type names from the service's
                // capabilities, in the order the server lists them.
                Assert.Equal(new[] { "standin:places", "standin:regions" }, WfsFeatureLayer.GetLayers(server.BaseUri + "wfs"));

                WfsFeatureLayer layer = new WfsFeatureLayer(server.BaseUri + "wfs", "standin:regions");
                layer.Open();
                Assert.Equal(new[] { "name", "code", "area" }, layer.FeatureSource.GetColumns().Select(c => c.ColumnName));

                // The box spans 90 to 140 east and -10 to 40 north, and only the region called
                // Ring intersects it.
                Collection<Feature> features = layer.FeatureSource.GetFeaturesInsideBoundingBox(new RectangleShape(90, 40, 140, -10), ReturningColumnsType.AllColumns);

                Feature ring = Assert.Single(features);
                Assert.Equal("regions.3", ring.Id);
                Assert.Equal("Ring", ring.ColumnValues["name"]);
                // 30 x 30 degrees less its 10 x 10 hole.
                Assert.Equal(800, ((PolygonShape)ring.GetShape()).GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6);
                // Unlike the WMS 1.3.0 request, the WFS box is sent longitude first: minX, minY,
                // maxX, maxY = 90, -10, 140, 40.
                Assert.Contains(server.GetRequestLog(), line => line.Contains("REQUEST=GetFeature") && line.Contains("BBOX=90,-10,140,40"));
            }
        }
    }

    /// <summary>
    /// Marker class that xUnit finds by the Collection name. Its DisableParallelization flag keeps
    /// this collection from running beside the others, in addition to the assembly-wide setting.
    /// </summary>
    [CollectionDefinition(WebMapLayerTests.Collection, DisableParallelization = true)]
    public class WebMapLayerCollection
    {
    }
}
