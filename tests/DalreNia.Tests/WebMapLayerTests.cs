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

        [Fact]
        public void WfsFeaturesAreReadByExtent()
        {
            using (MapServer server = MapServer.Start(0))
            {
                var source = new WfsFeatureSource(server.BaseUri + "wfs", "standin:regions");
                source.Open();
                Assert.Equal(new[] { "name", "code", "area" }, source.GetColumns().Select(c => c.ColumnName));

                Collection<Feature> features = source.GetFeaturesInsideBoundingBox(new RectangleShape(90, 40, 140, -10), ReturningColumnsType.AllColumns);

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
