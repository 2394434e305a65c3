/*
 * Converts the library's own drawing enumerations, colors and brush descriptions into their
 * System.Drawing (GDI+) equivalents. Each enum mapper switches on its input and throws
 * ArgumentOutOfRangeException for any value it does not list, so a new member added to one of the
 * source enumerations fails at drawing time until a case is added here. The brush builders are
 * built from these helpers: every color goes through GetGdiPlusColorFromGeoColor, the gradient
 * brush also maps its wrap mode, and the hatch brush maps its pattern through the private
 * hatch-style lookup. Each returned brush is a new GDI+ object, and because Brush is disposable
 * the caller is responsible for disposing it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DalreNia.CalteTo.Core
{
    internal static class GdiPlusDrawingConverter
    {
        /// <summary>
        /// Maps each line cap to the GDI+ cap with the same name, one to one.
        /// </summary>
        internal static LineCap GetLineCapFromDrawingLineCap(DrawingLineCap lineCap)
        {
            // This starting value is overwritten by every listed case, and the default case
            // throws, so the method never returns an unmapped value.
            LineCap gdiLineCap = System.Drawing.Drawing2D.LineCap.Round;

            switch (lineCap)
            {
                case DrawingLineCap.Round:
                    gdiLineCap = System.Drawing.Drawing2D.LineCap.Round;
                    break;
                case DrawingLineCap.AnchorMask:
                    gdiLineCap = System.Drawing.Drawing2D.LineCap.AnchorMask;
                    break;
                case DrawingLineCap.ArrowAnchor:
                    gdiLineCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;
                    break;
                case DrawingLineCap.Custom:
                    gdiLineCap = System.Drawing.Drawing2D.LineCap.Custom;
                    break;
                case DrawingLineCap.DiamondAnchor:
                    gdiLineCap = System.Drawing.Drawing2D.LineCap.DiamondAnchor;
                    break;
                case DrawingLineCap.Flat:
                    gdiLineCap = System.Drawing.Drawing2D.LineCap.Flat;
                    break;
                case DrawingLineCap.NoAnchor:
                    gdiLineCap = System.Drawing.Drawing2D.LineCap.NoAnchor;
                    break;
                case DrawingLineCap.RoundAnchor:
                    gdiLineCap = System.Drawing.Drawing2D.LineCap.RoundAnchor;
                    break;
                case DrawingLineCap.Square:
                    gdiLineCap = System.Drawing.Drawing2D.LineCap.Square;
                    break;
                case DrawingLineCap.SquareAnchor:
                    gdiLineCap = System.Drawing.Drawing2D.LineCap.SquareAnchor;
                    break;
                case DrawingLineCap.Triangle:
                    gdiLineCap = System.Drawing.Drawing2D.LineCap.Triangle;
                    break;
                default:
                    // This is reached for integers cast to the enum that match none of the cases
                    // above, for example (DrawingLineCap)999.
                    throw new ArgumentOutOfRangeException("lineCap", ExceptionDescription.EnumerationOutOfRange);
            }

            return gdiLineCap;
        }

        /// <summary>
        /// Maps the four join kinds name for name. An unlisted value throws the same exception as
        /// the cap mapper.
        /// </summary>
        internal static LineJoin GetLineJoinFromDrawingLingJoin(DrawingLineJoin lineJoin)
        {
            LineJoin gdiLineJoin = System.Drawing.Drawing2D.LineJoin.Miter;
            switch (lineJoin)
            {
                case DrawingLineJoin.Bevel:
                    gdiLineJoin = System.Drawing.Drawing2D.LineJoin.Bevel;
                    break;
                case DrawingLineJoin.Miter:
                    gdiLineJoin = System.Drawing.Drawing2D.LineJoin.Miter;
                    break;
                case DrawingLineJoin.MiterClipped:
                    gdiLineJoin = System.Drawing.Drawing2D.LineJoin.MiterClipped;
                    break;
                case DrawingLineJoin.Round:
                    gdiLineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("lineJoin", ExceptionDescription.EnumerationOutOfRange);
            }

            return gdiLineJoin;
        }

        /// <summary>
        /// Only three dash caps are mapped; any other value throws.
        /// </summary>
        internal static DashCap GetDashCapFromGeoDashCap(GeoDashCap dashCap)
        {
            DashCap gdiDashCap = System.Drawing.Drawing2D.DashCap.Flat;
            switch (dashCap)
            {
                case GeoDashCap.Flat:
                    gdiDashCap = System.Drawing.Drawing2D.DashCap.Flat;
                    break;
                case GeoDashCap.Round:
                    gdiDashCap = System.Drawing.Drawing2D.DashCap.Round;
                    break;
                case GeoDashCap.Triangle:
                    gdiDashCap = System.Drawing.Drawing2D.DashCap.Triangle;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("dashCap", ExceptionDescription.EnumerationOutOfRange);
            }

            return gdiDashCap;
        }

        /// <summary>
        /// Color.FromArgb takes alpha, red, green and blue in that order and throws
        /// ArgumentException if any of them falls outside 0 to 255. For example, alpha 255, red 0,
        /// green 128, blue 255 gives an opaque blue-green.
        /// </summary>
        internal static Color GetGdiPlusColorFromGeoColor(GeoColor color)
        {
            return Color.FromArgb(
                (int)color.AlphaComponent,
                (int)color.RedComponent,
                (int)color.GreenComponent,
                (int)color.BlueComponent);
        }

        /// <summary>
        /// Maps the five tiling modes name for name.
        /// </summary>
        internal static WrapMode GetWrapModeFromGeoWrapMode(GeoWrapMode geoWrapMode)
        {
            WrapMode wrapMode = System.Drawing.Drawing2D.WrapMode.Tile;

            switch (geoWrapMode)
            {
                case GeoWrapMode.Clamp:
                    wrapMode = System.Drawing.Drawing2D.WrapMode.Clamp;
                    break;
                case GeoWrapMode.Tile:
                    wrapMode = System.Drawing.Drawing2D.WrapMode.Tile;
                    break;
                case GeoWrapMode.TileFlipX:
                    wrapMode = System.Drawing.Drawing2D.WrapMode.TileFlipX;
                    break;
                case GeoWrapMode.TileFlipXY:
                    wrapMode = System.Drawing.Drawing2D.WrapMode.TileFlipXY;
                    break;
                case GeoWrapMode.TileFlipY:
                    wrapMode = System.Drawing.Drawing2D.WrapMode.TileFlipY;
                    break;
                default:
                    // Unlike the other mappers, this exception carries only the parameter name and
                    // no description text.
                    throw new ArgumentOutOfRangeException("geoWrapMode");
            }

            return wrapMode;
        }

        /// <summary>
        /// Returns null for a null brush. The rectangle sets the area the gradient runs across, and
        /// the angle is passed to LinearGradientBrush, which measures it in degrees clockwise from
        /// the x-axis.
        /// </summary>
        internal static Brush GetGdiBrushFromGeoLinearGradientBrush(GeoLinearGradientBrush brush, RectangleF rectangle)
        {
            if (brush == null) return null;

            LinearGradientBrush gdiBrush = null;

            Color gdiStartColor = GetGdiPlusColorFromGeoColor(brush.StartColor);
            Color gdiEndColor = GetGdiPlusColorFromGeoColor(brush.EndColor);

            gdiBrush = new LinearGradientBrush(rectangle, gdiStartColor, gdiEndColor, brush.DirectionAngle);
            // The wrap mode sets how the gradient repeats when the filled area extends past the
            // rectangle.
            gdiBrush.WrapMode = GetWrapModeFromGeoWrapMode(brush.WrapMode);
            return gdiBrush;
        }

        /// <summary>
        /// There is no null check here, so the caller must pass a brush instance.
        /// </summary>
        internal static Brush GetGdiPlusBrushFromGeoSolidBrush(GeoSolidBrush brush)
        {
            Color color = GetGdiPlusColorFromGeoColor(brush.Color);
            return new SolidBrush(color);
        }

        /// <summary>
        /// Returns null for a null brush. Otherwise it builds a HatchBrush from the mapped pattern
        /// and the two converted colors.
        /// </summary>
        internal static Brush GetGdiBrushFromGeoHatchBrush(GeoHatchBrush brush)
        {
            if (brush == null) return null;

            Color foregroundColor = GetGdiPlusColorFromGeoColor(brush.ForegroundColor);
            Color backgroundColor = GetGdiPlusColorFromGeoColor(brush.BackgroundColor);
            HatchStyle hatchStyle = GetHatchStyleFromGeoHatchStyle(brush.HatchStyle);

            return new HatchBrush(hatchStyle, foregroundColor, backgroundColor);
        }

        /// <summary>
        /// Most members map to the GDI+ style with the same name. The only exceptions are LargeGrid
        /// and Max, which map to Cross, and Min, which maps to Horizontal. Because C# rejects
        /// duplicate case labels, Min, Max and Cross must each have an underlying value that
        /// differs from every other member listed here.
        /// </summary>
        private static HatchStyle GetHatchStyleFromGeoHatchStyle(GeoHatchStyle hatchStyle)
        {
            switch (hatchStyle)
            {
                case GeoHatchStyle.Horizontal:
                    return HatchStyle.Horizontal;

                case GeoHatchStyle.Vertical:
                    return HatchStyle.Vertical;

                case GeoHatchStyle.ForwardDiagonal:
                    return HatchStyle.ForwardDiagonal;

                case GeoHatchStyle.BackwardDiagonal:
                    return HatchStyle.BackwardDiagonal;

                // This is the one named pattern whose GDI+ counterpart has a different name.
                case GeoHatchStyle.LargeGrid:
                    return HatchStyle.Cross;

                case GeoHatchStyle.DiagonalCross:
                    return HatchStyle.DiagonalCross;

                case GeoHatchStyle.Percent05:
                    return HatchStyle.Percent05;

                case GeoHatchStyle.Percent10:
                    return HatchStyle.Percent10;

                case GeoHatchStyle.Percent20:
                    return HatchStyle.Percent20;

                case GeoHatchStyle.Percent25:
                    return HatchStyle.Percent25;

                case GeoHatchStyle.Percent30:
                    return HatchStyle.Percent30;

                case GeoHatchStyle.Percent40:
                    return HatchStyle.Percent40;

                case GeoHatchStyle.Percent50:
                    return HatchStyle.Percent50;

                case GeoHatchStyle.Percent60:
                    return HatchStyle.Percent60;

                case GeoHatchStyle.Percent70:
                    return HatchStyle.Percent70;

                case GeoHatchStyle.Percent75:
                    return HatchStyle.Percent75;

                case GeoHatchStyle.Percent80:
                    return HatchStyle.Percent80;

                case GeoHatchStyle.Percent90:
                    return HatchStyle.Percent90;

                case GeoHatchStyle.LightDownwardDiagonal:
                    return HatchStyle.LightDownwardDiagonal;

                case GeoHatchStyle.LightUpwardDiagonal:
                    return HatchStyle.LightUpwardDiagonal;

                case GeoHatchStyle.DarkDownwardDiagonal:
                    return HatchStyle.DarkDownwardDiagonal;

                case GeoHatchStyle.DarkUpwardDiagonal:
                    return HatchStyle.DarkUpwardDiagonal;

                case GeoHatchStyle.WideDownwardDiagonal:
                    return HatchStyle.WideDownwardDiagonal;

                case GeoHatchStyle.WideUpwardDiagonal:
                    return HatchStyle.WideUpwardDiagonal;

                case GeoHatchStyle.LightVertical:
                    return HatchStyle.LightVertical;

                case GeoHatchStyle.LightHorizontal:
                    return HatchStyle.LightHorizontal;

                case GeoHatchStyle.NarrowVertical:
                    return HatchStyle.NarrowVertical;

                case GeoHatchStyle.NarrowHorizontal:
                    return HatchStyle.NarrowHorizontal;

                case GeoHatchStyle.DarkVertical:
                    return HatchStyle.DarkVertical;

                case GeoHatchStyle.DarkHorizontal:
                    return HatchStyle.DarkHorizontal;

                case GeoHatchStyle.DashedDownwardDiagonal:
                    return HatchStyle.DashedDownwardDiagonal;

                case GeoHatchStyle.DashedUpwardDiagonal:
                    return HatchStyle.DashedUpwardDiagonal;

                case GeoHatchStyle.DashedHorizontal:
                    return HatchStyle.DashedHorizontal;

                case GeoHatchStyle.DashedVertical:
                    return HatchStyle.DashedVertical;

                case GeoHatchStyle.SmallConfetti:
                    return HatchStyle.SmallConfetti;

                case GeoHatchStyle.LargeConfetti:
                    return HatchStyle.LargeConfetti;

                case GeoHatchStyle.ZigZag:
                    return HatchStyle.ZigZag;

                case GeoHatchStyle.Wave:
                    return HatchStyle.Wave;

                case GeoHatchStyle.DiagonalBrick:
                    return HatchStyle.DiagonalBrick;

                case GeoHatchStyle.HorizontalBrick:
                    return HatchStyle.HorizontalBrick;

                case GeoHatchStyle.Weave:
                    return HatchStyle.Weave;

                case GeoHatchStyle.Plaid:
                    return HatchStyle.Plaid;

                case GeoHatchStyle.Divot:
                    return HatchStyle.Divot;

                case GeoHatchStyle.DottedGrid:
                    return HatchStyle.DottedGrid;

                case GeoHatchStyle.DottedDiamond:
                    return HatchStyle.DottedDiamond;

                case GeoHatchStyle.Shingle:
                    return HatchStyle.Shingle;

                case GeoHatchStyle.Trellis:
                    return HatchStyle.Trellis;

                case GeoHatchStyle.Sphere:
                    return HatchStyle.Sphere;

                case GeoHatchStyle.SmallGrid:
                    return HatchStyle.SmallGrid;

                case GeoHatchStyle.SmallCheckerBoard:
                    return HatchStyle.SmallCheckerBoard;

                case GeoHatchStyle.LargeCheckerBoard:
                    return HatchStyle.LargeCheckerBoard;

                case GeoHatchStyle.OutlinedDiamond:
                    return HatchStyle.OutlinedDiamond;

                case GeoHatchStyle.SolidDiamond:
                    return HatchStyle.SolidDiamond;

                // Min and Max are handled as ordinary members and give the Horizontal and Cross
                // patterns.
                case GeoHatchStyle.Min:
                    return HatchStyle.Horizontal;

                case GeoHatchStyle.Max:
                    return HatchStyle.Cross;

                case GeoHatchStyle.Cross:
                    return HatchStyle.Cross;

                default:
                    throw new ArgumentOutOfRangeException("hatchStyle", ExceptionDescription.EnumerationOutOfRange);
            }
        }

        /// <summary>
        /// Requires the style's integer value to be between 1 and 31. Zero, negative values and
        /// anything above 31 throw, so an empty style cannot be passed through here. Each of the
        /// four flags that is present is then ORed onto Regular. For example, Bold combined with
        /// Italic gives FontStyle.Bold | FontStyle.Italic.
        /// </summary>
        internal static FontStyle GetFontStyleFromDrawingFontStyle(DrawingFontStyles style)
        {
            // The method starts from Regular so that a value with none of the four tested flags
            // set still produces a valid GDI+ style.
            System.Drawing.FontStyle fontStype = System.Drawing.FontStyle.Regular;
            int drawingStyle = (int)style;
            if (drawingStyle < 1 || drawingStyle > 31)
            {
                throw new ArgumentOutOfRangeException("style", ExceptionDescription.EnumerationOutOfRange);
            }

            if ((style & DrawingFontStyles.Bold) != 0)
            { fontStype |= System.Drawing.FontStyle.Bold; }
            if ((style & DrawingFontStyles.Italic) != 0)
            { fontStype |= System.Drawing.FontStyle.Italic; }
            if ((style & DrawingFontStyles.Underline) != 0)
            { fontStype |= System.Drawing.FontStyle.Underline; }
            if ((style & DrawingFontStyles.Strikeout) != 0)
            { fontStype |= System.Drawing.FontStyle.Strikeout; }
            return fontStype;
        }
    }
}
