/*
 * Checks how the library's drawing types map to their GDI+ counterparts in System.Drawing: colours
 * keep all four components, hatch styles, caps, joins and font styles map by enum, and a null
 * hatch brush maps to null. It also checks parsing of HTML colours and that a deep-cloned texture
 * brush keeps its image after the original image is closed.
 */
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
        [Fact]
        public void ColorsConvertToGdiPlusWithAllFourComponents()
        {
            // The alpha of 128 must survive, not only the red, green and blue components.
            Color color = GdiPlusDrawingConverter.GetGdiPlusColorFromGeoColor(GeoColor.FromArgb(128, 255, 192, 203));
            Assert.Equal(Color.FromArgb(128, 255, 192, 203).ToArgb(), color.ToArgb());

            Assert.Equal(GeoColor.FromArgb(255, 128, 128, 128), GeoColor.FromHtml("#808080"));
            // A three-digit HTML colour doubles each digit, so #333 becomes 0x33 in each channel.
            Assert.Equal(GeoColor.FromArgb(255, 0x33, 0x33, 0x33), GeoColor.FromHtml("#333"));
            Assert.Equal(GeoColor.StandardColors.Maroon, GeoColor.FromHtml("maroon"));
            // 256 does not fit in a byte component, so it is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => GeoColor.FromArgb(256, 0, 0, 0));
        }

        [Fact]
        public void HatchStylesWithoutAGdiPlusTwinMapByName()
        {
            // Converts one style, checks the background, and disposes the GDI+ brush before
            // returning its style.
            Func<GeoHatchStyle, HatchStyle> convert = style =>
            {
                using (HatchBrush gdiBrush = (HatchBrush)GdiPlusDrawingConverter.GetGdiBrushFromGeoHatchBrush(new GeoHatchBrush(style, GeoColor.StandardColors.Red)))
                {
                    // The two-color constructor fills in a black background.
                    Assert.Equal(Color.Black.ToArgb(), gdiBrush.BackgroundColor.ToArgb());
                    return gdiBrush.HatchStyle;
                }
            };
            // In GDI+'s HatchStyle, LargeGrid and Max share the value of Cross and Min shares
            // Horizontal's, so these enum asserts compare equal values.
            Assert.Equal(HatchStyle.Cross, convert(GeoHatchStyle.LargeGrid));
            Assert.Equal(HatchStyle.Horizontal, convert(GeoHatchStyle.Min));
            Assert.Equal(HatchStyle.Cross, convert(GeoHatchStyle.Max));
            Assert.Equal(HatchStyle.SolidDiamond, convert(GeoHatchStyle.SolidDiamond));
            // A null brush converts to null rather than throwing.
            Assert.Null(GdiPlusDrawingConverter.GetGdiBrushFromGeoHatchBrush(null));
        }

        [Fact]
        public void PenAndFontEnumsMapToGdiPlusByName()
        {
            Assert.Equal(LineCap.Round, GdiPlusDrawingConverter.GetLineCapFromDrawingLineCap(DrawingLineCap.Round));
            Assert.Equal(LineCap.ArrowAnchor, GdiPlusDrawingConverter.GetLineCapFromDrawingLineCap(DrawingLineCap.ArrowAnchor));
            Assert.Equal(LineJoin.Bevel, GdiPlusDrawingConverter.GetLineJoinFromDrawingLingJoin(DrawingLineJoin.Bevel));
            Assert.Equal(DashCap.Triangle, GdiPlusDrawingConverter.GetDashCapFromGeoDashCap(GeoDashCap.Triangle));
            Assert.Equal(FontStyle.Bold | FontStyle.Italic, GdiPlusDrawingConverter.GetFontStyleFromDrawingFontStyle(DrawingFontStyles.Bold | DrawingFontStyles.Italic));
            // A font built with only a name and size has the style that maps to Regular.
            Assert.Equal(FontStyle.Regular, GdiPlusDrawingConverter.GetFontStyleFromDrawingFontStyle(new GeoFont("Arial", 9).Style));
        }

        [Fact]
        public void ImageSurvivesABrushCloneWhenTheOriginalCloses()
        {
            MemoryStream stream = new MemoryStream();
            using (Bitmap bitmap = new Bitmap(7, 3))
            {
                // The bitmap is saved as a 7 by 3 PNG into the stream that the GeoImage then
                // reads.
                bitmap.Save(stream, ImageFormat.Png);
            }
            GeoImage image = new GeoImage(stream);
            // CloneDeep copies the image, so closing the original leaves the clone at width 7
            // while the original reports 0.
            GeoTextureBrush clone = (GeoTextureBrush)new GeoTextureBrush(image).CloneDeep();
            image.Close();
            Assert.Equal(7, clone.GeoImage.GetWidth());
            Assert.Equal(0, image.GetWidth());
        }
    }
}
