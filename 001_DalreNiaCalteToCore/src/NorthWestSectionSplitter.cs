using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Northwest corner section. The top and bottom edges are cut at the midpoint and at midpoint +
    /// 160 ft. That gives two vertical lines and a horizontal line along the bottom edge.
    /// </summary>
    internal class NorthWestSectionSplitter : SectionSplitter
    {
        protected override JeffersonianSplitPolygonResult SplitCore(Feature section, GeographyUnit unit, int cornerPointTolerancePercentage, JeffersonianSplitMode splitMode, bool isSection)
        {
            PolygonShape boundingPolygon = section.GetShape() as PolygonShape;

            Vertex rightBottom = boundingPolygon.GetLowerRightVertex();
            Vertex rightTop = boundingPolygon.GetUpperRightVertex();
            Vertex leftBottom = boundingPolygon.GetLowerLeftVertex();
            Vertex leftTop = boundingPolygon.GetUpperLeftVertex();
            LineShape topLine = GetShortestLine(boundingPolygon, rightTop, leftTop, unit);
            LineShape bottomLine = GetShortestLine(boundingPolygon, rightBottom, leftBottom, unit);

            Vertex centerTopLeftVertex = GetCenterVertex(boundingPolygon, unit, topLine, cornerPointTolerancePercentage);
            // The 160 ft offset is measured from the start of the top line, so a short extra
            // column is created next to the midpoint.
            Vertex centerTopRightVertex = new Vertex(topLine.GetPointOnALine(StartingPoint.FirstPoint, topLine.GetLength(unit, DistanceUnit.Feet) / 2 + 160, unit, DistanceUnit.Feet));
            Vertex centerRightLeftVertex = GetCenterVertex(boundingPolygon, unit, bottomLine, cornerPointTolerancePercentage);
            Vertex centerRightRightVertex = new Vertex(bottomLine.GetPointOnALine(StartingPoint.FirstPoint, bottomLine.GetLength(unit, DistanceUnit.Feet) / 2 + 160, unit, DistanceUnit.Feet));
            LineShape centerHorizontalLine = new LineShape(new Vertex[] { centerRightLeftVertex, centerRightRightVertex });

            Collection<LineShape> horizontalLineShapes = new Collection<LineShape>();
            horizontalLineShapes.Add(centerHorizontalLine);

            LineShape centerTopToBottomVertexLine1 = new LineShape(new Vertex[] { centerTopLeftVertex, centerRightLeftVertex });
            LineShape centerTopToBottomVertexLine2 = new LineShape(new Vertex[] { centerRightRightVertex, centerTopRightVertex });

            Collection<LineShape> verticalLineShapes = new Collection<LineShape>() { centerTopToBottomVertexLine1, centerTopToBottomVertexLine2 };
            return GetCutMultipolygonByLines(boundingPolygon, unit, horizontalLineShapes, verticalLineShapes, splitMode);
        }
    }
}
