/*
 * Splits a section polygon into parts for the west case of SectionSplitter by building two sets of
 * cutting lines and handing them to GetCutMultipolygonByLines. It takes the polygon's four corner
 * vertices, forms four edge lines between them, and finds center vertices on those edges and on
 * lines drawn from those centers to the corners. These centers make three fixed split lines.
 * Points placed every 1320 feet along rightLine and bottomLine, and past the shorter of the two
 * toward the line through the two edge centers, form the uniform cut lines.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    internal partial class WestSectionSplitter : SectionSplitter
    {
        protected override JeffersonianSplitPolygonResult SplitCore(Feature section, GeographyUnit unit, int cornerPointTolerancePercentage, JeffersonianSplitMode splitMode, bool isSection)
        {
            PolygonShape sectionShape = section.GetShape() as PolygonShape;
            Vertex lowerRightVertex = sectionShape.GetLowerRightVertex();
            Vertex upperRightVertex = sectionShape.GetUpperRightVertex();
            Vertex lowerLeftVertex = sectionShape.GetLowerLeftVertex();
            Vertex upperLeftVertex = sectionShape.GetUpperLeftVertex();

            // Each edge's vertices are re-sorted by Y or by descending X, so that its first point,
            // used as the measuring start below, sits at a fixed end.
            LineShape topLine = new LineShape(GetShortestLine(sectionShape, lowerRightVertex, upperRightVertex, unit).Vertices.OrderBy(v => v.Y));
            LineShape bottomLine = new LineShape(GetShortestLine(sectionShape, lowerRightVertex, lowerLeftVertex, unit).Vertices.OrderByDescending(v => v.X));
            LineShape leftLine = new LineShape(GetShortestLine(sectionShape, lowerLeftVertex, upperLeftVertex, unit).Vertices.OrderBy(v => v.Y));
            LineShape rightLine = new LineShape(GetShortestLine(sectionShape, upperLeftVertex, upperRightVertex, unit).Vertices.OrderByDescending(v => v.X));

            var topCenterVertex = GetCenterVertex(sectionShape, unit, topLine, cornerPointTolerancePercentage);
            // bottomCenterVertex is taken from leftLine. Together with topCenterVertex it also
            // defines the line that the extended points are projected onto below.
            var bottomCenterVertex = GetCenterVertex(sectionShape, unit, leftLine, cornerPointTolerancePercentage);

            //get the line of minimum distance
            var centerLineOfTopLine = GetShortestLine(sectionShape, topCenterVertex, upperRightVertex, unit);
            var centerLineOfBottomLine = GetShortestLine(sectionShape, topCenterVertex, lowerRightVertex, unit);
            var centerLineOfRightLine = GetShortestLine(sectionShape, bottomCenterVertex, upperLeftVertex, unit);
            var centerLineOfLeftLine = GetShortestLine(sectionShape, bottomCenterVertex, lowerLeftVertex, unit);

            //split these lines to get their center vertices.
            var leftCenterVertex = GetCenterVertex(sectionShape, unit, centerLineOfRightLine, cornerPointTolerancePercentage);
            var rightCenterVertex = GetCenterVertex(sectionShape, unit, centerLineOfLeftLine, cornerPointTolerancePercentage);
            var topCenterVertex2 = GetCenterVertex(sectionShape, unit, centerLineOfBottomLine, cornerPointTolerancePercentage);
            var bottomCenterVertex2 = GetCenterVertex(sectionShape, unit, centerLineOfTopLine, cornerPointTolerancePercentage);

            //generate the diverging lines
            var shortDistance = Math.Min(rightLine.GetLength(unit, DistanceUnit.Feet), bottomLine.GetLength(unit, DistanceUnit.Feet));
            // Points are paired by index: entries 2k and 2k+1 lie k+1 legs from the start of
            // rightLine and bottomLine. With a shorter edge of 5000 feet, the loop places pairs at
            // 1320, 2640 and 3960 feet and then stops, because 5000 - 3960 is not more than 1320.
            var legDistFT = 1320.0;
            double maxMarkerDistFT;
            var divergingVertices = new Collection<Vertex>();
            do
            {
                // Count / 2 is the number of pairs placed so far, so each pass moves one leg
                // further along.
                maxMarkerDistFT = legDistFT * (divergingVertices.Count / 2 + 1);

                var p1 = rightLine.GetPointOnALine(StartingPoint.FirstPoint, maxMarkerDistFT, unit, DistanceUnit.Feet);
                var p2 = bottomLine.GetPointOnALine(StartingPoint.FirstPoint, maxMarkerDistFT, unit, DistanceUnit.Feet);

                divergingVertices.Add(new Vertex(p1));
                divergingVertices.Add(new Vertex(p2));
            }
            while (shortDistance - maxMarkerDistFT > legDistFT);

            var dif = rightLine.GetLength(unit, DistanceUnit.Feet) - bottomLine.GetLength(unit, DistanceUnit.Feet);

            // Extension happens only when the two edges differ by more than one leg. With
            // rightLine at 7000 and bottomLine at 5000 feet, starting from 3960 it adds pairs at
            // 5280 and 6600 feet on rightLine. It stops there because 7000 - 6600 is 400.
            if (Math.Abs(dif) > legDistFT)
            {
                var longMax = Math.Max(rightLine.GetLength(unit, DistanceUnit.Feet), bottomLine.GetLength(unit, DistanceUnit.Feet));
                var startingLegDist = (divergingVertices.Count / 2) * legDistFT;
                // This is the slope of the last pair's line. Each extended line keeps this slope
                // through its new point, so later cuts stay parallel to the last uniform one.
                var startingLineSlope = (divergingVertices[divergingVertices.Count - 1].Y - divergingVertices[divergingVertices.Count - 2].Y) / (divergingVertices[divergingVertices.Count - 1].X - divergingVertices[divergingVertices.Count - 2].X);

                if (dif > 0.0)
                {
                    do
                    {
                        startingLegDist += legDistFT;

                        var point = rightLine.GetPointOnALine(StartingPoint.FirstPoint, startingLegDist, unit, DistanceUnit.Feet);
                        var startingLineConstant = point.Y - startingLineSlope * point.X;

                        var slope = (topCenterVertex.Y - bottomCenterVertex.Y) / (topCenterVertex.X - bottomCenterVertex.X);

                        var constant = topCenterVertex.Y - slope * topCenterVertex.X;

                        // Finds the intersection of y = startingLineSlope·x + startingLineConstant
                        // with y = slope·x + constant by equating the two and solving for x.
                        var newX = (constant - startingLineConstant) / (startingLineSlope - slope);
                        var newY = slope * newX + constant;

                        var newPoint = new PointShape(newX, newY);
                        divergingVertices.Add(new Vertex(point));
                        divergingVertices.Add(new Vertex(newPoint));
                    }
                    while (longMax - startingLegDist > legDistFT);
                }
                else
                {
                    do
                    {
                        startingLegDist += legDistFT;

                        // Same construction as the branch above, but stepping along bottomLine
                        // when it is the longer edge.
                        var point = bottomLine.GetPointOnALine(StartingPoint.FirstPoint, startingLegDist, unit, DistanceUnit.Feet);
                        double startingLineConstant = point.Y - startingLineSlope * point.X;

                        var slope = (topCenterVertex.Y - bottomCenterVertex.Y) / (topCenterVertex.X - bottomCenterVertex.X);

                        var constant = topCenterVertex.Y - slope * topCenterVertex.X;

                        var newX = (constant - startingLineConstant) / (startingLineSlope - slope);
                        var newY = slope * newX + constant;

                        var newPoint = new PointShape(newX, newY);
                        divergingVertices.Add(new Vertex(point));
                        divergingVertices.Add(new Vertex(newPoint));
                    }
                    while (longMax - startingLegDist > legDistFT);
                }
            }

            //make the cutting lines
            var uniformlySplitLines = divergingVertices.CreateLineShapes();

            // These three lines join center vertices. They are passed as their own collection,
            // alongside the uniform lines and splitMode.
            var splitLines = new Collection<LineShape>();
            splitLines.Add(new LineShape(new[] { rightCenterVertex, topCenterVertex2 }));
            splitLines.Add(new LineShape(new[] { bottomCenterVertex, topCenterVertex }));
            splitLines.Add(new LineShape(new[] { leftCenterVertex, bottomCenterVertex2 }));

            var result = GetCutMultipolygonByLines(sectionShape, unit, splitLines, uniformlySplitLines, splitMode);

            return result;
        }
    }
}
