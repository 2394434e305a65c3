using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using DalreNia.CalteTo.Core;
using DalreNia.Stubs;
using Xunit;

namespace DalreNia.Tests
{
    public class NoaaWeatherStationTests
    {
        /// <summary>
        /// Mono's FTP client ignores proxies, so the monitor's ftp:// cycle files are asked for over
        /// http:// of the same address, which the proxy setting then sends to the stand-in.
        /// </summary>
        private class FtpOverHttp : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.Create(new UriBuilder(uri) { Scheme = "http", Port = -1 }.Uri);
            }
        }

        /// <summary>
        /// Whether anything is drawn where the style writes a station's temperature: centered 3
        /// pixels left of and 22 below the station.
        /// </summary>
        private static bool HasTemperatureText(Bitmap bitmap, int stationX, int stationY)
        {
            for (int y = stationY + 18; y <= stationY + 26; y++)
            {
                for (int x = stationX - 10; x <= stationX + 4; x++)
                {
                    if (bitmap.GetPixel(x, y).A > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        [Fact]
        public void StationsAreLoadedFromTheStandInWithTheirMetarDecodedAndDrawn()
        {
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.RegisterPrefix("ftp://tgftp.nws.noaa.gov/", new FtpOverHttp());
            NoaaWeatherStationFeatureLayer layer = new NoaaWeatherStationFeatureLayer();
            using (MapServer server = MapServer.Start(0))
            using (ManualResetEvent updated = new ManualResetEvent(false))
            {
                try
                {
                    WebRequest.DefaultWebProxy = server.Proxy;
                    layer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(new NoaaWeatherStationStyle());
                    layer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
                    NoaaWeatherStationFeatureSource source = (NoaaWeatherStationFeatureSource)layer.FeatureSource;
                    source.StationsUpdated += (sender, e) => updated.Set();
                    layer.Open();
                    Assert.True(updated.WaitOne(60000), "no station update");

                    Collection<Feature> stations = source.GetAllFeatures(ReturningColumnsType.AllColumns);
                    // The list's rows without the METAR flag or without an id are no stations, and
                    // a station with no report (KSAZ) has no temperature and is left out.
                    Assert.Equal(new[] { "KSAA", "KSAB", "KSAC", "KSAD", "KSAE", "KSAF", "KSAG", "KSAH", "KSAI", "KSAJ", "LSAA", "SSAA" }, stations.Select(s => s.ColumnValues["StationId"]).OrderBy(id => id));
                    Assert.Contains(server.GetRequestLog(), line => line.EndsWith("/static/adds/metars/stations.txt"));
                    Assert.Contains(server.GetRequestLog(), line => line.Contains("tgftp.nws.noaa.gov/data/observations/metar/cycles/"));

                    Feature europe = stations.Single(s => s.ColumnValues["StationId"] == "LSAA");
                    Assert.StartsWith("LSAA ", europe.ColumnValues["Metar"]);
                    Assert.Contains("Location: LSAA", europe.ColumnValues["Description"]);
                    // The temperature column is the report's Celsius reading in Fahrenheit.
                    Match reading = Regex.Match(europe.ColumnValues["Metar"], " (M?)(\\d\\d)/");
                    int celsius = int.Parse(reading.Groups[2].Value, CultureInfo.InvariantCulture) * (reading.Groups[1].Value == "M" ? -1 : 1);
                    Assert.Equal((1.8 * celsius + 32).ToString(CultureInfo.InvariantCulture), europe.ColumnValues["Temperature"]);
                    PointShape place = (PointShape)europe.GetShape();
                    Assert.Equal(8.5, place.X, 6);
                    Assert.Equal(47.25, place.Y, 6);
                    Assert.Equal(new[] { "LSAA" }, source.GetFeaturesInsideBoundingBox(new RectangleShape(0, 60, 20, 40), ReturningColumnsType.AllColumns).Select(s => s.ColumnValues["StationId"]));

                    // Over the US at 20 pixels a degree every station's temperature is written.
                    Bitmap bitmap = LayerDrawing.Draw(1300, 700, new RectangleShape(-125, 50, -60, 15), GeographyUnit.DecimalDegree, layer);
                    foreach (Feature station in stations.Where(s => s.ColumnValues["StationId"].StartsWith("K")))
                    {
                        PointShape point = (PointShape)station.GetShape();
                        Assert.True(HasTemperatureText(bitmap, (int)Math.Round((point.X + 125) * 20), (int)Math.Round((50 - point.Y) * 20)), station.ColumnValues["StationId"]);
                    }
                }
                finally
                {
                    layer.Close();
                    NoaaWeatherStationMonitor.StopMonitoring();
                    WebRequest.DefaultWebProxy = proxy;
                }
            }
        }

        private static Feature Station(double x, double y, string description, string temperature, int displayPriority)
        {
            Feature station = new Feature(new PointShape(x, y));
            station.ColumnValues.Add("Description", description);
            station.ColumnValues.Add("Temperature", temperature);
            station.ColumnValues.Add("DisplayPriority", displayPriority.ToString(CultureInfo.InvariantCulture));
            return station;
        }

        [Fact]
        public void StyleDrawsStationsByDisplayPriorityWithoutOverlapAndSkipsTestValues()
        {
            InMemoryFeatureLayer layer = new InMemoryFeatureLayer();
            layer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(new NoaaWeatherStationStyle());
            layer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            // At 2 pixels a unit, the first two are 40 pixels apart: the one of lower display
            // priority is drawn first, and the other one, overlapping it, not at all.
            layer.InternalFeatures.Add(Station(40, 50, "Overcast at 3000 feet", "68", 2));
            layer.InternalFeatures.Add(Station(20, 50, "Scattered clouds", "50", 1));
            layer.InternalFeatures.Add(Station(50, 85, "TEST VALUE", "41", 0));
            layer.InternalFeatures.Add(Station(80, 20, "Clear sky", "-999", 0));
            layer.Open();

            Bitmap bitmap = LayerDrawing.Draw(200, 200, new RectangleShape(0, 100, 100, 0), GeographyUnit.Meter, layer);

            Assert.True(HasTemperatureText(bitmap, 40, 100));
            Assert.False(HasTemperatureText(bitmap, 80, 100));
            Assert.False(HasTemperatureText(bitmap, 100, 30));
            Assert.False(HasTemperatureText(bitmap, 160, 160));
        }
    }
}
