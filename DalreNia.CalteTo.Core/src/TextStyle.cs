using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Labels features with the value of their TextColumnName column, in Font and
    /// TextSolidBrush, on DrawingLevel (LabelLevel unless set). A point's label is placed beside
    /// it as PointPlacement says; a line's is centered halfway along the line and turned along it,
    /// and is left out when it is longer than the line; an area's is centered on its centroid.
    /// XOffsetInPixel and YOffsetInPixel then move the label. A label is left out when
    /// DuplicateRule finds the same text already placed, and under
    /// LabelOverlappingRule.NoOverlapping when it would overlap a label already placed in this
    /// layer or any other; with BestPlacement a point's label tries the other places around the
    /// point first. Each label drawn is added to both label collections.
    /// </summary>
    [Serializable]
    public class TextStyle : Style
    {
        private static readonly PointPlacement[] bestPlacementOrder =
        {
            PointPlacement.UpperCenter, PointPlacement.CenterRight, PointPlacement.LowerCenter, PointPlacement.CenterLeft,
            PointPlacement.UpperRight, PointPlacement.LowerRight, PointPlacement.LowerLeft, PointPlacement.UpperLeft, PointPlacement.Center
        };

        [Obfuscation(Exclude = true)]
        private string textColumnName;
        [Obfuscation(Exclude = true)]
        private GeoFont font;
        [Obfuscation(Exclude = true)]
        private GeoSolidBrush textSolidBrush;
        [Obfuscation(Exclude = true)]
        private GeoPen haloPen;
        [Obfuscation(Exclude = true)]
        private float xOffsetInPixel;
        [Obfuscation(Exclude = true)]
        private float yOffsetInPixel;
        [Obfuscation(Exclude = true)]
        private LabelDuplicateRule duplicateRule;
        [Obfuscation(Exclude = true)]
        private LabelOverlappingRule overlappingRule;
        [Obfuscation(Exclude = true)]
        private bool bestPlacement;
        [Obfuscation(Exclude = true)]
        private PointPlacement pointPlacement;
        [Obfuscation(Exclude = true)]
        private DrawingLevel drawingLevel;

        /// <summary>
        /// Initializes a new instance of the TextStyle class with no text column, which labels
        /// nothing until TextColumnName is set.
        /// </summary>
        public TextStyle()
            : this(string.Empty, new GeoFont("Arial", 10), new GeoSolidBrush(GeoColor.StandardColors.Black))
        { }

        /// <summary>
        /// Initializes a new instance of the TextStyle class.
        /// </summary>
        /// <param name="textColumnName">The column whose value is the label.</param>
        /// <param name="textFont">The font of the labels.</param>
        /// <param name="textSolidBrush">The brush of the labels.</param>
        public TextStyle(string textColumnName, GeoFont textFont, GeoSolidBrush textSolidBrush)
        {
            this.textColumnName = textColumnName;
            font = textFont;
            this.textSolidBrush = textSolidBrush;
            haloPen = new GeoPen(GeoColor.StandardColors.Transparent);
            duplicateRule = LabelDuplicateRule.OneDuplicateLabelPerQuadrant;
            overlappingRule = LabelOverlappingRule.NoOverlapping;
            pointPlacement = PointPlacement.UpperCenter;
            drawingLevel = DrawingLevel.LabelLevel;
        }

        /// <summary>
        /// Gets or sets the column whose value is the label.
        /// </summary>
        public string TextColumnName
        {
            get { return textColumnName; }
            set { textColumnName = value; }
        }

        /// <summary>
        /// Gets or sets the font of the labels.
        /// </summary>
        public GeoFont Font
        {
            get { return font; }
            set { font = value; }
        }

        /// <summary>
        /// Gets or sets the brush of the labels.
        /// </summary>
        public GeoSolidBrush TextSolidBrush
        {
            get { return textSolidBrush; }
            set { textSolidBrush = value; }
        }

        /// <summary>
        /// Gets or sets the pen that outlines the letters, a halo that keeps them readable on any
        /// background; transparent unless set.
        /// </summary>
        public GeoPen HaloPen
        {
            get { return haloPen; }
            set { haloPen = value; }
        }

        /// <summary>
        /// Gets or sets how far right, in pixels, labels are moved from their place.
        /// </summary>
        public float XOffsetInPixel
        {
            get { return xOffsetInPixel; }
            set { xOffsetInPixel = value; }
        }

        /// <summary>
        /// Gets or sets how far down, in pixels, labels are moved from their place.
        /// </summary>
        public float YOffsetInPixel
        {
            get { return yOffsetInPixel; }
            set { yOffsetInPixel = value; }
        }

        /// <summary>
        /// Gets or sets how often the same text may be labeled: once in each quarter of the canvas
        /// unless set, once in all, or without limit.
        /// </summary>
        public LabelDuplicateRule DuplicateRule
        {
            get { return duplicateRule; }
            set { duplicateRule = value; }
        }

        /// <summary>
        /// Gets or sets whether labels may overlap labels already placed; not unless set.
        /// </summary>
        public LabelOverlappingRule OverlappingRule
        {
            get { return overlappingRule; }
            set { overlappingRule = value; }
        }

        /// <summary>
        /// Gets or sets whether a point's label that would overlap tries the other places around
        /// the point.
        /// </summary>
        public bool BestPlacement
        {
            get { return bestPlacement; }
            set { bestPlacement = value; }
        }

        /// <summary>
        /// Gets or sets where a point's label goes; above the point unless set.
        /// </summary>
        public PointPlacement PointPlacement
        {
            get { return pointPlacement; }
            set { pointPlacement = value; }
        }

        /// <summary>
        /// Gets or sets the level the labels are drawn on; LabelLevel unless set.
        /// </summary>
        public DrawingLevel DrawingLevel
        {
            get { return drawingLevel; }
            set { drawingLevel = value; }
        }

        /// <summary>
        /// Gets whether the style has no text column, and so labels nothing.
        /// </summary>
        public override bool IsDefault
        {
            get { return string.IsNullOrEmpty(textColumnName); }
        }

        protected override Collection<string> GetRequiredColumnNamesCore()
        {
            Collection<string> columnNames = base.GetRequiredColumnNamesCore();
            if (!string.IsNullOrEmpty(textColumnName) && !columnNames.Contains(textColumnName))
            {
                columnNames.Add(textColumnName);
            }
            return columnNames;
        }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            if (string.IsNullOrEmpty(textColumnName))
            {
                return;
            }

            foreach (Feature feature in features)
            {
                string text;
                if (!feature.ColumnValues.TryGetValue(textColumnName, out text) || string.IsNullOrEmpty(text) || text.Trim().Length == 0)
                {
                    continue;
                }

                LineLabelAdjuster anchor = GetAnchor(feature, canvas);
                if (anchor == null)
                {
                    continue;
                }

                ScreenPointF position = new ScreenPointF((float)anchor.MidLinePoint.X + xOffsetInPixel, (float)anchor.MidLinePoint.Y + yOffsetInPixel);

                if (IsDuplicate(text, position, canvas, labelsInThisLayer) || IsDuplicate(text, position, canvas, labelsInAllLayers))
                {
                    continue;
                }

                DrawingRectangleF size = canvas.MeasureText(text, font);
                // A line's label that is longer than the line does not fit on it.
                if (size.Width > anchor.LineSegmentLength)
                {
                    continue;
                }

                ScreenPointF[] area = PlaceLabel(feature.GetWellKnownType() == WellKnownType.Point || feature.GetWellKnownType() == WellKnownType.Multipoint, position, size, (float)anchor.Angle, canvas, labelsInThisLayer, labelsInAllLayers);
                if (area == null)
                {
                    continue;
                }

                DrawLabel(canvas, text, area, (float)anchor.Angle);
                SimpleCandidate candidate = new SimpleCandidate(text, area);
                labelsInThisLayer.Add(candidate);
                if (!ReferenceEquals(labelsInThisLayer, labelsInAllLayers))
                {
                    labelsInAllLayers.Add(candidate);
                }
            }
        }

        /// <summary>
        /// The corners of the first place for the label that is on the canvas and, under
        /// NoOverlapping, clear of the labels placed; null when there is none.
        /// </summary>
        private ScreenPointF[] PlaceLabel(bool isPoint, ScreenPointF position, DrawingRectangleF size, float angle, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            List<PointPlacement> placements = new List<PointPlacement>();
            placements.Add(isPoint ? pointPlacement : PointPlacement.Center);
            if (isPoint && bestPlacement)
            {
                foreach (PointPlacement placement in bestPlacementOrder)
                {
                    if (placement != pointPlacement)
                    {
                        placements.Add(placement);
                    }
                }
            }

            RectangleF canvasBounds = new RectangleF(0, 0, canvas.Width, canvas.Height);
            foreach (PointPlacement placement in placements)
            {
                ScreenPointF[] area = GetLabelArea(position, size.Width, size.Height, placement, angle);
                RectangleF bounds = new SimpleCandidate(string.Empty, area).GetScreenBounds().Value;
                if (!bounds.IntersectsWith(canvasBounds))
                {
                    continue;
                }
                if (overlappingRule == LabelOverlappingRule.NoOverlapping && (Overlaps(bounds, labelsInThisLayer) || Overlaps(bounds, labelsInAllLayers)))
                {
                    continue;
                }
                return area;
            }
            return null;
        }

        private void DrawLabel(GeoCanvas canvas, string text, ScreenPointF[] area, float angle)
        {
            float centerX = (area[0].X + area[2].X) / 2;
            float centerY = (area[0].Y + area[2].Y) / 2;
            canvas.DrawTextWithScreenCoordinate(text, font, textSolidBrush, IsVisible(haloPen) ? haloPen : null, centerX, centerY, drawingLevel, 0, 0, angle);
        }

        /// <summary>
        /// Whether a label of the same text is already placed where the rule forbids another.
        /// </summary>
        private bool IsDuplicate(string text, ScreenPointF position, GeoCanvas canvas, Collection<SimpleCandidate> labels)
        {
            if (duplicateRule == LabelDuplicateRule.UnlimitedDuplicateLabels)
            {
                return false;
            }

            int quadrant = GetQuadrant(position.X, position.Y, canvas);
            foreach (SimpleCandidate label in labels)
            {
                if (label.OriginalText != text)
                {
                    continue;
                }
                if (duplicateRule == LabelDuplicateRule.NoDuplicateLabels)
                {
                    return true;
                }

                RectangleF? bounds = label.GetScreenBounds();
                if (bounds.HasValue && GetQuadrant(bounds.Value.X + bounds.Value.Width / 2, bounds.Value.Y + bounds.Value.Height / 2, canvas) == quadrant)
                {
                    return true;
                }
            }
            return false;
        }

        private static int GetQuadrant(float x, float y, GeoCanvas canvas)
        {
            return (x < canvas.Width / 2 ? 0 : 1) + (y < canvas.Height / 2 ? 0 : 2);
        }

        private static bool Overlaps(RectangleF bounds, Collection<SimpleCandidate> labels)
        {
            foreach (SimpleCandidate label in labels)
            {
                RectangleF? labelBounds = label.GetScreenBounds();
                if (labelBounds.HasValue && labelBounds.Value.IntersectsWith(bounds))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The corners, clockwise from the upper left of the text, of a label of the size placed
        /// at the position and turned clockwise by the angle about its center.
        /// </summary>
        private static ScreenPointF[] GetLabelArea(ScreenPointF position, float width, float height, PointPlacement placement, float angle)
        {
            float centerX = position.X;
            float centerY = position.Y;
            switch (placement)
            {
                case PointPlacement.UpperLeft:
                    centerX -= width / 2;
                    centerY -= height / 2;
                    break;
                case PointPlacement.UpperCenter:
                    centerY -= height / 2;
                    break;
                case PointPlacement.UpperRight:
                    centerX += width / 2;
                    centerY -= height / 2;
                    break;
                case PointPlacement.CenterRight:
                    centerX += width / 2;
                    break;
                case PointPlacement.Center:
                    break;
                case PointPlacement.CenterLeft:
                    centerX -= width / 2;
                    break;
                case PointPlacement.LowerLeft:
                    centerX -= width / 2;
                    centerY += height / 2;
                    break;
                case PointPlacement.LowerCenter:
                    centerY += height / 2;
                    break;
                case PointPlacement.LowerRight:
                    centerX += width / 2;
                    centerY += height / 2;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("placement", ExceptionDescription.EnumerationOutOfRange);
            }

            double radians = angle * Math.PI / 180;
            float cos = (float)Math.Cos(radians);
            float sin = (float)Math.Sin(radians);
            float[] xs = { -width / 2, width / 2, width / 2, -width / 2 };
            float[] ys = { -height / 2, -height / 2, height / 2, height / 2 };
            ScreenPointF[] corners = new ScreenPointF[4];
            for (int i = 0; i < 4; i++)
            {
                corners[i] = new ScreenPointF(centerX + xs[i] * cos - ys[i] * sin, centerY + xs[i] * sin + ys[i] * cos);
            }
            return corners;
        }

        /// <summary>
        /// Where the feature's label goes, in screen pixels, with the angle of the text and the
        /// longest the text may be; null for a shape that takes no label.
        /// </summary>
        private static LineLabelAdjuster GetAnchor(Feature feature, GeoCanvas canvas)
        {
            BaseShape shape = feature.GetShape();
            PointShape point = shape as PointShape;
            MultipointShape multipoint = shape as MultipointShape;
            LineBaseShape line = shape as LineBaseShape;
            AreaBaseShape area = shape as AreaBaseShape;

            if (multipoint != null && multipoint.Points.Count > 0)
            {
                point = multipoint.Points[0];
            }
            if (point != null)
            {
                return ToAnchor(canvas.ToScreenCoordinate(point), double.MaxValue, 0);
            }

            if (line != null)
            {
                return GetLineAnchor(line, canvas);
            }

            MultipolygonShape multipolygon = area as MultipolygonShape;
            if (multipolygon != null)
            {
                // A multipolygon is labeled on its largest part.
                PolygonShape largest = null;
                double largestSize = -1;
                foreach (PolygonShape polygon in multipolygon.Polygons)
                {
                    RectangleShape box = polygon.GetBoundingBox();
                    if (box.Width * box.Height > largestSize)
                    {
                        largestSize = box.Width * box.Height;
                        largest = polygon;
                    }
                }
                area = largest;
            }
            if (area != null)
            {
                return ToAnchor(canvas.ToScreenCoordinate(area.GetCenterPoint()), double.MaxValue, 0);
            }
            return null;
        }

        /// <summary>
        /// The point halfway along the line (the longest line of a multiline), the line's length
        /// and the angle of the segment there, kept between -90 and 90 degrees so that the text
        /// reads left to right.
        /// </summary>
        private static LineLabelAdjuster GetLineAnchor(LineBaseShape shape, GeoCanvas canvas)
        {
            List<ScreenPointF> longest = null;
            double longestLength = -1;
            foreach (Collection<Vertex> vertices in GeoCanvas.GetLines(shape))
            {
                List<ScreenPointF> points = new List<ScreenPointF>();
                foreach (Vertex vertex in vertices)
                {
                    points.Add(canvas.ToScreenCoordinate(vertex.X, vertex.Y));
                }
                double length = GetLength(points);
                if (points.Count >= 2 && length > longestLength)
                {
                    longestLength = length;
                    longest = points;
                }
            }
            if (longest == null)
            {
                return null;
            }

            double remaining = longestLength / 2;
            for (int i = 1; i < longest.Count; i++)
            {
                double dx = longest[i].X - longest[i - 1].X;
                double dy = longest[i].Y - longest[i - 1].Y;
                double segment = Math.Sqrt(dx * dx + dy * dy);
                if (segment >= remaining && segment > 0)
                {
                    double ratio = remaining / segment;
                    ScreenPointF middle = new ScreenPointF((float)(longest[i - 1].X + dx * ratio), (float)(longest[i - 1].Y + dy * ratio));
                    double angle = Math.Atan2(dy, dx) * 180 / Math.PI;
                    if (angle > 90)
                    {
                        angle -= 180;
                    }
                    else if (angle < -90)
                    {
                        angle += 180;
                    }
                    return ToAnchor(middle, longestLength, angle);
                }
                remaining -= segment;
            }
            return ToAnchor(longest[0], longestLength, 0);
        }

        private static double GetLength(List<ScreenPointF> points)
        {
            double length = 0;
            for (int i = 1; i < points.Count; i++)
            {
                double dx = points[i].X - points[i - 1].X;
                double dy = points[i].Y - points[i - 1].Y;
                length += Math.Sqrt(dx * dx + dy * dy);
            }
            return length;
        }

        private static LineLabelAdjuster ToAnchor(ScreenPointF screenPoint, double maxLength, double angle)
        {
            return new LineLabelAdjuster(new PointShape(screenPoint.X, screenPoint.Y), maxLength, angle);
        }
    }
}
