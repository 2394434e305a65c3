/*
 * Tests that render styles onto a 100 x 100 transparent ARGB bitmap through a GDI+ canvas, then
 * check the drawing by sampling single pixels. They look at colors, at alpha 0 where nothing may
 * be drawn, and at the columns that dark text ink touches. Draw(Action) wraps the test's drawing
 * between BeginDrawing and EndDrawing, and Draw(Style, ...) gives each call two new empty label
 * collections. Labeling tests instead pass one collection for both label arguments and read it
 * back afterwards, so they can count which labels were placed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class DrawingTests
    {
        // The canvases show the world square (0, 100)-(100, 0) on 100 x 100 pixels, so world x is
        // the pixel column and world y is 100 minus the pixel row.
        private static readonly RectangleShape world = new RectangleShape(0, 100, 100, 0);

        /// <summary>
        /// The bitmap is returned undisposed and the caller owns it: tests wrap it in using or call
        /// Dispose. A new Format32bppArgb bitmap starts as all-zero ARGB, so any pixel no style
        /// touched reads alpha 0.
        /// </summary>
        private static Bitmap Draw(Action<GdiPlusGeoCanvas> draw)
        {
            Bitmap bitmap = new Bitmap(100, 100, PixelFormat.Format32bppArgb);
            GdiPlusGeoCanvas canvas = new GdiPlusGeoCanvas();
            // Drawing on the canvas has to happen between this call and EndDrawing. The last
            // drawing test shows that a canvas whose drawing has ended throws
            // InvalidOperationException.
            canvas.BeginDrawing(bitmap, world, GeographyUnit.Meter);
            draw(canvas);
            // Pixels are read only after EndDrawing has returned.
            canvas.EndDrawing();
            return bitmap;
        }

        private static void Draw(Style style, GeoCanvas canvas, params Feature[] features)
        {
            // The two new empty collections keep labels from earlier draws out of this call.
            style.Draw(features, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());
        }

        /// <summary>
        /// Arguments go left, top, right, bottom in world units, so Square(20, 80, 80, 20) covers
        /// pixel columns 20 to 80 and rows 20 to 80.
        /// </summary>
        private static Feature Square(double left, double top, double right, double bottom)
        {
            return new Feature(new RectangleShape(left, top, right, bottom));
        }

        /// <summary>
        /// Gives the feature one column value, which TextStyle and ClassBreakStyle look up by
        /// column name.
        /// </summary>
        private static Feature Labeled(BaseShape shape, string column, string value)
        {
            Feature feature = new Feature(shape);
            feature.ColumnValues.Add(column, value);
            return feature;
        }

        /// <summary>
        /// Compares ARGB values because Color.Equals also compares the known-color state. Color.Red
        /// is a known color and a GetPixel result never is, so Equals would fail even when the
        /// channels match.
        /// </summary>
        private static bool Is(Color expected, Color actual)
        {
            return expected.ToArgb() == actual.ToArgb();
        }

        /// <summary>
        /// The columns that have a pixel darker than mid gray, the ink of black text.
        /// </summary>
        private static List<int> InkColumns(Bitmap bitmap)
        {
            // Columns are scanned in order from left to right, so the list is ascending: the first
            // entry is the leftmost inked column and the last entry is the rightmost.
            List<int> columns = new List<int>();
            for (int x = 0; x < bitmap.Width; x++)
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    Color pixel = bitmap.GetPixel(x, y);
                    // The alpha test rules out the transparent background, whose red channel is
                    // also 0.
                    if (pixel.A > 128 && pixel.R < 128)
                    {
                        columns.Add(x);
                        // Stops at the first dark pixel so that each column is added at most once.
                        break;
                    }
                }
            }
            return columns;
        }

        [Fact]
        public void AreaStyleFillsAPolygonAndOutlinesIt()
        {
            // A blue pen 3 pixels wide and a red solid fill.
            AreaStyle style = new AreaStyle(new GeoPen(GeoColor.FromArgb(255, 0, 0, 255), 3), new GeoSolidBrush(GeoColor.StandardColors.Red));
            using (Bitmap bitmap = Draw(canvas => Draw(style, canvas, Square(20, 80, 80, 20))))
            {
                Assert.True(Is(Color.Red, bitmap.GetPixel(50, 50)));
                // Pixel column 20 lies on the square's left edge, where the outline is centered.
                Assert.True(Is(Color.Blue, bitmap.GetPixel(20, 50)));
                // Pixel row 80 is world y 20, the bottom edge.
                Assert.True(Is(Color.Blue, bitmap.GetPixel(50, 80)));
                // Pixel (5, 5) lies outside the square, so it stays transparent.
                Assert.Equal(0, bitmap.GetPixel(5, 5).A);
            }
        }

        [Fact]
        public void AreaStyleFillsWithItsCustomHatchOrGradientBrush()
        {
            // The test samples only pixel rows 10 to 89 in column 50, which is 80 rows away from
            // the outline at the canvas edges. Every sampled row must be either red or white, with
            // at least one of each.
            AreaStyle hatch = AreaStyles.CreateHatchStyle(GeoHatchStyle.Horizontal, GeoColor.StandardColors.Red, GeoColor.StandardColors.White, GeoColor.StandardColors.Black, 1, LineDashStyle.Solid, 0, 0);
            using (Bitmap bitmap = Draw(canvas => Draw(hatch, canvas, Square(0, 100, 100, 0))))
            {
                int redRows = 0;
                int whiteRows = 0;
                for (int y = 10; y < 90; y++)
                {
                    if (Is(Color.Red, bitmap.GetPixel(50, y))) redRows++;
                    if (Is(Color.White, bitmap.GetPixel(50, y))) whiteRows++;
                }
                Assert.True(redRows > 0 && whiteRows > 0 && redRows + whiteRows == 80);
            }

            // The gradient runs from the start color at the top to the end color at the bottom.
            AreaStyle gradient = new AreaStyle();
            // Pixel row 2 must be near black and row 97 near white.
            gradient.Advanced.FillCustomBrush = new GeoLinearGradientBrush(GeoColor.StandardColors.Black, GeoColor.StandardColors.White, GeoLinearGradientDirection.TopToBottom);
            using (Bitmap bitmap = Draw(canvas => Draw(gradient, canvas, Square(0, 100, 100, 0))))
            {
                Assert.True(bitmap.GetPixel(50, 2).R < 30);
                Assert.True(bitmap.GetPixel(50, 97).R > 225);
                // The same red value at both ends of row 50 shows that the gradient changes only
                // vertically.
                Assert.Equal(bitmap.GetPixel(5, 50).R, bitmap.GetPixel(95, 50).R);
            }
        }

        [Fact]
        public void PresetRoadDrawsItsCasingUnderTheFillOfEveryRoad()
        {
            // Features are drawn as two crossing roads: one horizontal along pixel row 50 and one
            // vertical along pixel column 50.
            LineStyle road = LineStyles.LocalRoad1;
            Feature across = new Feature(new LineShape(new[] { new Vertex(10, 50), new Vertex(90, 50) }));
            Feature down = new Feature(new LineShape(new[] { new Vertex(50, 90), new Vertex(50, 10) }));
            using (Bitmap bitmap = Draw(canvas => Draw(road, canvas, across, down)))
            {
                // White 9.2 pixels wide inside a dark gray casing 12.2 wide.
                Assert.True(Is(Color.White, bitmap.GetPixel(30, 50)));
                // Pixel row 44 is 6 pixels from the road's center. That is inside the casing's
                // half-width of 6.1 but outside the fill's half-width of 4.6.
                Color casing = bitmap.GetPixel(30, 44);
                // R equal to B with R below 190 means a gray darker than the white fill.
                Assert.True(casing.A > 100 && casing.R == casing.B && casing.R < 190);
                // Pixel row 40 is 10 pixels from the center, beyond the casing, so it stays
                // transparent.
                Assert.Equal(0, bitmap.GetPixel(30, 40).A);
                // The second road's casing, drawn later, still lies under the first road's fill.
                Assert.True(Is(Color.White, bitmap.GetPixel(44, 50)));
                Assert.True(Is(Color.White, bitmap.GetPixel(50, 44)));
            }
        }

        [Theory]
        [InlineData(PointSymbolType.Circle)]
        [InlineData(PointSymbolType.Square)]
        [InlineData(PointSymbolType.Triangle)]
        [InlineData(PointSymbolType.Cross)]
        [InlineData(PointSymbolType.Diamond)]
        [InlineData(PointSymbolType.Diamond2)]
        [InlineData(PointSymbolType.Star)]
        [InlineData(PointSymbolType.Star2)]
        public void PointStyleDrawsEachSymbolTypeOnThePoint(PointSymbolType symbolType)
        {
            // A symbol 20 pixels across at world (40, 60), which is pixel (40, 40). Its half-size
            // of 10 keeps it away from the two sample pixels 20 pixels away.
            PointStyle style = new PointStyle(symbolType, new GeoSolidBrush(GeoColor.StandardColors.Red), new GeoPen(GeoColor.FromArgb(255, 0, 0, 255), 1), 20);
            using (Bitmap bitmap = Draw(canvas => Draw(style, canvas, new Feature(40, 60))))
            {
                // The center must be filled red for every symbol type, the cross included.
                Assert.True(Is(Color.Red, bitmap.GetPixel(40, 40)));
                Assert.Equal(0, bitmap.GetPixel(40, 60).A);
                Assert.Equal(0, bitmap.GetPixel(60, 40).A);
            }
        }

        [Fact]
        public void PointStyleDrawsABitmapOrACharacterOnThePoint()
        {
            // Builds a 6 x 6 all-red PNG in memory to use as the point's image.
            MemoryStream stream = new MemoryStream();
            using (Bitmap red = new Bitmap(6, 6))
            {
                using (Graphics graphics = Graphics.FromImage(red)) graphics.Clear(Color.Red);
                red.Save(stream, ImageFormat.Png);
            }
            PointStyle image = new PointStyle(new GeoImage(stream));
            using (Bitmap bitmap = Draw(canvas => Draw(image, canvas, new Feature(40, 60))))
            {
                // Pixel (38, 41) lies within 3 pixels of the point's pixel (40, 40) and is covered
                // by the red image. Pixel (44, 40) is 4 pixels to the right, outside it.
                Assert.True(Is(Color.Red, bitmap.GetPixel(38, 41)));
                Assert.Equal(0, bitmap.GetPixel(44, 40).A);
            }

            PointStyle character = new PointStyle(new GeoFont("Arial", 30, DrawingFontStyles.Bold), 'H', new GeoSolidBrush(GeoColor.StandardColors.Black));
            using (Bitmap bitmap = Draw(canvas => Draw(character, canvas, new Feature(40, 60))))
            {
                List<int> ink = InkColumns(bitmap);
                Assert.NotEmpty(ink);
                // The midpoint between the first and last inked columns must fall within 5 pixels
                // of column 40, so the glyph is centered on the point.
                Assert.InRange((ink[0] + ink[ink.Count - 1]) / 2.0, 35, 45);
            }
        }

        [Fact]
        public void TextStyleLabelsEachDistinctTextOnceAndOffsetsMoveTheLabels()
        {
            TextStyle style = new TextStyle("label", new GeoFont("Arial", 8), new GeoSolidBrush(GeoColor.StandardColors.Black));
            // With this rule, a text that has already been placed is not placed again.
            style.DuplicateRule = LabelDuplicateRule.NoDuplicateLabels;
            Collection<SimpleCandidate> labels = new Collection<SimpleCandidate>();
            Feature[] features =
            {
                Labeled(new PointShape(20, 80), "label", "P1"),
                Labeled(new PointShape(80, 20), "label", "P1"),
                Labeled(new PointShape(20, 20), "label", "P2"),
            };
            using (Bitmap bitmap = Draw(canvas => style.Draw(features, canvas, labels, labels)))
            {
                // Labels are collected in feature order. The second "P1", at pixel (80, 80), is
                // dropped.
                Assert.Equal(new[] { "P1", "P2" }, new[] { labels[0].OriginalText, labels[1].OriginalText });
                Assert.Equal(2, labels.Count);
                // No ink right of column 60 confirms that the dropped label was not drawn either.
                Assert.DoesNotContain(InkColumns(bitmap), x => x > 60);
            }

            Feature single = Labeled(new PointShape(30, 50), "label", "P1");
            List<int> before;
            // The shared style's offset is set inside each lambda, before drawing. Fresh label
            // collections stop the single "P1" from being dropped as a duplicate.
            using (Bitmap bitmap = Draw(canvas => { style.XOffsetInPixel = 0; Draw(style, canvas, single); }))
                before = InkColumns(bitmap);
            using (Bitmap bitmap = Draw(canvas => { style.XOffsetInPixel = 30; Draw(style, canvas, single); }))
            {
                List<int> after = InkColumns(bitmap);
                // Both the left and right ink edges must move 30 pixels, with 1 pixel of slack for
                // antialiasing.
                Assert.InRange(after[0], before[0] + 29, before[0] + 31);
                Assert.InRange(after[after.Count - 1], before[before.Count - 1] + 29, before[before.Count - 1] + 31);
            }
        }

        [Fact]
        public void OverlappingLabelsAreLeftOutOrMovedAndDuplicatesKeptOnePerQuadrant()
        {
            TextStyle style = new TextStyle("label", new GeoFont("Arial", 8), new GeoSolidBrush(GeoColor.StandardColors.Black));
            Feature first = Labeled(new PointShape(50, 50), "label", "AAA");
            // One pixel right of the first point, so the two label boxes overlap.
            Feature second = Labeled(new PointShape(51, 50), "label", "BBB");
            Func<Collection<SimpleCandidate>> drawBoth = () =>
            {
                Collection<SimpleCandidate> labels = new Collection<SimpleCandidate>();
                // Only the placed labels matter, so the bitmap is disposed at once. Each call
                // starts a new collection.
                Draw(canvas => style.Draw(new[] { first, second }, canvas, labels, labels)).Dispose();
                return labels;
            };

            // Under the default rules the overlapping second label is left out.
            Assert.Single(drawBoth());

            style.BestPlacement = true;
            Collection<SimpleCandidate> placed = drawBoth();
            Assert.Equal(2, placed.Count);
            // With best placement both labels are kept, the second moved so that the screen bounds
            // do not intersect.
            Assert.False(placed[0].GetScreenBounds().Value.IntersectsWith(placed[1].GetScreenBounds().Value));

            style.BestPlacement = false;
            style.OverlappingRule = LabelOverlappingRule.AllowOverlapping;
            Assert.Equal(2, drawBoth().Count);

            // The default rule keeps one label of a text in each quarter of the canvas.
            Collection<SimpleCandidate> quadrants = new Collection<SimpleCandidate>();
            // The first two points fall in the canvas's upper-left quarter and the third in the
            // lower-right quarter. At this point the style still allows overlapping and has best
            // placement off.
            Feature[] same = { Labeled(new PointShape(20, 80), "label", "A"), Labeled(new PointShape(30, 70), "label", "A"), Labeled(new PointShape(80, 20), "label", "A") };
            Draw(canvas => style.Draw(same, canvas, quadrants, quadrants)).Dispose();
            Assert.Equal(2, quadrants.Count);
        }

        [Fact]
        public void LineLabelLongerThanItsLineIsLeftOut()
        {
            TextStyle style = new TextStyle("name", new GeoFont("Arial", 10), new GeoSolidBrush(GeoColor.StandardColors.Black));
            Collection<SimpleCandidate> labels = new Collection<SimpleCandidate>();
            Feature longLine = Labeled(new LineShape(new[] { new Vertex(10, 50), new Vertex(90, 50) }), "name", "Main");
            // This line is 5 units long, which is 5 pixels, shorter than the text "Side" at size
            // 10.
            Feature shortLine = Labeled(new LineShape(new[] { new Vertex(10, 20), new Vertex(15, 20) }), "name", "Side");
            Draw(canvas => style.Draw(new[] { longLine, shortLine }, canvas, labels, labels)).Dispose();
            Assert.Equal("Main", Assert.Single(labels).OriginalText);
        }

        [Fact]
        public void StylesDrawNothingForNoFeaturesAndNeedADrawingCanvas()
        {
            GdiPlusGeoCanvas canvas = new GdiPlusGeoCanvas();
            using (Bitmap bitmap = new Bitmap(10, 10))
            {
                // The 10 x 10 bitmap still shows the whole 0..100 world.
                canvas.BeginDrawing(bitmap, world, GeographyUnit.Meter);
                Draw(new AreaStyle(new GeoSolidBrush(GeoColor.StandardColors.Red)), canvas);
                Draw(LineStyles.Highway1, canvas);
                canvas.EndDrawing();
                // Drawing styles with no features leaves even the center pixel transparent.
                Assert.Equal(0, bitmap.GetPixel(5, 5).A);
            }
            // The canvas's drawing has already ended, so the style's draw throws.
            Assert.Throws<InvalidOperationException>(() => Draw(new PointStyle(), canvas, new Feature(1, 1)));
        }

        [Fact]
        public void ClassBreakStylePicksTheBreakByTheColumnValue()
        {
            ClassBreakStyle style = new ClassBreakStyle("population");
            // Two breaks, at 0 and at 100. Each feature takes the style of the break its
            // population value falls under.
            style.ClassBreaks.Add(new ClassBreak(0, new AreaStyle(new GeoSolidBrush(GeoColor.StandardColors.Red))));
            style.ClassBreaks.Add(new ClassBreak(100, new AreaStyle(new GeoSolidBrush(GeoColor.FromArgb(255, 0, 0, 255)))));
            Feature[] features =
            {
                Labeled(new RectangleShape(0, 100, 30, 70), "population", "50"),
                Labeled(new RectangleShape(35, 100, 65, 70), "population", "100"),
                Labeled(new RectangleShape(70, 100, 100, 70), "population", "-5"),
            };
            // Pixel row 15 is world y 85, inside all three rectangles. Columns 15, 50 and 85
            // sample the 50, 100 and -5 features.
            using (Bitmap bitmap = Draw(canvas => style.Draw(features, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>())))
            {
                Assert.True(Is(Color.Red, bitmap.GetPixel(15, 15)));
                Assert.True(Is(Color.Blue, bitmap.GetPixel(50, 15)));
                // -5 is below the lowest break, so that feature is not drawn at all.
                Assert.Equal(0, bitmap.GetPixel(85, 15).A);
            }

            // With the break value excluded, 100 no longer belongs to the break at 100 and falls
            // back to the break at 0, which is red.
            style.BreakValueInclusion = BreakValueInclusion.ExcludeValue;
            using (Bitmap bitmap = Draw(canvas => style.Draw(features, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>())))
                Assert.True(Is(Color.Red, bitmap.GetPixel(50, 15)));
        }

        [Fact]
        public void CanvasDrawsIntoAGeoImageAndPageCanvasDrawsIntoItsFrame()
        {
            GeoImage image = new GeoImage(100, 100);
            GdiPlusGeoCanvas canvas = new GdiPlusGeoCanvas();
            canvas.BeginDrawing(image, world, GeographyUnit.Meter);
            // A frame 40 wide and 20 high whose upper left corner is at (50, 50) on the page.
            PageGeoCanvas page = new PageGeoCanvas(new RectangleShape(0, 20, 40, 0), new RectangleShape(50, 50, 90, 30));
            // A world 20 wide and 10 high drawn into the 40 x 20 frame, at 2 pixels per unit.
            page.BeginDrawing(canvas, new RectangleShape(1000, 1010, 1020, 1000), GeographyUnit.Meter);
            // Covers the frame's left half: world x 1000 to 1010 maps to pixel columns 50 to 70
            // and rows 50 to 70.
            page.DrawArea(new RectangleShape(1000, 1010, 1010, 1000), new GeoSolidBrush(GeoColor.StandardColors.Red), DrawingLevel.LevelOne);
            // The page canvas ends before the canvas it draws into.
            page.EndDrawing();
            canvas.EndDrawing();

            using (Bitmap bitmap = new Bitmap(image.GetImageStream(canvas)))
            {
                Assert.True(Is(Color.Red, bitmap.GetPixel(60, 60)));
                // Column 75 is in the frame's undrawn right half and column 45 is left of the
                // frame, so both stay transparent.
                Assert.Equal(0, bitmap.GetPixel(75, 60).A);
                Assert.Equal(0, bitmap.GetPixel(45, 60).A);
            }
        }
    }
}
