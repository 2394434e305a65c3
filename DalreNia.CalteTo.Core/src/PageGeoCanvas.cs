using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A canvas for a frame on a printed page, such as a map or a legend. It draws onto another
    /// canvas (the page) that shows the page in its world coordinates; BeginDrawing takes that
    /// canvas. The frame's screen units are page units: Width and Height are the size of
    /// pageBoundingBox, and a screen point (x, y) of this canvas lies x to the right of and y below
    /// the upper left corner of drawingArea on the page. Sizes in screen units (pen widths, font
    /// sizes, symbol and image sizes, offsets) grow and shrink with the page canvas's zoom in the
    /// same way.
    /// </summary>
    public class PageGeoCanvas : GeoCanvas
    {
        private RectangleShape pageBoundingBox;
        private RectangleShape drawingArea;
        private GeoCanvas pageCanvas;

        /// <summary>
        /// Initializes a new instance of the PageGeoCanvas class.
        /// </summary>
        /// <param name="pageBoundingBox">The frame in its own page units, from (0, height) at its
        /// upper left to (width, 0).</param>
        /// <param name="drawingArea">Where the frame lies, in the world coordinates of the page
        /// canvas.</param>
        public PageGeoCanvas(RectangleShape pageBoundingBox, RectangleShape drawingArea)
        {
            Validators.CheckParameterIsNotNull(pageBoundingBox, "pageBoundingBox");
            Validators.CheckParameterIsNotNull(drawingArea, "drawingArea");
            this.pageBoundingBox = pageBoundingBox;
            this.drawingArea = drawingArea;
        }

        /// <summary>
        /// Gets whether the page canvas drawn on makes key colors transparent.
        /// </summary>
        public override bool HasKeyColor
        {
            get { return pageCanvas != null && pageCanvas.HasKeyColor; }
        }

        /// <summary>
        /// Gets the key colors of the page canvas drawn on, while drawing.
        /// </summary>
        public override Collection<GeoColor> KeyColors
        {
            get { return pageCanvas != null ? pageCanvas.KeyColors : base.KeyColors; }
        }

        protected override void BeginDrawingCore(object nativeImage, RectangleShape worldExtent, GeographyUnit drawingMapUnit)
        {
            GeoCanvas canvas = nativeImage as GeoCanvas;
            if (canvas == null)
            {
                throw new ArgumentException(ExceptionDescription.ParameterIsInvalid, "nativeImage");
            }
            Validators.CheckGeoCanvasIsInDrawing(canvas.IsDrawing);

            pageCanvas = canvas;
            Width = (float)pageBoundingBox.Width;
            Height = (float)pageBoundingBox.Height;
            Dpi = canvas.Dpi;
            DrawingQuality = canvas.DrawingQuality;
        }

        protected override void EndDrawingCore()
        {
            pageCanvas = null;
        }

        protected override void FlushCore()
        {
            pageCanvas.Flush();
        }

        protected override void ClearCore(GeoBrush fillBrush)
        {
            ScreenPointF[] frame = { ToPage(0, 0), ToPage(Width, 0), ToPage(Width, Height), ToPage(0, Height) };
            pageCanvas.DrawArea(new Collection<ScreenPointF[]> { frame }, null, fillBrush, DrawingLevel.LevelOne);
        }

        protected override void DrawAreaCore(IEnumerable<ScreenPointF[]> screenPoints, GeoPen outlinePen, GeoBrush fillBrush, DrawingLevel drawingLevel, float xOffset, float yOffset, PenBrushDrawingOrder penBrushDrawingOrder)
        {
            Collection<ScreenPointF[]> rings = new Collection<ScreenPointF[]>();
            foreach (ScreenPointF[] ring in screenPoints)
            {
                rings.Add(ToPage(ring));
            }
            float ratio = GetSizeRatio();
            pageCanvas.DrawArea(rings, ScalePen(outlinePen, ratio), fillBrush, drawingLevel, xOffset * ratio, yOffset * ratio, penBrushDrawingOrder);
        }

        protected override void DrawLineCore(IEnumerable<ScreenPointF> screenPoints, GeoPen linePen, DrawingLevel drawingLevel, float xOffset, float yOffset)
        {
            float ratio = GetSizeRatio();
            pageCanvas.DrawLine(ToPage(screenPoints), ScalePen(linePen, ratio), drawingLevel, xOffset * ratio, yOffset * ratio);
        }

        protected override void DrawEllipseCore(ScreenPointF screenPoint, float width, float height, GeoPen outlinePen, GeoBrush fillBrush, DrawingLevel drawingLevel, float xOffset, float yOffset, PenBrushDrawingOrder penBrushDrawingOrder)
        {
            float ratio = GetSizeRatio();
            pageCanvas.DrawEllipse(ToPage(screenPoint.X, screenPoint.Y), width * ratio, height * ratio, ScalePen(outlinePen, ratio), fillBrush, drawingLevel, xOffset * ratio, yOffset * ratio, penBrushDrawingOrder);
        }

        protected override void DrawTextCore(string text, GeoFont font, GeoBrush fillBrush, GeoPen haloPen, ScreenPointF screenPoint, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle)
        {
            float ratio = GetSizeRatio();
            ScreenPointF position = ToPage(screenPoint.X, screenPoint.Y);
            pageCanvas.DrawTextWithScreenCoordinate(text, ScaleFont(font, ratio), fillBrush, ScalePen(haloPen, ratio), position.X, position.Y, drawingLevel, xOffset * ratio, yOffset * ratio, rotateAngle);
        }

        protected override DrawingRectangleF MeasureTextCore(string text, GeoFont font)
        {
            float ratio = GetSizeRatio();
            DrawingRectangleF size = pageCanvas.MeasureText(text, ScaleFont(font, ratio));
            return new DrawingRectangleF(size.CenterX / ratio, size.CenterY / ratio, size.Width / ratio, size.Height / ratio);
        }

        protected override void DrawScreenImageCore(GeoImage image, float centerXInScreen, float centerYInScreen, float widthInScreen, float heightInScreen, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle)
        {
            float ratio = GetSizeRatio();
            ScreenPointF center = ToPage(centerXInScreen, centerYInScreen);
            pageCanvas.DrawScreenImage(image, center.X, center.Y, widthInScreen * ratio, heightInScreen * ratio, drawingLevel, xOffset * ratio, yOffset * ratio, rotateAngle);
        }

        protected override GeoImage ToGeoImageCore(object nativeImage)
        {
            return pageCanvas.ToGeoImage(nativeImage);
        }

        protected override object ToNativeImageCore(GeoImage image)
        {
            return pageCanvas.ToNativeImage(image);
        }

        protected internal override Stream GetStreamFromGeoImage(GeoImage image)
        {
            return pageCanvas != null ? pageCanvas.GetStreamFromGeoImage(image) : base.GetStreamFromGeoImage(image);
        }

        /// <summary>
        /// Page canvas pixels per screen unit of this canvas.
        /// </summary>
        private float GetSizeRatio()
        {
            return (float)(drawingArea.Width / Width * pageCanvas.Width / pageCanvas.CurrentWorldExtent.Width);
        }

        private ScreenPointF ToPage(float x, float y)
        {
            double worldX = drawingArea.UpperLeftPoint.X + x * drawingArea.Width / Width;
            double worldY = drawingArea.UpperLeftPoint.Y - y * drawingArea.Height / Height;
            return pageCanvas.ToScreenCoordinate(worldX, worldY);
        }

        private ScreenPointF[] ToPage(IEnumerable<ScreenPointF> points)
        {
            List<ScreenPointF> result = new List<ScreenPointF>();
            foreach (ScreenPointF point in points)
            {
                result.Add(ToPage(point.X, point.Y));
            }
            return result.ToArray();
        }

        private static GeoFont ScaleFont(GeoFont font, float ratio)
        {
            return new GeoFont(font.FontName, font.Size * ratio, font.Style);
        }

        private static GeoPen ScalePen(GeoPen pen, float ratio)
        {
            if (pen == null)
            {
                return null;
            }

            GeoPen scaled = new GeoPen(pen.Color, pen.Width * ratio);
            scaled.DashStyle = pen.DashStyle;
            foreach (float dash in pen.DashPattern)
            {
                scaled.DashPattern.Add(dash);
            }
            scaled.StartCap = pen.StartCap;
            scaled.EndCap = pen.EndCap;
            scaled.LineJoin = pen.LineJoin;
            scaled.DashCap = pen.DashCap;
            return scaled;
        }
    }
}
