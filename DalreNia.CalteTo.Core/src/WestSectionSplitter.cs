/*
 * Cuts the sections that CreateSectionSplitter sends here (numbers 7, 18, 19, 30 and 31, and
 * sections whose north and south sides differ from a mile by more than 5%) into quarters,
 * quarter-quarters and lots. It finds the same snapped boundary midpoints as NorthSectionSplitter
 * but swaps the roles of the lines: one center line becomes the vertical cut, and two joined pairs
 * of midpoints become the horizontal cuts. GetCutMultipolygonByLines then cuts the polygon and
 * deals the pieces into quarters.
 */
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    internal partial class WestSectionSplitter : SectionSplitter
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
            // Because GetShortestLine starts each path at its start vertex, this path runs from
            // rightTop to leftBottom, and the next one from leftTop to rightBottom. Their snapped
            // midpoints mark the ends of the upper horizontal cut.
            LineShape centerLeftLine = GetShortestLine(boundingPolygon, topLine.Vertices[0], bottomLine.Vertices[bottomLine.Vertices.Count - 1], unit);
            LineShape centerRightLine = GetShortestLine(boundingPolygon, topLine.Vertices[topLine.Vertices.Count - 1], bottomLine.Vertices[0], unit);

            Vertex centerTopLeftVertex = GetCenterVertex(boundingPolygon, unit, centerLeftLine, cornerPointTolerancePercentage);
            Vertex centerTopRightVertex = GetCenterVertex(boundingPolygon, unit, centerRightLine, cornerPointTolerancePercentage);
            Vertex centerBottomLeftVertex = GetCenterVertex(boundingPolygon, unit, bottomLine, cornerPointTolerancePercentage);
            Vertex centerBottomRightVertex = GetCenterVertex(boundingPolygon, unit, bottomLine, cornerPointTolerancePercentage);

            // The vertical cut runs from the snapped midpoint of the bottom line up to the
            // midpoint of centerRightLine, and it is added only for a whole section.
            LineShape centerLineShape = new LineShape(new Vertex[] { centerBottomRightVertex, centerTopRightVertex });
            Collection<LineShape> verticalLineShapes = new Collection<LineShape>();
            if (isSection)
            {
                verticalLineShapes.Add(centerLineShape);
            }

            LineShape centerRightToLeftVertexLine1 = new LineShape(new Vertex[] { centerTopLeftVertex, centerTopRightVertex });
            LineShape centerRightToLeftVertexLine2 = new LineShape(new Vertex[] { centerBottomRightVertex, centerBottomLeftVertex });

            // When isSection is false the vertical list is empty, so
            // GetCutHorizonalPolygonsByLines returns no pieces for any strip. The result then has
            // no quarters or lots, and GetQuarterPolygon throws for any district.
            Collection<LineShape> horizontalLineShapes = new Collection<LineShape>() { centerRightToLeftVertexLine1, centerRightToLeftVertexLine2 };
            return GetCutMultipolygonByLines(boundingPolygon, unit, horizontalLineShapes, verticalLineShapes, splitMode);
        }
    }
}
