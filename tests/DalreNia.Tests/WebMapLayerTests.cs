using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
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
        public const string Collection = "Web map layers";

        /// <summary>Half the side of the spherical mercator square.</summary>
        private const double Half = 20037508.342789244;
        /// <summary>Tile 1/1 of zoom level 2 (OpenStreetMap and Bing numbering), the north-west quarter of the north-west quarter.</summary>
        private static readonly RectangleShape MercatorTile211 = new RectangleShape(-Half / 2, Half / 2, 0, 0);

        private readonly string folder = Path.Combine(Path.GetTempPath(), "WebMapLayerTests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        private static Bitmap Draw(Layer layer, RectangleShape extent, GeographyUnit unit)
        {
            Bitmap bitmap = new Bitmap(256, 256);
            GdiPlusGeoCanvas canvas = new GdiPlusGeoCanvas();
            canvas.BeginDrawing(bitmap, extent, unit);
            layer.Open();
            layer.Draw(canvas, new Collection<SimpleCandidate>());
            canvas.EndDrawing();
            return bitmap;
        }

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
                Bitmap bitmap = Draw(new OpenStreetMapLayer(server.Proxy), MercatorTile211, GeographyUnit.Meter);

                Assert.Contains(server.GetRequestLog(), line => line.EndsWith(".tile.openstreetmap.org/2/1/1.png"));
                AssertColor(Color.FromArgb(232, 240, 216), bitmap.GetPixel(20, 128));
            }
        }

        [Fact]
        public void BingMapsLayerDrawsQuadkeyTiles()
        {
            using (MapServer server = MapServer.Start(0))
            {
                IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
                WebRequest.DefaultWebProxy = server.Proxy;
                try
                {
                    BingMapsLayer layer = new BingMapsLayer("key", BingMapsMapType.Road, folder + "/bing/");
                    Bitmap bitmap = Draw(layer, MercatorTile211, GeographyUnit.Meter);

                    string[] log = server.GetRequestLog();
                    Assert.Contains(log, line => line.Contains("/REST/v1/Imagery/Metadata/Road?") && line.Contains("key=key"));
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
                WebRequest.DefaultWebProxy = server.Proxy;
                try
                {
                    GoogleMapsLayer layer = new GoogleMapsLayer(null, "key", server.Proxy);
                    layer.RequestedTileCacheDirectory = Path.Combine(folder, "google");
                    Bitmap bitmap = Draw(layer, MercatorTile211, GeographyUnit.Meter);

                    Assert.Contains(server.GetRequestLog(), line => line.Contains("/maps/api/staticmap?center=") && line.Contains("zoom=2") && line.Contains("key=key"));
                    AssertColor(Color.FromArgb(240, 232, 216), bitmap.GetPixel(20, 20));
                    Assert.NotEmpty(Directory.GetFiles(Path.Combine(folder, "google"), "*.jpg", SearchOption.AllDirectories));
                }
                finally
                {
                    WebRequest.DefaultWebProxy = defaultProxy;
                }
            }
        }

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
                // Tile 0/2 of matrix 2: 90 degrees square, 0..90 east, 0..90 north.
                Bitmap bitmap = Draw(layer, new RectangleShape(0, 90, 90, 0), GeographyUnit.DecimalDegree);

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

                // 180 by 90 degrees over 512 by 256 pixels is the scale of matrix 2, whose tiles
                // are 90 degrees square: columns 1 and 2, rows 0 and 1.
                string[] tiles = layer.GetRequestUris(new RectangleShape(-90, 45, 90, -45), 512, 256)
                    .Select(uri => uri.Query.Substring(uri.Query.IndexOf("TileMatrix=", StringComparison.Ordinal))).ToArray();

                Assert.Equal(new[]
                {
                    "TileMatrix=EPSG:4326:2&TileRow=0&TileCol=1", "TileMatrix=EPSG:4326:2&TileRow=0&TileCol=2",
                    "TileMatrix=EPSG:4326:2&TileRow=1&TileCol=1", "TileMatrix=EPSG:4326:2&TileRow=1&TileCol=2",
                }, tiles);

                layer.WmtsSeverEncodingType = WmtsSeverEncodingType.Restful;
                layer.OutputFormat = "image/jpeg";
                Assert.Equal(server.BaseUri + "1.0.0/StandInTiles/default/EPSG:4326/2/0/2.jpeg",
                    layer.GetRequestUris(new RectangleShape(0, 90, 90, 0), 256, 256).Single().AbsoluteUri);
            }
        }

        [Fact]
        public void WfsFeaturesAreReadByExtent()
        {
            using (MapServer server = MapServer.Start(0))
            {
                Assert.Equal(new[] { "standin:places", "standin:regions" }, WfsFeatureLayer.GetLayers(server.BaseUri + "wfs"));

                WfsFeatureLayer layer = new WfsFeatureLayer(server.BaseUri + "wfs", "standin:regions");
                layer.Open();
                Assert.Equal(new[] { "name", "code", "area" }, layer.FeatureSource.GetColumns().Select(c => c.ColumnName));

                Collection<Feature> features = layer.FeatureSource.GetFeaturesInsideBoundingBox(new RectangleShape(90, 40, 140, -10), ReturningColumnsType.AllColumns);

                Feature ring = Assert.Single(features);
                Assert.Equal("regions.3", ring.Id);
                Assert.Equal("Ring", ring.ColumnValues["name"]);
                // 30 x 30 degrees less its 10 x 10 hole.
                Assert.Equal(800, ((PolygonShape)ring.GetShape()).GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters), 6);
                Assert.Contains(server.GetRequestLog(), line => line.Contains("REQUEST=GetFeature") && line.Contains("BBOX=90,-10,140,40"));
            }
        }
    }

    [CollectionDefinition(WebMapLayerTests.Collection, DisableParallelization = true)]
    public class WebMapLayerCollection
    {
    }
}
