using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Draws points and multipoints as a symbol (PointType.Symbol: a shape of SymbolType,
    /// SymbolSize pixels across, filled with SymbolSolidBrush and outlined with SymbolPen), an
    /// image (PointType.Bitmap: Image at its own size) or a character (PointType.Character: the
    /// character, font and brush given to the constructor), centered on each point. A new point
    /// style draws a circle with a transparent brush and pen, which shows nothing.
    /// </summary>
    [Serializable]
    public class PointStyle : Style
    {
        [Obfuscation(Exclude = true)]
        private PointType pointType;
        [Obfuscation(Exclude = true)]
        private PointSymbolType symbolType;
        [Obfuscation(Exclude = true)]
        private GeoSolidBrush symbolSolidBrush;
        [Obfuscation(Exclude = true)]
        private GeoPen symbolPen;
        [Obfuscation(Exclude = true)]
        private float symbolSize;
        [Obfuscation(Exclude = true)]
        private GeoImage image;
        [Obfuscation(Exclude = true)]
        private GeoFont characterFont;
        [Obfuscation(Exclude = true)]
        private int characterIndex;
        [Obfuscation(Exclude = true)]
        private GeoSolidBrush characterSolidBrush;
        [Obfuscation(Exclude = true)]
        private DrawingLevel drawingLevel;
        [Obfuscation(Exclude = true)]
        private float xOffsetInPixel;
        [Obfuscation(Exclude = true)]
        private float yOffsetInPixel;

        /// <summary>
        /// Initializes a new instance of the PointStyle class that draws nothing.
        /// </summary>
        public PointStyle()
            : this(PointSymbolType.Circle, new GeoSolidBrush(), new GeoPen(GeoColor.StandardColors.Transparent), 0)
        { }

        /// <summary>
        /// Initializes a new instance of the PointStyle class for a filled symbol with no outline.
        /// </summary>
        public PointStyle(PointSymbolType symbolType, GeoSolidBrush symbolSolidBrush, float symbolSize)
            : this(symbolType, symbolSolidBrush, new GeoPen(GeoColor.StandardColors.Transparent), symbolSize)
        { }

        /// <summary>
        /// Initializes a new instance of the PointStyle class for a symbol.
        /// </summary>
        /// <param name="symbolType">The shape of the symbol.</param>
        /// <param name="symbolSolidBrush">The brush that fills it.</param>
        /// <param name="symbolPen">The pen that outlines it.</param>
        /// <param name="symbolSize">Its size across, in pixels.</param>
        public PointStyle(PointSymbolType symbolType, GeoSolidBrush symbolSolidBrush, GeoPen symbolPen, float symbolSize)
        {
            pointType = PointType.Symbol;
            this.symbolType = symbolType;
            this.symbolSolidBrush = symbolSolidBrush;
            this.symbolPen = symbolPen;
            this.symbolSize = symbolSize;
            characterFont = new GeoFont("Arial", 10);
            characterSolidBrush = new GeoSolidBrush(GeoColor.StandardColors.Black);
            drawingLevel = DrawingLevel.LevelOne;
        }

        /// <summary>
        /// Initializes a new instance of the PointStyle class that draws an image.
        /// </summary>
        public PointStyle(GeoImage image)
            : this()
        {
            pointType = PointType.Bitmap;
            this.image = image;
        }

        /// <summary>
        /// Initializes a new instance of the PointStyle class that draws a character of a font.
        /// </summary>
        public PointStyle(GeoFont characterFont, int characterIndex, GeoSolidBrush characterSolidBrush)
            : this()
        {
            pointType = PointType.Character;
            this.characterFont = characterFont;
            this.characterIndex = characterIndex;
            this.characterSolidBrush = characterSolidBrush;
        }

        /// <summary>
        /// Gets or sets whether a symbol, an image or a character is drawn.
        /// </summary>
        public PointType PointType
        {
            get { return pointType; }
            set { pointType = value; }
        }

        /// <summary>
        /// Gets or sets the shape of the symbol.
        /// </summary>
        public PointSymbolType SymbolType
        {
            get { return symbolType; }
            set { symbolType = value; }
        }

        /// <summary>
        /// Gets or sets the brush that fills the symbol.
        /// </summary>
        public GeoSolidBrush SymbolSolidBrush
        {
            get { return symbolSolidBrush; }
            set { symbolSolidBrush = value; }
        }

        /// <summary>
        /// Gets or sets the pen that outlines the symbol.
        /// </summary>
        public GeoPen SymbolPen
        {
            get { return symbolPen; }
            set { symbolPen = value; }
        }

        /// <summary>
        /// Gets or sets the size of the symbol across, in pixels.
        /// </summary>
        public float SymbolSize
        {
            get { return symbolSize; }
            set { symbolSize = value; }
        }

        /// <summary>
        /// Gets or sets the image drawn for PointType.Bitmap.
        /// </summary>
        public GeoImage Image
        {
            get { return image; }
            set { image = value; }
        }

        /// <summary>
        /// Gets or sets the level the points are drawn on; LevelOne unless set.
        /// </summary>
        public DrawingLevel DrawingLevel
        {
            get { return drawingLevel; }
            set { drawingLevel = value; }
        }

        /// <summary>
        /// Gets or sets how far right, in pixels, the points are drawn from their place.
        /// </summary>
        public float XOffsetInPixel
        {
            get { return xOffsetInPixel; }
            set { xOffsetInPixel = value; }
        }

        /// <summary>
        /// Gets or sets how far down, in pixels, the points are drawn from their place.
        /// </summary>
        public float YOffsetInPixel
        {
            get { return yOffsetInPixel; }
            set { yOffsetInPixel = value; }
        }

        /// <summary>
        /// Gets whether the style is a symbol that shows nothing.
        /// </summary>
        public override bool IsDefault
        {
            get { return pointType == PointType.Symbol && (symbolSize <= 0 || (!IsVisible(symbolSolidBrush) && !IsVisible(symbolPen))); }
        }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            foreach (Feature feature in features)
            {
                WellKnownType type = feature.GetWellKnownType();
                if (type == WellKnownType.Point)
                {
                    DrawPoint(canvas, canvas.ToScreenCoordinate((PointShape)feature.GetShape()));
                }
                else if (type == WellKnownType.Multipoint)
                {
                    foreach (PointShape point in ((MultipointShape)feature.GetShape()).Points)
                    {
                        DrawPoint(canvas, canvas.ToScreenCoordinate(point));
                    }
                }
            }
        }

        /// <summary>
        /// Draws the point's symbol, image or character at the center of the rectangle.
        /// </summary>
        protected override void DrawSampleCore(GeoCanvas canvas, DrawingRectangleF drawingExtent)
        {
            DrawPoint(canvas, new ScreenPointF(drawingExtent.CenterX, drawingExtent.CenterY));
        }

        private void DrawPoint(GeoCanvas canvas, ScreenPointF center)
        {
            switch (pointType)
            {
                case PointType.Symbol:
                    DrawSymbol(canvas, center);
                    break;

                case PointType.Bitmap:
                    Validators.CheckParameterIsNotNull(image, "Image", ExceptionDescription.ImageInPointStyleCanNotBeNull);
                    canvas.DrawScreenImageWithoutScaling(image, center.X, center.Y, drawingLevel, xOffsetInPixel, yOffsetInPixel, 0);
                    break;

                case PointType.Character:
                    string character = char.ConvertFromUtf32(characterIndex);
                    canvas.DrawTextWithScreenCoordinate(character, characterFont, characterSolidBrush, null, center.X, center.Y, drawingLevel, xOffsetInPixel, yOffsetInPixel, 0);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("PointType", ExceptionDescription.EnumerationOutOfRange);
            }
        }

        private void DrawSymbol(GeoCanvas canvas, ScreenPointF center)
        {
            if (symbolSize <= 0)
            {
                return;
            }

            if (symbolType == PointSymbolType.Circle)
            {
                canvas.DrawEllipse(center, symbolSize, symbolSize, symbolPen, symbolSolidBrush, drawingLevel, xOffsetInPixel, yOffsetInPixel, PenBrushDrawingOrder.BrushFirst);
                return;
            }

            ScreenPointF[] outline = GetSymbolOutline(symbolType, center, symbolSize / 2);
            canvas.DrawArea(new Collection<ScreenPointF[]> { outline }, symbolPen, symbolSolidBrush, drawingLevel, xOffsetInPixel, yOffsetInPixel, PenBrushDrawingOrder.BrushFirst);
        }

        /// <summary>
        /// The corners of a symbol that fits in a square 2 * radius across about the center.
        /// </summary>
        internal static ScreenPointF[] GetSymbolOutline(PointSymbolType symbolType, ScreenPointF center, float radius)
        {
            float r = radius;
            float[] xy;
            switch (symbolType)
            {
                case PointSymbolType.Square:
                    xy = new[] { -r, -r, r, -r, r, r, -r, r };
                    break;

                case PointSymbolType.Triangle:
                    xy = new[] { 0, -r, r, r, -r, r };
                    break;

                case PointSymbolType.Cross:
                    // A plus sign whose arms are a third of the size wide.
                    float t = r / 3;
                    xy = new[] { -t, -r, t, -r, t, -t, r, -t, r, t, t, t, t, r, -t, r, -t, t, -r, t, -r, -t, -t, -t };
                    break;

                case PointSymbolType.Diamond:
                    xy = new[] { 0, -r, r, 0, 0, r, -r, 0 };
                    break;

                case PointSymbolType.Diamond2:
                    // A diamond half as wide as it is tall.
                    xy = new[] { 0, -r, r / 2, 0, 0, r, -r / 2, 0 };
                    break;

                case PointSymbolType.Star:
                    xy = GetStar(5, r, r * 0.382f);
                    break;

                case PointSymbolType.Star2:
                    // A four-pointed star, like a compass rose.
                    xy = GetStar(4, r, r * 0.3f);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("symbolType", ExceptionDescription.EnumerationOutOfRange);
            }

            ScreenPointF[] points = new ScreenPointF[xy.Length / 2];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new ScreenPointF(center.X + xy[2 * i], center.Y + xy[2 * i + 1]);
            }
            return points;
        }

        /// <summary>
        /// A star with the points alternating between the outer and inner radius, the first point
        /// straight up.
        /// </summary>
        private static float[] GetStar(int pointCount, float outerRadius, float innerRadius)
        {
            float[] xy = new float[pointCount * 4];
            for (int i = 0; i < pointCount * 2; i++)
            {
                double angle = Math.PI * i / pointCount - Math.PI / 2;
                float radius = i % 2 == 0 ? outerRadius : innerRadius;
                xy[2 * i] = (float)(radius * Math.Cos(angle));
                xy[2 * i + 1] = (float)(radius * Math.Sin(angle));
            }
            return xy;
        }
    }
}
