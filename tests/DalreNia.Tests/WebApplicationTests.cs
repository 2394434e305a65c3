/*
 * Tests WebForm1 in two ways. One way requests the page through a gateway server fixture, decodes
 * the map PNG embedded in the HTML as base64, and checks chosen pixels after placing world points
 * on the image by fitting a fixed extent to it. The other way builds the page directly, fills its
 * private Map1 field by reflection and invokes its private methods. From there it reads the
 * features held in the in-memory layer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using DalreNia.CalteTo.Core;
using DalreNia.CalteTo.WebEdition;
using WebApplication1;
using Xunit;

namespace DalreNia.Tests
{
    public class WebApplicationTests
    {
        /// <summary>
        /// Takes the base64 payload from the Map1 img tag's data URI; on a page with no match this
        /// gives an empty string.
        /// </summary>
        private static string MapSource(string html)
        {
            return Regex.Match(html, "<img id=\"Map1\"[^>]* src=\"data:image/png;base64,([^\"]+)\"").Groups[1].Value;
        }

        /// <summary>The pixel of a world point on the map of ConvertLatLong's extent, widened to the image's ratio.</summary>
        private static Point ToPixel(Bitmap map, double x, double y)
        {
            // Uses the larger of the two map-units-per-pixel values so the whole extent fits; on a
            // 400 by 400 image that is max(69.42, 72.63) = 72.63.
            double perPixel = Math.Max((394907.8105 - 367138.5341) / map.Width, (2046614.4122 - 2017561.3125) / map.Height);
            // The extent's centre lands at the image centre, so the narrower axis gets equal
            // margins on both sides.
            double left = (394907.8105 + 367138.5341) / 2 - perPixel * map.Width / 2;
            double top = (2046614.4122 + 2017561.3125) / 2 + perPixel * map.Height / 2;
            // Pixel rows grow downward, so y is measured from the top edge; the casts truncate
            // toward zero.
            return new Point((int)((x - left) / perPixel), (int)((top - y) / perPixel));
        }

        /// <summary>The separate runs of rows that hold dark pixels in the band right of the point: one per line of label text.</summary>
        private static int LabelLinesRightOf(Bitmap map, Point point)
        {
            int lines = 0;
            bool inLine = false;
            // Scans the 51 rows from 25 above to 25 below the point.
            for (int y = point.Y - 25; y <= point.Y + 25; y++)
            {
                // A row counts as dark if any of the 26 pixels starting 4 to the right of the
                // point has a red value below 128.
                bool dark = Enumerable.Range(point.X + 4, 26).Any(x => map.GetPixel(x, y).R < 128);
                // Counts only light-to-dark changes: rows dark, dark, light, dark give 2.
                lines += dark && !inLine ? 1 : 0;
                inLine = dark;
            }
            return lines;
        }

        [Fact]
        public void PageShowsTheSixPointsWithTheirLabelsOverTheBackgroundAndKeepsThemOnPostback()
        {
            // The fixture serves the built web application from its bin folder and is disposed
            // after the test.
            using (GatewayServerFixture server = new GatewayServerFixture(Path.Combine("WebApplication1", "src", "bin")))
            using (HttpClient client = new HttpClient())
            {
                string first = client.GetStringAsync(server.GatewayUri).Result;
                Bitmap map = new Bitmap(new MemoryStream(Convert.FromBase64String(MapSource(first))));

                // The bottom-right corner must show the white background.
                Assert.Equal(Color.White.ToArgb(), map.GetPixel(map.Width - 1, map.Height - 1).ToArgb());
                Point nda = ToPixel(map, 371129.65, 2042928.1);
                Point p1 = ToPixel(map, 373470.5376, 2041566.9265);
                Point p2 = ToPixel(map, 373478.0547, 2041506.105);
                foreach (Point point in new[] { nda, p1, p2 })
                    Assert.Equal(Color.Black.ToArgb(), map.GetPixel(point.X, point.Y).ToArgb());
                // P1 beside NDA; P3 and P5 beside P1 and P2, two pixels apart, one above the other.
                Assert.Equal(1, LabelLinesRightOf(map, nda));
                Assert.Equal(2, LabelLinesRightOf(map, p1));

                // A postback with the page's hidden fields and session cookie runs no first-request code again.
                Dictionary<string, string> fields = Regex.Matches(first, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\"")
                    .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
                // Posts back the hidden fields taken from the first page; the regex only matches
                // inputs whose attributes come in name, id, value order.
                HttpResponseMessage postback = client.PostAsync(server.GatewayUri, new FormUrlEncodedContent(fields)).Result;
                Assert.Equal(200, (int)postback.StatusCode);
                // The postback must return the very same image, byte for byte in base64.
                Assert.Equal(MapSource(first), MapSource(postback.Content.ReadAsStringAsync().Result));
            }
        }

        [Fact]
        public void PageAddsALabelledCopyOfEachPairOfTheListNumberedByItsListIndex()
        {
            WebForm1 page = new WebForm1();
            Map map = new Map();
            // The page is built without a request, so its private Map1 field is filled by
            // reflection before Page_Load is invoked.
            typeof(WebForm1).GetField("Map1", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, map);
            Func<string, MethodInfo> method = name => typeof(WebForm1).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);

            method("Page_Load").Invoke(page, new object[] { page, EventArgs.Empty });

            InMemoryFeatureLayer layer = (InMemoryFeatureLayer)((LayerOverlay)map.CustomOverlays[0]).Layers["InMemoryFeatureLayer"];
            // The LT keys use the list index of each pair's first value: 0, 2 and 4.
            Assert.Equal(new[] { "NDA", "P1", "P2", "LT0", "LT2", "LT4" }, layer.InternalFeatures.GetKeys());
            PointShape lt2 = (PointShape)layer.InternalFeatures["LT2"].GetShape();
            // LT2 sits at the same coordinates that the pixel test uses for P1.
            Assert.Equal(new[] { 373470.5376, 2041566.9265 }, new[] { lt2.X, lt2.Y });
            Assert.Equal(new[] { "P1", "P3", "P5" }, new[] { "LT0", "LT2", "LT4" }.Select(key => layer.InternalFeatures[key].ColumnValues["label"]));
            // The map extent's lower-right Y is the lower Y bound that ToPixel also uses.
            Assert.Equal(2017561.3125, map.CurrentExtent.LowerRightPoint.Y);

            // A list of odd count leaves its last value without a pair.
            List<double> list = (List<double>)typeof(WebForm1).GetField("lstPoint", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
            // The list is left with a single value, so the pair starting at index 0 has no second
            // value.
            list.Clear();
            list.Add(371129.65);
            // Reflection wraps the thrown error in TargetInvocationException, so the inner
            // exception is the one checked.
            TargetInvocationException error = Assert.Throws<TargetInvocationException>(() => method("ConvertLatLong").Invoke(page, null));
            Assert.IsType<ArgumentOutOfRangeException>(error.InnerException);
        }
    }
}
