using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Builds common area styles. Each call returns a new style.
    /// </summary>
    public static class AreaStyles
    {
        /// <summary>
        /// An area style that fills with a color and outlines with a solid pen.
        /// </summary>
        public static AreaStyle CreateSimpleAreaStyle(GeoColor fillColor, GeoColor outlineColor, int outlineWidth)
        {
            return new AreaStyle(new GeoPen(outlineColor, outlineWidth), new GeoSolidBrush(fillColor));
        }

        /// <summary>
        /// An area style that fills with a hatch pattern and outlines with a pen, drawn moved by the
        /// offsets in pixels.
        /// </summary>
        public static AreaStyle CreateHatchStyle(GeoHatchStyle hatchStyle, GeoColor foregroundColor, GeoColor backgroundColor, GeoColor outlineColor, int outlineWidth, LineDashStyle outlineDashStyle, float xOffsetInPixel, float yOffsetInPixel)
        {
            GeoPen outlinePen = new GeoPen(outlineColor, outlineWidth);
            outlinePen.DashStyle = outlineDashStyle;
            AreaStyle areaStyle = new AreaStyle(outlinePen);
            areaStyle.Advanced.FillCustomBrush = new GeoHatchBrush(hatchStyle, foregroundColor, backgroundColor);
            areaStyle.XOffsetInPixel = xOffsetInPixel;
            areaStyle.YOffsetInPixel = yOffsetInPixel;
            return areaStyle;
        }
    }
}
