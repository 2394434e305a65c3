using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The line style of the magnetic north line of a declination diagram: the line as a
    /// LineStyle draws it, with the half arrowhead that marks magnetic north at its end, filled
    /// with the inner pen's color on the inner pen's level.
    /// </summary>
    [Serializable]
    public class MagneticNorthLineStyle : LineStyle
    {
        private const float arrowLength = 10;
        private const float arrowWidth = 4;

        /// <summary>
        /// Initializes a new instance of the MagneticNorthLineStyle class that draws nothing.
        /// </summary>
        public MagneticNorthLineStyle()
        { }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            base.DrawCore(features, canvas, labelsInThisLayer, labelsInAllLayers);
            if (!IsVisible(InnerPen))
            {
                return;
            }

            GeoSolidBrush arrowBrush = new GeoSolidBrush(InnerPen.Color);
            foreach (Feature feature in features)
            {
                if (feature.GetWellKnownType() != WellKnownType.Line)
                {
                    continue;
                }

                Collection<Vertex> vertices = ((LineShape)feature.GetShape()).Vertices;
                if (vertices.Count < 2)
                {
                    continue;
                }

                ScreenPointF tip = canvas.ToScreenCoordinate(vertices[vertices.Count - 1].X, vertices[vertices.Count - 1].Y);
                ScreenPointF before = canvas.ToScreenCoordinate(vertices[vertices.Count - 2].X, vertices[vertices.Count - 2].Y);
                double length = Math.Sqrt((tip.X - before.X) * (tip.X - before.X) + (tip.Y - before.Y) * (tip.Y - before.Y));
                if (length == 0)
                {
                    continue;
                }

                // The unit vector back along the line, and the one square to it on the right.
                float backX = (float)((before.X - tip.X) / length);
                float backY = (float)((before.Y - tip.Y) / length);
                ScreenPointF baseOnLine = new ScreenPointF(tip.X + backX * arrowLength, tip.Y + backY * arrowLength);
                ScreenPointF barb = new ScreenPointF(baseOnLine.X - backY * arrowWidth, baseOnLine.Y + backX * arrowWidth);
                canvas.DrawArea(new Collection<ScreenPointF[]> { new[] { tip, baseOnLine, barb } }, null, arrowBrush, InnerPenDrawingLevel, XOffsetInPixel, YOffsetInPixel, PenBrushDrawingOrder.BrushFirst);
            }
        }
    }
}
