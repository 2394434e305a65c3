/*
 * Cuts a polygon section into a grid of pieces along east-west and north-south lines. The north
 * and south edges are halved and then quartered with GetCenterVertex, giving three north-south
 * cuts. The east and west sides are marked every 1320 feet from their southern ends, giving
 * east-west cuts. When one side is more than 1320 feet longer than the other, extra cuts continue
 * up the longer side and end on the line through two north-edge points. Both sets of lines go to
 * GetCutMultipolygonByLines, which builds the result.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    internal partial class NorthSectionSplitter : SectionSplitter
    {
        protected override JeffersonianSplitPolygonResult SplitCore(Feature section, GeographyUnit unit, int cornerPointTolerancePercentage, JeffersonianSplitMode splitMode, bool isSection)
        {
            JeffersonianSplitPolygonResult result;
            // The section's shape must be a PolygonShape; for any other shape the as-cast yields
            // null before the corner lookups.
            PolygonShape sectionPolygon = section.GetShape() as PolygonShape;
            Vertex lowerRightVertex = sectionPolygon.GetLowerRightVertex();
            Vertex upperRightVertex = sectionPolygon.GetUpperRightVertex();
            Vertex lowerLeftVertex = sectionPolygon.GetLowerLeftVertex();
            Vertex upperLeftVertex = sectionPolygon.GetUpperLeftVertex();

            //get the four side lines
            LineShape upperLine = new LineShape(GetShortestLine(sectionPolygon, lowerRightVertex, upperRightVertex, unit).Vertices.OrderBy(v => v.Y));
            // Each side is the shortest boundary path between two corners, re-sorted into a fixed
            // direction: the east and west paths (upperLine, lowerLine) run south to north by Y,
            // and the south and north paths (rightLine, leftLine) run east to west by X.
            LineShape rightLine = new LineShape(GetShortestLine(sectionPolygon, lowerRightVertex, lowerLeftVertex, unit).Vertices.OrderByDescending(v => v.X));
            LineShape lowerLine = new LineShape(GetShortestLine(sectionPolygon, lowerLeftVertex, upperLeftVertex, unit).Vertices.OrderBy(v => v.Y));
            LineShape leftLine = new LineShape(GetShortestLine(sectionPolygon, upperLeftVertex, upperRightVertex, unit).Vertices.OrderByDescending(v => v.X));

            //calculate the division points
            Vertex upperCenterVertex = GetCenterVertex(sectionPolygon, unit, leftLine, cornerPointTolerancePercentage);
            // upperCenterVertex is the midpoint of the north path and lowerCenterVertex that of
            // the south path, both found with cornerPointTolerancePercentage.
            Vertex lowerCenterVertex = GetCenterVertex(sectionPolygon, unit, rightLine, cornerPointTolerancePercentage);

            LineShape upperCenterToLeftLine = GetShortestLine(sectionPolygon, upperCenterVertex, upperLeftVertex, unit);
            LineShape upperCenterToRightLine = GetShortestLine(sectionPolygon, upperCenterVertex, upperRightVertex, unit);
            LineShape lowerCenterToLeftLine = GetShortestLine(sectionPolygon, lowerCenterVertex, lowerLeftVertex, unit);
            LineShape lowerCenterToRightLine = GetShortestLine(sectionPolygon, lowerCenterVertex, lowerRightVertex, unit);

            // Halving each half of the north and south paths gives their quarter points; with the
            // two midpoints they mark three north-south cuts.
            Vertex upperCenterToCenterVertex = GetCenterVertex(sectionPolygon, unit, upperCenterToLeftLine, cornerPointTolerancePercentage);
            Vertex upperCenterToRightVertex = GetCenterVertex(sectionPolygon, unit, upperCenterToRightLine, cornerPointTolerancePercentage);
            Vertex lowerCenterToCenterVertex = GetCenterVertex(sectionPolygon, unit, lowerCenterToLeftLine, cornerPointTolerancePercentage);
            Vertex lowerCenterToRightVertex = GetCenterVertex(sectionPolygon, unit, lowerCenterToRightLine, cornerPointTolerancePercentage);


            // The paired east-west cuts go only as far as the shorter of the east and west sides,
            // so that each pair has a point on both sides.
            double maxLineLength = Math.Min(upperLine.GetLength(unit, DistanceUnit.Feet), lowerLine.GetLength(unit, DistanceUnit.Feet));

            double distance;

            Collection<Vertex> fromCenterVertices = new Collection<Vertex>();

            PointShape upperPointShape;
            PointShape rightPointShape;

            do
            {
                // Count is always even, so Count / 2 is the number of pairs laid so far. With a
                // 5280-foot shorter side, pairs are laid at 1320, 2640 and 3960 feet, and the loop
                // stops because 5280 - 3960 is not more than 1320. As a do-while, it lays at least
                // one pair.
                distance = 1320 * (fromCenterVertices.Count / 2 + 1);
                upperPointShape = upperLine.GetPointOnALine(StartingPoint.FirstPoint, distance, unit, DistanceUnit.Feet);
                rightPointShape = lowerLine.GetPointOnALine(StartingPoint.FirstPoint, distance, unit, DistanceUnit.Feet);
                fromCenterVertices.Add(new Vertex(upperPointShape));
                fromCenterVertices.Add(new Vertex(rightPointShape));
            } while (maxLineLength - distance > 1320d);

            double lineLengthDifference = upperLine.GetLength(unit, DistanceUnit.Feet) - lowerLine.GetLength(unit, DistanceUnit.Feet);

            // Example: an east side of 7920 feet and a west side of 5280 feet differ by 2640.
            // After the three pairs above (length 3960), points are added on the east side at 5280
            // and 6600 feet, and the loop stops since 7920 - 6600 is not more than 1320.
            if (Math.Abs(lineLengthDifference) > 1320d)
            {
                double totalLength = Math.Max(upperLine.GetLength(unit, DistanceUnit.Feet), lowerLine.GetLength(unit, DistanceUnit.Feet));
                double length = fromCenterVertices.Count / 2 * 1320;

                if (lineLengthDifference > 0)
                {
                    // a is the slope of the last east-west pair; each extra cut keeps that slope
                    // through the next point on the longer side.
                    double a = (fromCenterVertices[fromCenterVertices.Count - 1].Y - fromCenterVertices[fromCenterVertices.Count - 2].Y) / (fromCenterVertices[fromCenterVertices.Count - 1].X - fromCenterVertices[fromCenterVertices.Count - 2].X);

                    do
                    {
                        length += 1320d;

                        upperPointShape = upperLine.GetPointOnALine(StartingPoint.FirstPoint, length, unit, DistanceUnit.Feet);
                        double b = upperPointShape.Y - a * upperPointShape.X;

                        // The extra cut ends where it crosses the line through upperCenterVertex
                        // and upperCenterToCenterVertex, found by solving y = a x + b against y =
                        // centerSlope x + m.
                        double centerSlope = (upperCenterVertex.Y - upperCenterToCenterVertex.Y) / (upperCenterVertex.X - upperCenterToCenterVertex.X);
                        double m = upperCenterVertex.Y - centerSlope * upperCenterVertex.X;

                        double destinationX = (m - b) / (a - centerSlope);
                        double destinationY = centerSlope * destinationX + m;

                        var middelPoint = new PointShape(destinationX, destinationY);

                        fromCenterVertices.Add(new Vertex(upperPointShape));
                        fromCenterVertices.Add(new Vertex(middelPoint));
                    } while (totalLength - length > 1320d);
                }
                else
                {
                    // This is the mirror case for a longer west side: new points come from
                    // lowerLine, and the end points still lie on the line through the two
                    // north-edge points.
                    double a = (fromCenterVertices[fromCenterVertices.Count - 1].Y - fromCenterVertices[fromCenterVertices.Count - 2].Y) / (fromCenterVertices[fromCenterVertices.Count - 1].X - fromCenterVertices[fromCenterVertices.Count - 2].X);

                    do
                    {
                        length += 1320d;

                        rightPointShape = lowerLine.GetPointOnALine(StartingPoint.FirstPoint, length, unit, DistanceUnit.Feet);

                        double b = rightPointShape.Y - a * rightPointShape.X;

                        double centerSlope = (upperCenterVertex.Y - upperCenterToCenterVertex.Y) / (upperCenterVertex.X - upperCenterToCenterVertex.X);
                        double m = upperCenterVertex.Y - centerSlope * upperCenterVertex.X;

                        double destinationX = (m - b) / (a - centerSlope);
                        double destinationY = centerSlope * destinationX + m;

                        var middelPoint = new PointShape(destinationX, destinationY);

                        fromCenterVertices.Add(new Vertex(rightPointShape));
                        fromCenterVertices.Add(new Vertex(middelPoint));
                    } while (totalLength - length > 1320d);
                }
            }


            // fromCenterVertices holds the cut points as consecutive pairs and is the input from
            // which CreateLineShapes builds the east-west cuts.
            Collection<LineShape> sideLines = fromCenterVertices.CreateLineShapes();

            Collection<LineShape> middleLines = new Collection<LineShape>();
            // Each north-south cut joins a north-edge point to its south-edge counterpart, taken
            // in order: east quarter, midpoint, west quarter.
            middleLines.Add(new LineShape(new Vertex[2] { upperCenterToRightVertex, lowerCenterToRightVertex }));
            middleLines.Add(new LineShape(new Vertex[2] { upperCenterVertex, lowerCenterVertex }));
            middleLines.Add(new LineShape(new Vertex[2] { upperCenterToCenterVertex, lowerCenterToCenterVertex }));

            result = SectionSplitter.GetCutMultipolygonByLines(sectionPolygon, unit, sideLines, middleLines, splitMode);
            return result;
        }
    }
}
