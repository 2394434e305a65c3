using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class DrawingPrimitiveTests
    {
        private static Bitmap Fill(Brush brush, int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (brush)
            {
                graphics.FillRectangle(brush, 0, 0, width, height);
            }
            return bitmap;
        }

        [Fact]
        public void ColorsConvertToGdiPlusWithAllFourComponents()
        {
            Color color = GdiPlusDrawingConverter.GetGdiPlusColorFromGeoColor(GeoColor.FromArgb(128, 255, 192, 203));
            Assert.Equal(Color.FromArgb(128, 255, 192, 203).ToArgb(), color.ToArgb());

            Assert.Equal(GeoColor.FromArgb(255, 128, 128, 128), GeoColor.FromHtml("#808080"));
            Assert.Equal(GeoColor.FromArgb(255, 0x33, 0x33, 0x33), GeoColor.FromHtml("#333"));
            Assert.Equal(GeoColor.StandardColors.Maroon, GeoColor.FromHtml("maroon"));
            Assert.Throws<ArgumentOutOfRangeException>(() => GeoColor.FromArgb(256, 0, 0, 0));
        }

        [Fact]
        public void PalettesGiveTheirFixedValues()
        {
            Assert.Equal(GeoColor.FromArgb(255, 169, 169, 169), GeoColor.StandardColors.DarkGray);
            Assert.Equal(0, GeoColor.StandardColors.Transparent.AlphaComponent);
            Assert.Equal(GeoColor.FromArgb(0, 0, 0, 0), GeoColor.SimpleColors.Transparent);
            // Equality is by components only, so the palette name does not count.
            Assert.Equal(GeoColor.SimpleColors.Black, GeoColor.StandardColors.Black);
            Assert.Equal("darkgray", GeoColor.StandardColors.DarkGray.ToString());
        }

        [Fact]
        public void SolidBrushFillsWithItsColorAndDefaultsToTransparent()
        {
            using (Bitmap bitmap = Fill(GdiPlusDrawingConverter.GetGdiPlusBrushFromGeoSolidBrush(new GeoSolidBrush(GeoColor.StandardColors.Red)), 4, 4))
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(2, 2).ToArgb());
            using (Bitmap bitmap = Fill(GdiPlusDrawingConverter.GetGdiPlusBrushFromGeoSolidBrush(new GeoSolidBrush()), 4, 4))
                Assert.Equal(0, bitmap.GetPixel(2, 2).A);
        }

        [Fact]
        public void HatchBrushDrawsItsPatternInBothColors()
        {
            GeoHatchBrush brush = new GeoHatchBrush(GeoHatchStyle.Horizontal, GeoColor.StandardColors.Red, GeoColor.StandardColors.White);
            using (Bitmap bitmap = Fill(GdiPlusDrawingConverter.GetGdiBrushFromGeoHatchBrush(brush), 8, 8))
            {
                // A horizontal hatch makes whole rows of one color: some red, the rest white.
                int redRows = 0;
                for (int y = 0; y < 8; y++)
                {
                    int row = bitmap.GetPixel(0, y).ToArgb();
                    Assert.Equal(row, bitmap.GetPixel(7, y).ToArgb());
                    Assert.True(row == Color.Red.ToArgb() || row == Color.White.ToArgb());
                    if (row == Color.Red.ToArgb()) redRows++;
                }
                Assert.InRange(redRows, 1, 7);
            }
        }

        [Fact]
        public void HatchStylesWithoutAGdiPlusTwinMapByName()
        {
            Func<GeoHatchStyle, HatchStyle> convert = style =>
            {
                using (HatchBrush gdiBrush = (HatchBrush)GdiPlusDrawingConverter.GetGdiBrushFromGeoHatchBrush(new GeoHatchBrush(style, GeoColor.StandardColors.Red)))
                {
                    // The two-color constructor fills in a black background.
                    Assert.Equal(Color.Black.ToArgb(), gdiBrush.BackgroundColor.ToArgb());
                    return gdiBrush.HatchStyle;
                }
            };
            Assert.Equal(HatchStyle.Cross, convert(GeoHatchStyle.LargeGrid));
            Assert.Equal(HatchStyle.Horizontal, convert(GeoHatchStyle.Min));
            Assert.Equal(HatchStyle.Cross, convert(GeoHatchStyle.Max));
            Assert.Equal(HatchStyle.SolidDiamond, convert(GeoHatchStyle.SolidDiamond));
            Assert.Null(GdiPlusDrawingConverter.GetGdiBrushFromGeoHatchBrush(null));
        }

        [Fact]
        public void LinearGradientRunsFromStartToEndColor()
        {
            GeoLinearGradientBrush brush = new GeoLinearGradientBrush(GeoColor.StandardColors.Black, GeoColor.StandardColors.White, GeoLinearGradientDirection.LeftToRight);
            using (Bitmap bitmap = Fill(GdiPlusDrawingConverter.GetGdiBrushFromGeoLinearGradientBrush(brush, new RectangleF(0, 0, 100, 10)), 100, 10))
            {
                Assert.True(bitmap.GetPixel(1, 5).R < 20);
                Assert.True(bitmap.GetPixel(98, 5).R > 235);
                Assert.InRange(bitmap.GetPixel(50, 5).R, 100, 155);
            }
        }

        [Fact]
        public void PenAndFontEnumsMapToGdiPlusByName()
        {
            Assert.Equal(LineCap.Round, GdiPlusDrawingConverter.GetLineCapFromDrawingLineCap(DrawingLineCap.Round));
            Assert.Equal(LineCap.ArrowAnchor, GdiPlusDrawingConverter.GetLineCapFromDrawingLineCap(DrawingLineCap.ArrowAnchor));
            Assert.Equal(LineJoin.Bevel, GdiPlusDrawingConverter.GetLineJoinFromDrawingLingJoin(DrawingLineJoin.Bevel));
            Assert.Equal(DashCap.Triangle, GdiPlusDrawingConverter.GetDashCapFromGeoDashCap(GeoDashCap.Triangle));
            Assert.Equal(FontStyle.Bold | FontStyle.Italic, GdiPlusDrawingConverter.GetFontStyleFromDrawingFontStyle(DrawingFontStyles.Bold | DrawingFontStyles.Italic));
            Assert.Equal(FontStyle.Regular, GdiPlusDrawingConverter.GetFontStyleFromDrawingFontStyle(new GeoFont("Arial", 9).Style));
        }

        [Fact]
        public void ImageReadsItsStreamFromTheStartAndSurvivesABrushClone()
        {
            MemoryStream stream = new MemoryStream();
            using (Bitmap bitmap = new Bitmap(7, 3))
            {
                bitmap.Save(stream, ImageFormat.Png);
            }
            // The stream is left at its end, as callers do after Save.
            GeoImage image = new GeoImage(stream);
            Assert.Equal(7, image.GetWidth());
            Assert.Equal(3, image.GetHeight());

            GeoTextureBrush clone = (GeoTextureBrush)new GeoTextureBrush(image).CloneDeep();
            image.Close();
            Assert.Equal(7, clone.GeoImage.GetWidth());
            Assert.Equal(0, image.GetWidth());
        }

        [Fact]
        public void BlankImageIsTransparentAtItsSize()
        {
            GeoImage image = new GeoImage(5, 4);
            Assert.Equal(5, image.GetWidth());
            using (Bitmap bitmap = new Bitmap(image.GetImageStream()))
            {
                Assert.Equal(4, bitmap.Height);
                Assert.Equal(0, bitmap.GetPixel(2, 2).A);
            }
            Assert.Equal(0, new GeoImage(0, 0).GetWidth());
        }
    }
}
