using System;
using System.Collections.ObjectModel;
using System.Linq;
using DalreNia.CalteTo.Core;
using DalreNia.Stubs;
using Xunit;

namespace DalreNia.Tests
{
    /// <summary>
    /// The web map layers and sources against the stand-in map server (stubs/MapServer).
    /// </summary>
    public class WebMapLayerTests
    {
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
}
