using System;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Northwest corner section. Lines every 1320 ft from the south and east edges cut it into
    /// quarter-quarters, and the strips left along the north and west edges become lots.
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
            LineShape leftLine = GetShortestLine(boundingPolygon, leftBottom, leftTop, unit);
            LineShape rightLine = GetShortestLine(boundingPolygon, rightBottom, rightTop, unit);

            // Horizontal lines are laid from the south up, vertical lines from the east westward,
            // the order GetCutMultipolygonByLines assigns the pieces to quarters in.
            Collection<LineShape> horizontalLineShapes = GetStripLines(leftLine, rightLine, unit);
            Collection<LineShape> verticalLineShapes = GetStripLines(bottomLine, topLine, unit);
            return GetCutMultipolygonByLines(boundingPolygon, unit, horizontalLineShapes, verticalLineShapes, splitMode);
        }

        /// <summary>
        /// Joins the points 1320 ft, 2640 ft and so on from the first points of the two lines,
        /// while more than 1320 ft of the shorter line is left beyond them.
        /// </summary>
        private static Collection<LineShape> GetStripLines(LineShape line1, LineShape line2, GeographyUnit unit)
        {
            double maxLineLength = Math.Min(line1.GetLength(unit, DistanceUnit.Feet), line2.GetLength(unit, DistanceUnit.Feet));
            double distance;
            Collection<Vertex> vertices = new Collection<Vertex>();
            do
            {
                distance = 1320 * (vertices.Count / 2 + 1);
                vertices.Add(new Vertex(line1.GetPointOnALine(StartingPoint.FirstPoint, distance, unit, DistanceUnit.Feet)));
                vertices.Add(new Vertex(line2.GetPointOnALine(StartingPoint.FirstPoint, distance, unit, DistanceUnit.Feet)));
            } while (maxLineLength - distance > 1320d);
            return vertices.CreateLineShapes();
        }
    }
}
