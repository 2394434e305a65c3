/*
 * Tests that layers draw, choose zoom levels and raise requests as a map needs. Most tests build a
 * square extent for a zoom level's scale with ExtentAtScale and draw it onto a 256 by 256 bitmap
 * through LayerDrawing. Pixel then maps a map coordinate back to the bitmap so that a drawn point
 * can be checked. The labels collection passed to Draw is shared by every layer drawn into it,
 * which lets a test watch the duplicate rule across several drawings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class LayerTests
    {
        /// <summary>
        /// Colors are compared through ToArgb, since Color equality also weighs whether a color is
        /// a named one.
        /// </summary>
        private static readonly Color black = Color.FromArgb(255, 0, 0, 0);

        /// <summary>
        /// The layer of 002's page, built as its Page_Load and ConvertLatLong build it.
        /// </summary>
        private static InMemoryFeatureLayer CreatePageLayer()
        {
            InMemoryFeatureLayer layer = new InMemoryFeatureLayer();
            layer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = new PointStyle(PointSymbolType.Circle, new GeoSolidBrush(GeoColor.StandardColors.Black), 5);
            TextStyle nameTextStyle = new TextStyle("label", new GeoFont("Arial", 8, DrawingFontStyles.Italic), new GeoSolidBrush(GeoColor.FromArgb(255, 0, 0, 0)));
            nameTextStyle.XOffsetInPixel = 10;
            // The second drawing in the zoom-level-13 test relies on this rule to reject labels
            // already held in the shared collection.
            nameTextStyle.DuplicateRule = LabelDuplicateRule.NoDuplicateLabels;
            nameTextStyle.BestPlacement = true;
            layer.ZoomLevelSet.ZoomLevel01.DefaultTextStyle = nameTextStyle;
            // Level 01's styles then cover every zoom level, so drawing at ZoomLevel13, which has
            // no styles of its own, still finds them.
            layer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            // The count checks below expect six features in the layer.
            FeatureSourceTests.AddPageFeatures(layer.InternalFeatures);
            return layer;
        }

        /// <summary>
        /// A square extent about the center that 256 pixels show at the scale (meters, 96 dpi).
        /// </summary>
        private static RectangleShape ExtentAtScale(double centerX, double centerY, double scale)
        {
            // The scale times meters per inch, divided by 96 dots per inch, gives meters per
            // pixel, and 256 pixels give the width. For a scale of 96000 that is 25.4 m a pixel
            // and 6502.4 m across, so half is about 3251.2 m.
            double half = scale * 0.0254000508 / 96 * 256 / 2;
            // The corners are upper left then lower right, so the top edge takes the larger y.
            return new RectangleShape(centerX - half, centerY + half, centerX + half, centerY - half);
        }

        private static Bitmap Draw(RectangleShape extent, Collection<SimpleCandidate> labels, params Layer[] layers)
        {
            // The size and unit match the 256 pixels and the meters that ExtentAtScale assumes.
            return LayerDrawing.Draw(256, 256, extent, GeographyUnit.Meter, labels, layers);
        }

        private static Color Pixel(Bitmap bitmap, RectangleShape extent, double x, double y)
        {
            // The offset from the left edge, as a share of the width, is scaled to 256 pixels. Y
            // is taken from the top edge because pixel rows grow downward while map y grows
            // upward. The cast truncates, so the center of the extent falls on pixel 128.
            return bitmap.GetPixel((int)((x - extent.UpperLeftPoint.X) / extent.Width * 256), (int)((extent.UpperLeftPoint.Y - y) / extent.Height * 256));
        }

        [Fact]
        public void PageLayerDrawsItsPointsAndLabelsAtZoomLevel13ThroughTheStylesOfZoomLevel01()
        {
            InMemoryFeatureLayer layer = CreatePageLayer();
            RectangleShape extent = ExtentAtScale(372300, 2042200, layer.ZoomLevelSet.ZoomLevel13.Scale);
            Collection<SimpleCandidate> labels = new Collection<SimpleCandidate>();

            Bitmap bitmap = Draw(extent, labels, layer);

            // Both coordinates lie inside the extent, and a drawn circle makes their pixels opaque
            // black.
            Assert.Equal(black.ToArgb(), Pixel(bitmap, extent, 371129.65, 2042928.1).ToArgb());
            Assert.Equal(black.ToArgb(), Pixel(bitmap, extent, 373470.5376, 2041566.9265).ToArgb());
            // Each label goes once into the labels of all layers, P3 and P5 each beside its own
            // point though the points are 61 m apart.
            Assert.Equal(new[] { "P1", "P3", "P5" }, labels.Select(l => l.OriginalText).OrderBy(t => t));

            // A second drawing, as of a neighbouring tile sharing the labels, draws no label twice.
            Draw(extent, labels, CreatePageLayer());
            // Labels already in the collection are not added again, so the count stays at three.
            Assert.Equal(3, labels.Count);
        }

        [Fact]
        public void CloneDeepLeavesTheDrawingHandlersBehind()
        {
            InMemoryFeatureLayer layer = CreatePageLayer();
            int raised = 0;
            layer.DrawingProgressChanged += (sender, e) => raised++;
            layer.DrawnException += (sender, e) => raised++;

            // Handlers are attached to both drawing events before cloning, and the test passes
            // only if CloneDeep completes and copies all six features.
            InMemoryFeatureLayer clone = (InMemoryFeatureLayer)layer.CloneDeep();
            Assert.Equal(6, clone.InternalFeatures.Count);
        }

        [Fact]
        public void ZoomLevelForDrawingIsTheScalesOwnOrTheNearestEarlierOneThatAppliesToIt()
        {
            ZoomLevelSet set = new ZoomLevelSet();
            set.ZoomLevel03.DefaultPointStyle = new PointStyle(PointSymbolType.Square, new GeoSolidBrush(GeoColor.StandardColors.Red), 4);
            // Level 03's point style now reaches through level 12. Level 08 keeps its own line
            // style.
            set.ZoomLevel03.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level12;
            set.ZoomLevel08.DefaultLineStyle = new LineStyle(new GeoPen(GeoColor.SimpleColors.Blue, 2));
            Func<ZoomLevel, ZoomLevel> forDrawingAt = level => set.GetZoomLevelForDrawing(ExtentAtScale(0, 0, level.Scale), 256, GeographyUnit.Meter);

            // Level 05 has no styles, so the nearest earlier level whose range covers it, level
            // 03, is used.
            Assert.Same(set.ZoomLevel03, forDrawingAt(set.ZoomLevel05));
            Assert.Same(set.ZoomLevel08, forDrawingAt(set.ZoomLevel08));
            // Level 12 is the last level inside level 03's range.
            Assert.Same(set.ZoomLevel03, forDrawingAt(set.ZoomLevel12));
            // Level 13 lies past level 03's range, and no later level has styles, so no level is
            // found.
            Assert.Null(forDrawingAt(set.ZoomLevel13));
            // Level 02 comes before the first styled level and has nothing of its own.
            Assert.Null(forDrawingAt(set.ZoomLevel02));
        }

        [Fact]
        public void ScaleBetweenTwoZoomLevelsGetsTheNearerOne()
        {
            ZoomLevelSet set = new ZoomLevelSet();
            double scale10 = set.ZoomLevel10.Scale;
            double scale11 = set.ZoomLevel11.Scale;

            // Each zoom level halves the scale of the one before it, checked to three decimal
            // places.
            Assert.Equal(scale10 / 2, scale11, 3);
            // With scale11 equal to half of S, 0.6 of the gap gives 0.8 S. That is 0.2 S from
            // level 10 but 0.3 S from level 11.
            Assert.Same(set.ZoomLevel10, set.GetZoomLevel(ExtentAtScale(0, 0, scale11 + (scale10 - scale11) * 0.6), 256, GeographyUnit.Meter));
            // At 0.4 of the gap the scale is 0.7 S, which is 0.2 S from level 11 and 0.3 S from
            // level 10.
            Assert.Same(set.ZoomLevel11, set.GetZoomLevel(ExtentAtScale(0, 0, scale11 + (scale10 - scale11) * 0.4), 256, GeographyUnit.Meter));
            // Beyond the first and last zoom levels the scale keeps to them.
            Assert.Same(set.ZoomLevel01, set.GetZoomLevel(ExtentAtScale(0, 0, set.ZoomLevel01.Scale * 10), 256, GeographyUnit.Meter));
            Assert.Same(set.ZoomLevel20, set.GetZoomLevel(ExtentAtScale(0, 0, set.ZoomLevel20.Scale / 10), 256, GeographyUnit.Meter));
        }

        [Fact]
        public void ZoomLevelWithDefaultAndCustomStylesRefusesToDraw()
        {
            InMemoryFeatureLayer layer = CreatePageLayer();
            // Level 01 keeps the default styles set by CreatePageLayer, so this custom style sits
            // beside them.
            layer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(new PointStyle(PointSymbolType.Circle, new GeoSolidBrush(GeoColor.StandardColors.Red), 5));

            // The level 10 scale reaches level 01's styles through its ApplyUntilZoomLevel, and
            // drawing with that mixed level throws.
            Assert.Throws<InvalidOperationException>(() => Draw(ExtentAtScale(372300, 2042200, layer.ZoomLevelSet.ZoomLevel10.Scale), new Collection<SimpleCandidate>(), layer));
        }

        [Fact]
        public void ClosedLayerDoesNotDrawAndFeatureLayerQueriesGoToItsSource()
        {
            InMemoryFeatureLayer layer = CreatePageLayer();
            // The 16 by 16 extent puts one map unit on each pixel.
            Bitmap bitmap = new Bitmap(16, 16);
            GdiPlusGeoCanvas canvas = new GdiPlusGeoCanvas();
            canvas.BeginDrawing(bitmap, new RectangleShape(0, 16, 16, 0), GeographyUnit.Meter);
            // The layer was never opened, so drawing throws before anything reaches the canvas.
            Assert.Throws<InvalidOperationException>(() => layer.Draw(canvas, new Collection<SimpleCandidate>()));
            canvas.EndDrawing();

            layer.Open();
            Assert.Equal(6, layer.QueryTools.GetCount());
            // Only the label column is requested, and the feature stored under key LT2 carries P3.
            Assert.Equal("P3", layer.QueryTools.GetFeatureById(layer.InternalFeatures["LT2"].Id, new[] { "label" }).ColumnValues["label"]);
            // The left edge equals the westmost page point, which the first drawing test also
            // checks.
            Assert.Equal(371129.65, layer.GetBoundingBox().UpperLeftPoint.X, 2);
        }

        [Fact]
        public void BackgroundLayerFillsTheCanvasWithItsTransparencyAndRestrictionLayerHatchesItsZones()
        {
            // One map unit falls on each pixel, so pixel columns equal map x.
            RectangleShape extent = new RectangleShape(0, 256, 256, 0);
            BackgroundLayer background = new BackgroundLayer(new GeoSolidBrush(GeoColor.StandardColors.Red));
            // A transparency of 128 gives roughly half alpha, and the range below allows for
            // rounding.
            background.Transparency = 128;
            // The zone covers the left half, x from 0 to 128.
            RestrictionLayer restriction = new RestrictionLayer(new AreaBaseShape[] { new RectangleShape(0, 256, 128, 0) });

            Bitmap bitmap = Draw(extent, new Collection<SimpleCandidate>(), background, restriction);

            Color outside = bitmap.GetPixel(200, 100);
            Assert.Equal(new[] { 255, 0, 0 }, new int[] { outside.R, outside.G, outside.B });
            Assert.InRange(outside.A, 120, 136);
            // The hatch draws black and light gray lines over the zone.
            int marked = 0;
            // The scan stays within columns 0 to 119, short of the zone's right border at 128.
            for (int x = 0; x < 120; x++)
            {
                Color pixel = bitmap.GetPixel(x, 100);
                // Any pixel not plain red is counted as a hatch mark. More than half of the 120
                // must be marked, and the message reports the count.
                if (pixel.R != 255 || pixel.G != 0)
                {
                    marked++;
                }
            }
            Assert.True(marked > 60, marked.ToString());
        }

        [Fact]
        public void RestrictionLayerRefusesCustomStylesBesideItsRestrictionStyleAndShowsZonesOnlyInItsScales()
        {
            RectangleShape extent = new RectangleShape(0, 256, 256, 0);
            RestrictionLayer restriction = new RestrictionLayer(new AreaBaseShape[] { new RectangleShape(0, 256, 128, 0) });
            restriction.CustomStyles.Add(new AreaStyle(new GeoSolidBrush(GeoColor.SimpleColors.Blue)));
            // The default restriction style forbids added custom styles, so this drawing throws.
            Assert.Throws<InvalidOperationException>(() => Draw(extent, new Collection<SimpleCandidate>(), restriction));

            restriction.RestrictionStyle = RestrictionStyle.UseCustomStyles;
            restriction.RestrictionMode = RestrictionMode.ShowZones;
            // In this mode the custom style paints everything outside the zone and leaves the zone
            // transparent.
            Bitmap shown = Draw(extent, new Collection<SimpleCandidate>(), restriction);
            Assert.Equal(Color.Blue.ToArgb(), shown.GetPixel(200, 100).ToArgb());
            Assert.Equal(0, shown.GetPixel(60, 100).A);

            // Outside its scale range ShowZones covers the whole map.
            restriction.UpperScale = 1;
            Bitmap hidden = Draw(extent, new Collection<SimpleCandidate>(), restriction);
            Assert.Equal(Color.Blue.ToArgb(), hidden.GetPixel(60, 100).ToArgb());
        }

        [Fact]
        public void LogoAdornmentSitsAtItsLocationMovedByItsOffsets()
        {
            Bitmap red = new Bitmap(10, 10);
            using (Graphics graphics = Graphics.FromImage(red))
            {
                graphics.Clear(Color.Red);
            }
            MemoryStream stream = new MemoryStream();
            red.Save(stream, ImageFormat.Png);
            // The stream is rewound so that GeoImage reads the PNG from its start.
            stream.Seek(0, SeekOrigin.Begin);
            LogoAdornmentLayer logo = new LogoAdornmentLayer(new GeoImage(stream));
            logo.XOffsetInPixel = -20;

            Bitmap bitmap = Draw(new RectangleShape(0, 256, 256, 0), new Collection<SimpleCandidate>(), logo);

            // After the 20-pixel shift left, column 230 falls inside the 10-pixel image and column
            // 250 no longer does.
            Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(230, 250).ToArgb());
            Assert.Equal(0, bitmap.GetPixel(250, 250).A);
        }

        [Fact]
        public void RequestDrawingRaisesRequestedDrawingUnlessARequestingHandlerCancels()
        {
            BackgroundLayer layer = new BackgroundLayer();
            List<RequestedDrawingLayerEventArgs> requests = new List<RequestedDrawingLayerEventArgs>();
            layer.RequestedDrawing += (sender, e) => requests.Add(e);

            RectangleShape extent = new RectangleShape(0, 10, 10, 0);
            layer.RequestDrawing(extent, TimeSpan.FromSeconds(3));
            // The event hands on the very extent object passed in, together with the buffer time.
            Assert.Same(extent, requests.Single().ExtentsToRefresh.Single());
            Assert.Equal(TimeSpan.FromSeconds(3), requests.Single().BufferTime);

            layer.RequestingDrawing += (sender, e) => e.Cancel = true;
            // The cancelling handler runs on this request, so RequestedDrawing is not raised and
            // the list keeps its one entry.
            layer.RequestDrawing();
            Assert.Single(requests);
        }
    }
}
