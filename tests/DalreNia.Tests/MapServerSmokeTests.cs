using System.Drawing;
using System.Net;
using DalreNia.Stubs;
using Xunit;

namespace DalreNia.Tests
{
    public class MapServerSmokeTests
    {
        [Fact]
        public void AnswersATileAskedThroughItAsAProxy()
        {
            using (MapServer server = MapServer.Start(0))
            {
                WebRequest request = WebRequest.Create("http://a.tile.openstreetmap.org/3/2/5.png");
                request.Proxy = server.Proxy;
                using (WebResponse response = request.GetResponse())
                using (Bitmap tile = new Bitmap(response.GetResponseStream()))
                {
                    Assert.Equal(256, tile.Width);
                }
                Assert.Contains("GET http://a.tile.openstreetmap.org/3/2/5.png", server.GetRequestLog());
            }
        }
    }
}
