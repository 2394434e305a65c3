using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The surface that layers and styles draw on. BeginDrawing takes an image of the canvas's
    /// own kind and the world extent it shows; the extent is widened on one axis to the image's
    /// width to height ratio and kept in CurrentWorldExtent. Drawing then goes through the Draw
    /// methods, in world coordinates or in screen pixels (x to the right, y down from the upper
    /// left), until EndDrawing. Each drawing call names a DrawingLevel: the levels are stacked
    /// LevelOne, LevelTwo, LevelThree, LevelFour and LabelLevel from the bottom up, so everything
    /// drawn on a level lies above everything on the levels below it, whatever the order of the
    /// calls. Flush puts the levels drawn so far onto the image; EndDrawing does too.
    /// </summary>
    public abstract class GeoCanvas
    {
        private const float standardDpi = 96;

        private RectangleShape currentWorldExtent;
        private float width;
        private float height;
        private GeographyUnit mapUnit;
        private float dpi;
        private DrawingQuality drawingQuality;
        private RectangleShape clippingArea;
        private bool isDrawing;
        private Collection<GeoColor> keyColors;

        /// <summary>
        /// Raised when drawing reports its progress.
        /// </summary>
        public event EventHandler<DrawingProgressChangedEventArgs> DrawingProgressChanged;

        /// <summary>
        /// Initializes a new instance of the GeoCanvas class at 96 dpi with the default drawing
        /// quality.
        /// </summary>
        protected GeoCanvas()
        {
            dpi = standardDpi;
            drawingQuality = DrawingQuality.Default;
            keyColors = new Collection<GeoColor>();
        }

        /// <summary>
        /// Gets the world extent shown on the canvas. It is the extent given to BeginDrawing,
        /// widened to the canvas's width to height ratio; callers may move it in place.
        /// </summary>
        public RectangleShape CurrentWorldExtent
        {
            get { return currentWorldExtent; }
        }

        /// <summary>
        /// Gets the width of the canvas in screen units (pixels for an image).
        /// </summary>
        public float Width
        {
            get { return width; }
            protected set { width = value; }
        }

        /// <summary>
        /// Gets the height of the canvas in screen units (pixels for an image).
        /// </summary>
        public float Height
        {
            get { return height; }
            protected set { height = value; }
        }

        /// <summary>
        /// Gets the unit of the world coordinates.
        /// </summary>
        public GeographyUnit MapUnit
        {
            get { return mapUnit; }
        }

        /// <summary>
        /// Gets or sets the screen resolution used for scales; 96 unless set.
        /// </summary>
        public float Dpi
        {
            get { return dpi; }
            set { dpi = value; }
        }

        /// <summary>
        /// Gets the scale of the current extent across the canvas width at Dpi.
        /// </summary>
        public double CurrentScale
        {
            get { return ExtentHelper.GetStandardDPIScale(currentWorldExtent, width, mapUnit, dpi); }
        }

        /// <summary>
        /// Gets or sets the quality of the drawing: HighSpeed draws without anti-aliasing.
        /// </summary>
        public DrawingQuality DrawingQuality
        {
            get { return drawingQuality; }
            set { drawingQuality = value; }
        }

        /// <summary>
        /// Gets or sets the world area outside of which nothing is drawn; null draws everywhere.
        /// </summary>
        public RectangleShape ClippingArea
        {
            get { return clippingArea; }
            set { clippingArea = value; }
        }

        /// <summary>
        /// Gets whether the canvas is between BeginDrawing and EndDrawing.
        /// </summary>
        public bool IsDrawing
        {
            get { return isDrawing; }
        }

        /// <summary>
        /// Gets whether the canvas makes the KeyColors of the images it draws transparent.
        /// </summary>
        public virtual bool HasKeyColor
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the colors that are drawn transparent in images when HasKeyColor is true.
        /// </summary>
        public virtual Collection<GeoColor> KeyColors
        {
            get { return keyColors; }
        }

        /// <summary>
        /// Starts drawing onto the image for the world extent.
        /// </summary>
        /// <param name="nativeImage">The image to draw on, of the kind the canvas draws on.</param>
        /// <param name="worldExtent">The world extent the image shows.</param>
        /// <param name="drawingMapUnit">The unit of the world coordinates.</param>
        public void BeginDrawing(object nativeImage, RectangleShape worldExtent, GeographyUnit drawingMapUnit)
        {
            Validators.CheckParameterIsNotNull(nativeImage, "nativeImage");
            Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");
            if (isDrawing)
            {
                throw new InvalidOperationException(ExceptionDescription.InvalidOperationExceptionError);
            }

            mapUnit = drawingMapUnit;
            BeginDrawingCore(nativeImage, worldExtent, drawingMapUnit);
            currentWorldExtent = ExtentHelper.GetDrawingExtent(worldExtent, width, height);
            isDrawing = true;
        }

        /// <summary>
        /// Takes the image, sets Width and Height from it and gets ready to draw.
        /// </summary>
        protected abstract void BeginDrawingCore(object nativeImage, RectangleShape worldExtent, GeographyUnit drawingMapUnit);

        /// <summary>
        /// Puts everything drawn onto the image and ends drawing.
        /// </summary>
        public void EndDrawing()
        {
            Validators.CheckGeoCanvasIsInDrawing(isDrawing);
            EndDrawingCore();
            isDrawing = false;
        }

        protected abstract void EndDrawingCore();

        /// <summary>
        /// Puts the levels drawn so far onto the image; later drawing lies above them.
        /// </summary>
        public void Flush()
        {
            Validators.CheckGeoCanvasIsInDrawing(isDrawing);
            FlushCore();
        }

        protected abstract void FlushCore();

        /// <summary>
        /// Drops everything drawn and fills the whole canvas with the brush.
        /// </summary>
        public void Clear(GeoBrush fillBrush)
        {
            Validators.CheckGeoCanvasIsInDrawing(isDrawing);
            Validators.CheckParameterIsNotNull(fillBrush, "fillBrush");
            ClearCore(fillBrush);
        }

        protected abstract void ClearCore(GeoBrush fillBrush);

        #region areas

        /// <summary>
        /// Fills a world rectangle with the brush.
        /// </summary>
        public void DrawArea(RectangleShape worldRectangle, GeoBrush fillBrush, DrawingLevel drawingLevel)
        {
            Validators.CheckParameterIsNotNull(worldRectangle, "worldRectangle");
            DrawArea(worldRectangle, null, fillBrush, drawingLevel, 0, 0, PenBrushDrawingOrder.BrushFirst);
        }

        /// <summary>
        /// Draws the area feature (a polygon or multipolygon).
        /// </summary>
        public void DrawArea(Feature feature, GeoPen outlinePen, GeoBrush fillBrush, DrawingLevel drawingLevel, float xOffset, float yOffset, PenBrushDrawingOrder penBrushDrawingOrder)
        {
            Validators.CheckParameterIsNotNull(feature, "feature");
            AreaBaseShape shape = feature.GetShape() as AreaBaseShape;
            if (shape == null)
            {
                throw new ArgumentException(ExceptionDescription.FeatureIsInvalidInThisStyle, "feature");
            }
            DrawArea(shape, outlinePen, fillBrush, drawingLevel, xOffset, yOffset, penBrushDrawingOrder);
        }

        /// <summary>
        /// Draws the area shape: its rings are outlined with the pen and the inside, less its
        /// holes, is filled with the brush. Either may be null.
        /// </summary>
        public void DrawArea(AreaBaseShape shape, GeoPen outlinePen, GeoBrush fillBrush, DrawingLevel drawingLevel, float xOffset, float yOffset, PenBrushDrawingOrder penBrushDrawingOrder)
        {
            Validators.CheckParameterIsNotNull(shape, "shape");
            Collection<ScreenPointF[]> rings = new Collection<ScreenPointF[]>();
            foreach (Collection<Vertex> ring in GetRings(shape))
            {
                rings.Add(ToScreenPoints(ring));
            }
            DrawArea(rings, outlinePen, fillBrush, drawingLevel, xOffset, yOffset, penBrushDrawingOrder);
        }

        /// <summary>
        /// Draws an area given by rings of screen points.
        /// </summary>
        public void DrawArea(IEnumerable<ScreenPointF[]> screenPoints, GeoPen outlinePen, GeoBrush fillBrush, DrawingLevel drawingLevel)
        {
            DrawArea(screenPoints, outlinePen, fillBrush, drawingLevel, 0, 0, PenBrushDrawingOrder.BrushFirst);
        }

        /// <summary>
        /// Draws an area given by rings of screen points, moved by the offsets in pixels. The
        /// first ring is the outside; rings inside it are holes.
        /// </summary>
        public void DrawArea(IEnumerable<ScreenPointF[]> screenPoints, GeoPen outlinePen, GeoBrush fillBrush, DrawingLevel drawingLevel, float xOffset, float yOffset, PenBrushDrawingOrder penBrushDrawingOrder)
        {
            Validators.CheckGeoCanvasIsInDrawing(isDrawing);
            Validators.CheckParameterIsNotNull(screenPoints, "screenPoints");
            DrawAreaCore(screenPoints, outlinePen, fillBrush, drawingLevel, xOffset, yOffset, penBrushDrawingOrder);
        }

        protected abstract void DrawAreaCore(IEnumerable<ScreenPointF[]> screenPoints, GeoPen outlinePen, GeoBrush fillBrush, DrawingLevel drawingLevel, float xOffset, float yOffset, PenBrushDrawingOrder penBrushDrawingOrder);

        #endregion

        #region lines

        /// <summary>
        /// Draws the line shape; each line of a multiline is drawn on its own.
        /// </summary>
        public void DrawLine(LineBaseShape shape, GeoPen linePen, DrawingLevel drawingLevel, float xOffset, float yOffset)
        {
            Validators.CheckParameterIsNotNull(shape, "shape");
            foreach (Collection<Vertex> line in GetLines(shape))
            {
                DrawLine(ToScreenPoints(line), linePen, drawingLevel, xOffset, yOffset);
            }
        }

        /// <summary>
        /// Draws a line through the screen points.
        /// </summary>
        public void DrawLine(IEnumerable<ScreenPointF> screenPoints, GeoPen linePen, DrawingLevel drawingLevel)
        {
            DrawLine(screenPoints, linePen, drawingLevel, 0, 0);
        }

        /// <summary>
        /// Draws a line through the screen points, moved by the offsets in pixels.
        /// </summary>
        public void DrawLine(IEnumerable<ScreenPointF> screenPoints, GeoPen linePen, DrawingLevel drawingLevel, float xOffset, float yOffset)
        {
            Validators.CheckGeoCanvasIsInDrawing(isDrawing);
            Validators.CheckParameterIsNotNull(screenPoints, "screenPoints");
            DrawLineCore(screenPoints, linePen, drawingLevel, xOffset, yOffset);
        }

        protected abstract void DrawLineCore(IEnumerable<ScreenPointF> screenPoints, GeoPen linePen, DrawingLevel drawingLevel, float xOffset, float yOffset);

        #endregion

        #region ellipses

        /// <summary>
        /// Draws an ellipse of the given screen size centered on the screen point.
        /// </summary>
        public void DrawEllipse(ScreenPointF screenPoint, float width, float height, GeoPen outlinePen, GeoBrush fillBrush, DrawingLevel drawingLevel, float xOffset, float yOffset, PenBrushDrawingOrder penBrushDrawingOrder)
        {
            Validators.CheckGeoCanvasIsInDrawing(isDrawing);
            DrawEllipseCore(screenPoint, width, height, outlinePen, fillBrush, drawingLevel, xOffset, yOffset, penBrushDrawingOrder);
        }

        protected abstract void DrawEllipseCore(ScreenPointF screenPoint, float width, float height, GeoPen outlinePen, GeoBrush fillBrush, DrawingLevel drawingLevel, float xOffset, float yOffset, PenBrushDrawingOrder penBrushDrawingOrder);

        #endregion

        #region text

        /// <summary>
        /// Draws the text centered on the screen point.
        /// </summary>
        public void DrawText(string text, GeoFont font, GeoBrush fillBrush, ScreenPointF screenPoint, DrawingLevel drawingLevel)
        {
            DrawTextWithScreenCoordinate(text, font, fillBrush, null, screenPoint.X, screenPoint.Y, drawingLevel, 0, 0, 0);
        }

        /// <summary>
        /// Draws the text centered on the screen point, outlined by the halo pen.
        /// </summary>
        public void DrawText(string text, GeoFont font, GeoBrush fillBrush, GeoPen haloPen, ScreenPointF screenPoint, DrawingLevel drawingLevel)
        {
            DrawTextWithScreenCoordinate(text, font, fillBrush, haloPen, screenPoint.X, screenPoint.Y, drawingLevel, 0, 0, 0);
        }

        /// <summary>
        /// Draws the text centered on the screen point.
        /// </summary>
        public void DrawTextWithScreenCoordinate(string text, GeoFont font, GeoBrush fillBrush, float screenX, float screenY, DrawingLevel drawingLevel)
        {
            DrawTextWithScreenCoordinate(text, font, fillBrush, null, screenX, screenY, drawingLevel, 0, 0, 0);
        }

        /// <summary>
        /// Draws the text centered on the screen point, outlined by the halo pen.
        /// </summary>
        public void DrawTextWithScreenCoordinate(string text, GeoFont font, GeoBrush fillBrush, GeoPen haloPen, float screenX, float screenY, DrawingLevel drawingLevel)
        {
            DrawTextWithScreenCoordinate(text, font, fillBrush, haloPen, screenX, screenY, drawingLevel, 0, 0, 0);
        }

        /// <summary>
        /// Draws the text centered on the screen point moved by the offsets, turned clockwise by
        /// the angle in degrees about its center. A null halo pen draws no halo.
        /// </summary>
        public void DrawTextWithScreenCoordinate(string text, GeoFont font, GeoBrush fillBrush, GeoPen haloPen, float screenX, float screenY, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle)
        {
            Validators.CheckGeoCanvasIsInDrawing(isDrawing);
            Validators.CheckParameterIsNotNull(font, "font");
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            DrawTextCore(text, font, fillBrush, haloPen, new ScreenPointF(screenX, screenY), drawingLevel, xOffset, yOffset, rotateAngle);
        }

        protected abstract void DrawTextCore(string text, GeoFont font, GeoBrush fillBrush, GeoPen haloPen, ScreenPointF screenPoint, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle);

        /// <summary>
        /// Measures the text in the font; the rectangle's size is the text's size in screen units
        /// and its center is half that size.
        /// </summary>
        public DrawingRectangleF MeasureText(string text, GeoFont font)
        {
            Validators.CheckParameterIsNotNull(font, "font");
            Validators.CheckParameterIsNotNullOrEmpty(text, "text");
            return MeasureTextCore(text, font);
        }

        protected abstract DrawingRectangleF MeasureTextCore(string text, GeoFont font);

        #endregion

        #region images

        /// <summary>
        /// Draws the image centered on the world point at the given screen size.
        /// </summary>
        public void DrawWorldImage(GeoImage image, double centerXInWorld, double centerYInWorld, float imageScreenWidth, float imageScreenHeight, DrawingLevel drawingLevel)
        {
            DrawWorldImage(image, centerXInWorld, centerYInWorld, imageScreenWidth, imageScreenHeight, drawingLevel, 0, 0, 0);
        }

        /// <summary>
        /// Draws the image centered on the world point at the given screen size, moved by the
        /// offsets and turned clockwise by the angle in degrees.
        /// </summary>
        public void DrawWorldImage(GeoImage image, double centerXInWorld, double centerYInWorld, float imageScreenWidth, float imageScreenHeight, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle)
        {
            Validators.CheckGeoCanvasIsInDrawing(isDrawing);
            ScreenPointF center = ToScreenCoordinate(centerXInWorld, centerYInWorld);
            DrawScreenImage(image, center.X, center.Y, imageScreenWidth, imageScreenHeight, drawingLevel, xOffset, yOffset, rotateAngle);
        }

        /// <summary>
        /// Draws the image at its own size centered on the world point.
        /// </summary>
        public void DrawWorldImageWithoutScaling(GeoImage image, double centerXInWorld, double centerYInWorld, DrawingLevel drawingLevel)
        {
            DrawWorldImageWithoutScaling(image, centerXInWorld, centerYInWorld, drawingLevel, 0, 0, 0);
        }

        /// <summary>
        /// Draws the image at its own size centered on the world point, moved by the offsets and
        /// turned clockwise by the angle in degrees.
        /// </summary>
        public void DrawWorldImageWithoutScaling(GeoImage image, double centerXInWorld, double centerYInWorld, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle)
        {
            Validators.CheckGeoCanvasIsInDrawing(isDrawing);
            ScreenPointF center = ToScreenCoordinate(centerXInWorld, centerYInWorld);
            DrawScreenImageWithoutScaling(image, center.X, center.Y, drawingLevel, xOffset, yOffset, rotateAngle);
        }

        /// <summary>
        /// Draws the image centered on the screen point at the given size, moved by the offsets and
        /// turned clockwise by the angle in degrees.
        /// </summary>
        public void DrawScreenImage(GeoImage image, float centerXInScreen, float centerYInScreen, float widthInScreen, float heightInScreen, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle)
        {
            Validators.CheckGeoCanvasIsInDrawing(isDrawing);
            Validators.CheckParameterIsNotNull(image, "image");
            DrawScreenImageCore(image, centerXInScreen, centerYInScreen, widthInScreen, heightInScreen, drawingLevel, xOffset, yOffset, rotateAngle);
        }

        /// <summary>
        /// Draws the image at its own size centered on the screen point, moved by the offsets and
        /// turned clockwise by the angle in degrees.
        /// </summary>
        public void DrawScreenImageWithoutScaling(GeoImage image, float centerXInScreen, float centerYInScreen, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle)
        {
            Validators.CheckGeoCanvasIsInDrawing(isDrawing);
            Validators.CheckParameterIsNotNull(image, "image");
            DrawScreenImageCore(image, centerXInScreen, centerYInScreen, image.GetWidth(), image.GetHeight(), drawingLevel, xOffset, yOffset, rotateAngle);
        }

        protected abstract void DrawScreenImageCore(GeoImage image, float centerXInScreen, float centerYInScreen, float widthInScreen, float heightInScreen, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle);

        /// <summary>
        /// Wraps an image of the canvas's own kind in a GeoImage.
        /// </summary>
        public GeoImage ToGeoImage(object nativeImage)
        {
            Validators.CheckParameterIsNotNull(nativeImage, "nativeImage");
            return ToGeoImageCore(nativeImage);
        }

        protected abstract GeoImage ToGeoImageCore(object nativeImage);

        /// <summary>
        /// Decodes the GeoImage into an image of the canvas's own kind.
        /// </summary>
        public object ToNativeImage(GeoImage image)
        {
            Validators.CheckParameterIsNotNull(image, "image");
            return ToNativeImageCore(image);
        }

        protected abstract object ToNativeImageCore(GeoImage image);

        /// <summary>
        /// The encoded stream of the image in a form the canvas can decode; by default the image's
        /// own stream.
        /// </summary>
        protected internal virtual Stream GetStreamFromGeoImage(GeoImage image)
        {
            return image.GetImageStream();
        }

        #endregion

        #region coordinates

        /// <summary>
        /// The screen position of the world point.
        /// </summary>
        public ScreenPointF ToScreenCoordinate(PointShape worldPoint)
        {
            Validators.CheckParameterIsNotNull(worldPoint, "worldPoint");
            return ToScreenCoordinate(worldPoint.X, worldPoint.Y);
        }

        /// <summary>
        /// The screen position of the world point.
        /// </summary>
        public ScreenPointF ToScreenCoordinate(double worldX, double worldY)
        {
            Validators.CheckParameterIsNotNull(currentWorldExtent, "CurrentWorldExtent");
            return ExtentHelper.ToScreenCoordinate(currentWorldExtent, worldX, worldY, width, height);
        }

        /// <summary>
        /// The world point at the screen position.
        /// </summary>
        public PointShape ToWorldCoordinate(float screenX, float screenY)
        {
            Validators.CheckParameterIsNotNull(currentWorldExtent, "CurrentWorldExtent");
            return ExtentHelper.ToWorldCoordinate(currentWorldExtent, screenX, screenY, width, height);
        }

        #endregion

        /// <summary>
        /// Raises DrawingProgressChanged; what draws onto the canvas reports its progress here.
        /// </summary>
        protected internal virtual void OnDrawingProgressChanged(DrawingProgressChangedEventArgs e)
        {
            EventHandler<DrawingProgressChangedEventArgs> handler = DrawingProgressChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private ScreenPointF[] ToScreenPoints(Collection<Vertex> vertices)
        {
            ScreenPointF[] points = new ScreenPointF[vertices.Count];
            for (int i = 0; i < vertices.Count; i++)
            {
                points[i] = ToScreenCoordinate(vertices[i].X, vertices[i].Y);
            }
            return points;
        }

        /// <summary>
        /// The rings of an area shape, outer ring first for each polygon.
        /// </summary>
        internal static IEnumerable<Collection<Vertex>> GetRings(AreaBaseShape shape)
        {
            PolygonShape polygon = shape as PolygonShape;
            MultipolygonShape multipolygon = shape as MultipolygonShape;
            RingShape ring = shape as RingShape;
            RectangleShape rectangle = shape as RectangleShape;
            EllipseShape ellipse = shape as EllipseShape;
            if (rectangle != null)
            {
                polygon = rectangle.ToPolygon();
            }
            else if (ellipse != null)
            {
                polygon = ellipse.ToPolygon();
            }

            if (ring != null)
            {
                yield return ring.Vertices;
            }
            else if (polygon != null)
            {
                yield return polygon.OuterRing.Vertices;
                foreach (RingShape innerRing in polygon.InnerRings)
                {
                    yield return innerRing.Vertices;
                }
            }
            else if (multipolygon != null)
            {
                foreach (PolygonShape part in multipolygon.Polygons)
                {
                    foreach (Collection<Vertex> partRing in GetRings(part))
                    {
                        yield return partRing;
                    }
                }
            }
        }

        /// <summary>
        /// The vertex lists of a line shape, one per line.
        /// </summary>
        internal static IEnumerable<Collection<Vertex>> GetLines(LineBaseShape shape)
        {
            LineShape line = shape as LineShape;
            MultilineShape multiline = shape as MultilineShape;
            if (line != null)
            {
                yield return line.Vertices;
            }
            else if (multiline != null)
            {
                foreach (LineShape part in multiline.Lines)
                {
                    yield return part.Vertices;
                }
            }
        }
    }
}
