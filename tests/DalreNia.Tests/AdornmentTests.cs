using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class AdornmentTests
    {
        private static bool IsColor(Color pixel, int r, int g, int b)
        {
            return pixel.A > 200 && Math.Abs(pixel.R - r) < 40 && Math.Abs(pixel.G - g) < 40 && Math.Abs(pixel.B - b) < 40;
        }

        private static bool HasInk(Bitmap bitmap, int left, int top, int right, int bottom)
        {
            for (int x = left; x < right; x++)
                for (int y = top; y < bottom; y++)
                {
                    Color pixel = bitmap.GetPixel(x, y);
                    if (pixel.A > 150 && pixel.R < 120 && pixel.G < 120 && pixel.B < 120) return true;
                }
            return false;
        }

        /// <summary>
        /// A scale bar on a canvas 500 pixels wide showing the width in the map unit; the pixels
        /// from its first tick to its last, read on the row between the tick tops and the bar.
        /// </summary>
        private static double ScaleBarLength(UnitSystem unitFamily, double width, GeographyUnit unit)
        {
            ScaleBarAdornmentLayer scaleBar = new ScaleBarAdornmentLayer();
            scaleBar.UnitFamily = unitFamily;
            using (Bitmap bitmap = LayerDrawing.Draw(500, 100, new RectangleShape(0, width / 5, width, 0), unit, scaleBar))
            {
                int first = -1, last = -1;
                for (int x = 0; x < 500; x++)
                {
                    if (bitmap.GetPixel(x, 82).A > 60)
                    {
                        if (first < 0) first = x;
                        last = x;
                    }
                }
                return first < 0 ? 0 : last - first;
            }
        }

        // 1250 meters on 500 pixels: 0.4 pixels a meter. The bar ends at the last step that fits in
        // 392 pixels: 500 m (200 px) in metric, 0.5 mile (804.67 m, 321.9 px) in imperial.
        [Theory]
        [InlineData(UnitSystem.Metric, 200.0)]
        [InlineData(UnitSystem.Imperial, 321.9)]
        public void ScaleBarMeasuresTheMapScale(UnitSystem unitFamily, double expectedPixels)
        {
            Assert.Equal(expectedPixels, ScaleBarLength(unitFamily, 1250, GeographyUnit.Meter), 1.0);
        }

        // The larger unit takes over when its last step reaches further right than the smaller
        // unit's. 2 km (2000 ft) fits below 392 pixels once 500 pixels show more than 2551 m
        // (2551 ft); before that the bar stops at 1000 m (0.3 mile). When 10 m spans more than
        // 350 pixels no bar is drawn.
        [Theory]
        [InlineData(UnitSystem.Metric, GeographyUnit.Meter, 2550, 196.1)]
        [InlineData(UnitSystem.Metric, GeographyUnit.Meter, 2552, 391.8)]
        [InlineData(UnitSystem.Imperial, GeographyUnit.Feet, 2550, 310.6)]
        [InlineData(UnitSystem.Imperial, GeographyUnit.Feet, 2552, 391.8)]
        [InlineData(UnitSystem.Metric, GeographyUnit.Meter, 14, 0)]
        [InlineData(UnitSystem.Metric, GeographyUnit.Meter, 15, 333.3)]
        public void ScaleBarSwitchesUnitsAtTheirThresholds(UnitSystem unitFamily, GeographyUnit unit, double width, double expectedPixels)
        {
            Assert.Equal(expectedPixels, ScaleBarLength(unitFamily, width, unit), 1.0);
        }

        // 10 feet over 350 pixels leave an imperial bar out; switched to metric, the same layer
        // draws 10 m in 333 pixels.
        [Fact]
        public void ScaleBarSwitchedToMetricIsDrawn()
        {
            ScaleBarAdornmentLayer scaleBar = new ScaleBarAdornmentLayer();
            scaleBar.UnitFamily = UnitSystem.Imperial;
            LayerDrawing.Draw(500, 100, new RectangleShape(0, 0.8, 4, 0), GeographyUnit.Meter, scaleBar).Dispose();
            scaleBar.UnitFamily = UnitSystem.Metric;
            using (Bitmap bitmap = LayerDrawing.Draw(500, 100, new RectangleShape(0, 3, 15, 0), GeographyUnit.Meter, scaleBar))
            {
                Assert.True(HasInk(bitmap, 0, 0, 500, 100));
            }
        }

        [Theory]
        [InlineData(AdornmentLocation.UseOffsets, 30, 40)]
        [InlineData(AdornmentLocation.UpperLeft, 0, 0)]
        [InlineData(AdornmentLocation.UpperCenter, 40, 0)]
        [InlineData(AdornmentLocation.UpperRight, 80, 0)]
        [InlineData(AdornmentLocation.CenterLeft, 0, 45)]
        [InlineData(AdornmentLocation.Center, 40, 45)]
        [InlineData(AdornmentLocation.CenterRight, 80, 45)]
        [InlineData(AdornmentLocation.LowerLeft, 0, 90)]
        [InlineData(AdornmentLocation.LowerCenter, 40, 90)]
        [InlineData(AdornmentLocation.LowerRight, 80, 90)]
        public void LogoIsDrawnAtItsLocation(AdornmentLocation location, int expectedLeft, int expectedTop)
        {
            MemoryStream logoStream = new MemoryStream();
            using (Bitmap logo = new Bitmap(20, 10))
            {
                using (Graphics graphics = Graphics.FromImage(logo)) graphics.Clear(Color.Red);
                logo.Save(logoStream, ImageFormat.Png);
            }
            LogoAdornmentLayer layer = new LogoAdornmentLayer(new GeoImage(logoStream));
            layer.Location = location;
            if (location == AdornmentLocation.UseOffsets)
            {
                layer.XOffsetInPixel = 30;
                layer.YOffsetInPixel = 40;
            }

            using (Bitmap bitmap = LayerDrawing.Draw(100, 100, new RectangleShape(0, 100, 100, 0), GeographyUnit.Meter, layer))
            {
                int left = 100, top = 100, count = 0;
                for (int x = 0; x < 100; x++)
                    for (int y = 0; y < 100; y++)
                        if (IsColor(bitmap.GetPixel(x, y), 255, 0, 0))
                        {
                            left = Math.Min(left, x);
                            top = Math.Min(top, y);
                            count++;
                        }
                Assert.Equal(new[] { expectedLeft, expectedTop, 200 }, new[] { left, top, count });
            }
        }

        // Without an image the layer draws the library's own logo resource (here a blank pixel),
        // straight onto a GDI+ canvas and as an encoded image onto any other canvas.
        [Fact]
        public void LogoWithoutAnImageDrawsTheBuiltInLogo()
        {
            Bitmap bitmap = new Bitmap(100, 100, PixelFormat.Format32bppArgb);
            GdiPlusGeoCanvas canvas = new GdiPlusGeoCanvas();
            canvas.BeginDrawing(bitmap, new RectangleShape(0, 100, 100, 0), GeographyUnit.Meter);
            new LogoAdornmentLayer().Draw(canvas, new Collection<SimpleCandidate>());
            PageGeoCanvas page = new PageGeoCanvas(new RectangleShape(0, 50, 50, 0), new RectangleShape(0, 100, 50, 50));
            page.BeginDrawing(canvas, new RectangleShape(0, 50, 50, 0), GeographyUnit.Meter);
            new LogoAdornmentLayer().Draw(page, new Collection<SimpleCandidate>());
            page.EndDrawing();
            canvas.EndDrawing();

            Assert.False(HasInk(bitmap, 0, 0, 100, 100));
        }

        // NOAA's WMM-2015 value for 80°S 240°E at 100 km on 2015.0 is 69.22°, which IGRF-11
        // matches within 0.1°. The place is in UTM zone 11 C (central meridian 117°W), 3° west of
        // it: grid convergence atan(tan 3° sin 80°) = 2.954°, grid north west of true north.
        [Fact]
        public void MagneticDeclinationForAPlaceAndDate()
        {
            MagneticDeclination declination = MagneticDeclinationAdornmentLayer.GetMagneticDeclination(new Feature(new PointShape(-120, -80)), 100, DistanceUnit.Kilometer, new DateTime(2015, 1, 1));

            Assert.Equal(69.22, declination.MagneticNorthInDegree, 0.1);
            Assert.Equal("11 C", declination.Zone);
            Assert.Equal(-117, declination.CentralMeridian);
            Assert.Equal(Math.Atan(Math.Tan(3 * Math.PI / 180) * Math.Sin(-80 * Math.PI / 180)) * 180 / Math.PI, declination.GridNorthInDegree, 9);
        }

        // The compass drawn at the center of a map centered on that place: true north straight
        // up, magnetic north about 70° east of it.
        [Fact]
        public void MagneticDeclinationAdornmentDrawsTheNorthLines()
        {
            MagneticDeclinationAdornmentLayer layer = new MagneticDeclinationAdornmentLayer(AdornmentLocation.Center);
            layer.SampleDateTime = new DateTime(2014, 6, 1);

            using (Bitmap bitmap = LayerDrawing.Draw(300, 300, new RectangleShape(-121.5, -78.5, -118.5, -81.5), GeographyUnit.DecimalDegree, layer))
            {
                Assert.True(HasInk(bitmap, 148, 100, 152, 110));
                Assert.True(HasInk(bitmap, 176, 138, 180, 142));
                Assert.False(HasInk(bitmap, 120, 138, 124, 142));
            }
        }

        // IGRF-11 covers 1900.0 to 2015.0.
        [Theory]
        [InlineData(1899, 12, 31, false)]
        [InlineData(1900, 1, 1, true)]
        [InlineData(2015, 1, 1, true)]
        [InlineData(2015, 1, 2, false)]
        public void SampleDateMustLieInsideTheFieldModel(int year, int month, int day, bool accepted)
        {
            MagneticDeclinationAdornmentLayer layer = new MagneticDeclinationAdornmentLayer();
            Exception error = Xunit.Record.Exception(() => layer.SampleDateTime = new DateTime(year, month, day));

            Assert.Equal(accepted, error == null);
            if (!accepted) Assert.IsType<ArgumentOutOfRangeException>(error);
        }

        private static LegendItem Item(string text, GeoColor color)
        {
            LegendItem item = new LegendItem();
            item.TextStyle = new TextStyle(text, new GeoFont("Arial", 9), new GeoSolidBrush(GeoColor.StandardColors.Black));
            if (color != null) item.ImageStyle = AreaStyles.CreateSimpleAreaStyle(color, GeoColor.StandardColors.Black, 1);
            return item;
        }

        // Items are 30 high with their paddings: the title takes 0-30, the footer the last 30 of
        // 110, so the first item (30-60) fits and the second (60-90) is left out.
        [Fact]
        public void LegendDrawsTitleItemsThatFitAndFooter()
        {
            LegendAdornmentLayer legend = new LegendAdornmentLayer();
            legend.Height = 110;
            legend.Title = Item("Title", null);
            legend.Footer = Item("Footer", null);
            legend.LegendItems.Add(Item("Lakes", GeoColor.StandardColors.Red));
            legend.LegendItems.Add(Item("Parks", GeoColor.SimpleColors.Blue));

            using (Bitmap bitmap = LayerDrawing.Draw(200, 200, new RectangleShape(0, 200, 200, 0), GeographyUnit.Meter, legend))
            {
                Assert.True(HasInk(bitmap, 5, 5, 60, 28));
                Assert.True(IsColor(bitmap.GetPixel(13, 45), 255, 0, 0));
                Assert.True(HasInk(bitmap, 25, 35, 80, 58));
                Assert.True(IsColor(bitmap.GetPixel(13, 75), 230, 230, 230));
                Assert.True(HasInk(bitmap, 5, 83, 60, 107));
                Assert.Equal(0, bitmap.GetPixel(150, 150).A);
            }
        }

        // A letter page (8.5 x 11 inches) drawn at 96 dpi: a page point is a pixel and the page
        // center is the bitmap's. The map frame is 6 x 4 inches around (0, 2) inches, pixels
        // 120-696 by 144-528; the legend 2 x 2.5 inches around (-2, -3), pixels 120-312 by 696-936.
        [Fact]
        public void MapAndLegendPrinterLayersDrawOnAPage()
        {
            InMemoryFeatureLayer lakes = new InMemoryFeatureLayer();
            lakes.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle = AreaStyles.CreateSimpleAreaStyle(GeoColor.StandardColors.Red, GeoColor.StandardColors.Red, 1);
            lakes.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            lakes.InternalFeatures.Add(new Feature(new RectangleShape(50, 75, 100, 25)));
            MapPrinterLayer map = new MapPrinterLayer(new Layer[] { lakes }, new RectangleShape(0, 100, 150, 0), GeographyUnit.Meter);
            map.SetPosition(6, 4, 0, 2, PrintingUnit.Inch);

            LegendPrinterLayer legend = new LegendPrinterLayer();
            legend.Width = 192;
            legend.Height = 240;
            legend.Title = Item("Legend", null);
            legend.Footer = Item("Footer", null);
            legend.LegendItems.Add(Item("Lakes", GeoColor.StandardColors.Red));
            legend.SetPosition(2, 2.5, -2, -3, PrintingUnit.Inch);

            using (Bitmap page = LayerDrawing.Draw(816, 1056, new RectangleShape(-408, 528, 408, -528), GeographyUnit.Meter, map, legend))
            {
                Assert.True(IsColor(page.GetPixel(408, 336), 255, 0, 0));
                Assert.Equal(0, page.GetPixel(200, 200).A);
                Assert.True(IsColor(page.GetPixel(408, 144), 0, 0, 0));
                Assert.Equal(0, page.GetPixel(408, 100).A);

                Assert.True(HasInk(page, 122, 698, 200, 722));
                Assert.True(IsColor(page.GetPixel(133, 741), 255, 0, 0));
                Assert.True(IsColor(page.GetPixel(300, 800), 230, 230, 230));
                Assert.True(HasInk(page, 122, 908, 200, 932));
            }
        }

        // A legend 5 x 2.5 inches around (0, -3) inches, pixels 168-648 by 696-936: items 30 high
        // fill each column from 30 to 210, so twelve items take two columns of six, 160 apart.
        [Fact]
        public void LegendPrinterLayerFillsEachColumnAlike()
        {
            LegendPrinterLayer legend = new LegendPrinterLayer();
            legend.Width = 480;
            legend.Height = 240;
            legend.Title = Item("Legend", null);
            legend.Footer = Item("Footer", null);
            for (int i = 0; i < 12; i++)
                legend.LegendItems.Add(Item("Item " + i, i == 10 ? GeoColor.SimpleColors.Blue : GeoColor.StandardColors.Red));
            legend.SetPosition(5, 2.5, 0, -3, PrintingUnit.Inch);

            using (Bitmap page = LayerDrawing.Draw(816, 1056, new RectangleShape(-408, 528, 408, -528), GeographyUnit.Meter, legend))
            {
                Assert.True(IsColor(page.GetPixel(341, 861), 0, 0, 255));
                Assert.False(HasInk(page, 488, 700, 640, 930));
            }
        }
    }
}
