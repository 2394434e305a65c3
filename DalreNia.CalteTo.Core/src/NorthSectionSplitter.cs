/*
 * Cuts the sections that CreateSectionSplitter sends here (numbers 1 to 5, and sections whose east
 * and west sides differ from a mile by more than 5%) into quarters, quarter-quarters and lots.
 * Boundary paths between corner vertices come from GetShortestLine. Their snapped midpoints from
 * GetCenterVertex give the ends of the cut lines. GetCutMultipolygonByLines then cuts the polygon
 * and deals the pieces into quarters, and its FillResult step tells regular pieces from lots by
 * area.
 */
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    internal partial class NorthSectionSplitter : SectionSplitter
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
            // GetShortestLine turns each path so that it begins at its start vertex. So
            // topLine.Vertices[0] is rightTop and the last vertex of bottomLine is leftBottom, and
            // this path joins the upper-right and lower-left corners the shorter way round the
            // ring.
            LineShape centerLeftLine = GetShortestLine(boundingPolygon, topLine.Vertices[0], bottomLine.Vertices[bottomLine.Vertices.Count - 1], unit);
            LineShape centerRightLine = GetShortestLine(boundingPolygon, topLine.Vertices[topLine.Vertices.Count - 1], bottomLine.Vertices[0], unit);

            // Each diagonal path's midpoint is snapped to a ring vertex that lies within
            // cornerPointTolerancePercentage percent of that path's length. These two points are
            // the ends of the middle cut line.
            Vertex centerTopLeftVertex = GetCenterVertex(boundingPolygon, unit, centerLeftLine, cornerPointTolerancePercentage);
            Vertex centerTopRightVertex = GetCenterVertex(boundingPolygon, unit, centerRightLine, cornerPointTolerancePercentage);
            // Both bottom-center vertices come from the same bottom line. The horizontal cut line
            // joins the two side midpoints.
            Vertex centerBottomLeftVertex = GetCenterVertex(boundingPolygon, unit, bottomLine, cornerPointTolerancePercentage);
            Vertex centerBottomRightVertex = GetCenterVertex(boundingPolygon, unit, bottomLine, cornerPointTolerancePercentage);

            LineShape centerLineShape = new LineShape(new Vertex[] { centerTopLeftVertex, centerTopRightVertex });
            Collection<LineShape> horizontalLineShapes = new Collection<LineShape>();
            // The middle line is used only when a whole section is split. For a piece already cut
            // from a section the horizontal list stays empty, GetCutMultipolygonByLines makes no
            // cut, and the result has no quarters or lots, so GetQuarterPolygon throws for any
            // quarter asked of it.
            if (isSection)
            {
                horizontalLineShapes.Add(centerLineShape);
            }

            LineShape centerTopToBottomVertexLine1 = new LineShape(new Vertex[] { centerTopLeftVertex, centerBottomLeftVertex });
            LineShape centerTopToBottomVertexLine2 = new LineShape(new Vertex[] { centerBottomRightVertex, centerTopRightVertex });

            // Both vertical lines end at the same bottom vertex, so the two of them fan out from
            // one point to the two ends of the middle line.
            Collection<LineShape> verticalLineShapes = new Collection<LineShape>() { centerTopToBottomVertexLine1, centerTopToBottomVertexLine2 };

            return GetCutMultipolygonByLines(boundingPolygon, unit, horizontalLineShapes, verticalLineShapes, splitMode);
        }
    }
}
