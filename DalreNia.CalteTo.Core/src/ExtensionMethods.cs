/*
 * Splits polygons along a line and offers small shape helpers. The multipolygon CutByLine passes
 * each member polygon to the single-polygon CutByLine. That method builds a helper ring on one
 * side of the line and splits the polygon by intersecting it with the ring and subtracting the
 * ring from it. The corner lookups pick outer-ring vertices that lie furthest out along a
 * diagonal. CreateLineShapes pairs vertices into lines, and ToFeatures wraps polygons as features.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    internal static class ExtensionMethods
    {
        /// <summary>
        /// Keeps polygon order. A polygon the line misses is copied unchanged, and a polygon it
        /// crosses is replaced in place by its pieces. No polygons give an empty multipolygon.
        /// </summary>
        public static MultipolygonShape CutByLine(this MultipolygonShape multipolygon, LineShape line, GeographyUnit unit, CutDirection cutDirection)
        {
            MultipolygonShape newBaseShape = new MultipolygonShape();
            foreach (PolygonShape polygon in multipolygon.Polygons)
            {
                MultipolygonShape cuttedPolygons = CutByLine(polygon, line, unit, cutDirection);
                if (cuttedPolygons != null)
                {
                    foreach (PolygonShape newPolygon in cuttedPolygons.Polygons)
                    {
                        newBaseShape.Polygons.Add(newPolygon);
                    }
                }
                else
                {
                    newBaseShape.Polygons.Add(polygon);
                }
            }
            return newBaseShape;
        }

        /// <summary>
        /// Returns null when the line misses the polygon, so callers must handle null. The ring
        /// uses only the two extreme line vertices, so the cut follows the straight segment between
        /// them and ignores any bends. An unrecognised direction throws.
        /// </summary>
        public static MultipolygonShape CutByLine(this PolygonShape polygon, LineShape line, GeographyUnit unit, CutDirection cutDirection)
        {
            if (polygon.Intersects(line))
            {
                // The margin is 30% of the line length measured in feet. It is added to the
                // corners of the polygon's bounding box to push the helper ring beyond the
                // polygon, which a rotated polygon's own corner vertices do not bound.
                double lineLength = line.GetLength(unit, DistanceUnit.Feet);
                RectangleShape boundingBox = polygon.GetBoundingBox();
                Vertex lowerLeftVertex = new Vertex(boundingBox.LowerLeftPoint);
                Vertex lowerRightVertex = new Vertex(boundingBox.LowerRightPoint);
                Vertex upperLeftVertex = new Vertex(boundingBox.UpperLeftPoint);
                Vertex upperRightVertex;

                Vertex expandedLineFirstVertex = new Vertex();
                Vertex expandedLineLastVertex;

                switch (cutDirection)
                {
                    case CutDirection.Horizontally:
                        // The leftmost and rightmost line vertices; the ring's top edge runs
                        // between them.
                        Vertex firstVertex = line.Vertices.OrderBy(v => v.X).First();
                        Vertex lastVertex = line.Vertices.OrderBy(v => v.X).Last();

                        expandedLineFirstVertex.X = lowerLeftVertex.X - (lineLength * 0.3);
                        expandedLineFirstVertex.Y = lowerLeftVertex.Y - (lineLength * 0.3);

                        upperRightVertex = new Vertex();
                        // Despite its name, this is the lower-right bounding-box corner pushed
                        // right and down by the margin.
                        upperRightVertex.X = lowerRightVertex.X + (lineLength * 0.3);
                        upperRightVertex.Y = lowerRightVertex.Y - (lineLength * 0.3);

                        Vertex rightBottomVertex = new Vertex(upperRightVertex.X, lastVertex.Y);
                        Vertex leftTopVertex = new Vertex(expandedLineFirstVertex.X, firstVertex.Y);

                        // The ring goes out from the line's left end, down, across, up to the
                        // line's height and back along the line, so it covers all area below the
                        // segment. With box (0,0)-(10,10), line (0,5)-(10,5) and margin m it is
                        // (0,5), (-m,5), (-m,-m), (10+m,-m), (10+m,5), (10,5).
                        PolygonShape encompassingPolygon = new PolygonShape(new RingShape(new[] { firstVertex, leftTopVertex, expandedLineFirstVertex, upperRightVertex, rightBottomVertex, lastVertex, firstVertex }));
                        // The intersection gives the pieces below the line, and these are listed
                        // before the upper pieces.
                        MultipolygonShape lowerPolygons = (MultipolygonShape)encompassingPolygon.GetIntersection(polygon);
                        Collection<PolygonShape> newPolygons = new Collection<PolygonShape>();
                        foreach (PolygonShape lowerPolygon in lowerPolygons.Polygons)
                        {
                            newPolygons.Add(lowerPolygon);
                        }

                        // The part the ring does not cover lies above the line. When this is null,
                        // only the lower pieces are returned.
                        MultipolygonShape intersectedPolygon = polygon.GetDifference(encompassingPolygon);

                        if (intersectedPolygon != null)
                        {
                            foreach (PolygonShape upperPolygon in intersectedPolygon.Polygons)
                            {
                                newPolygons.Add(upperPolygon);
                            }
                        }

                        return new MultipolygonShape(newPolygons);

                    case CutDirection.Vertically:
                        // The topmost and bottommost line vertices; the ring's right edge runs
                        // between them.
                        Vertex firstVertexV = line.Vertices.OrderBy(v => v.Y).Last();
                        Vertex LastVertexV = line.Vertices.OrderBy(v => v.Y).First();

                        expandedLineFirstVertex.X = lowerLeftVertex.X - (lineLength * 0.3);
                        expandedLineFirstVertex.Y = lowerLeftVertex.Y - (lineLength * 0.3);

                        expandedLineLastVertex = new Vertex();
                        // The upper-left bounding-box corner pushed left and up by the margin.
                        expandedLineLastVertex.X = upperLeftVertex.X - (lineLength * 0.3);
                        expandedLineLastVertex.Y = upperLeftVertex.Y + (lineLength * 0.3);


                        Vertex leftBottomVertex = new Vertex(LastVertexV.X, expandedLineFirstVertex.Y);
                        Vertex rightTopVertex = new Vertex(firstVertexV.X, expandedLineLastVertex.Y);

                        // The ring covers all area left of the segment. With box (0,0)-(10,10),
                        // line (5,10)-(5,0) and margin m it is (5,10), (5,10+m), (-m,10+m),
                        // (-m,-m), (5,-m), (5,0).
                        encompassingPolygon = new PolygonShape(new RingShape(new[] { firstVertexV, rightTopVertex, expandedLineLastVertex, expandedLineFirstVertex, leftBottomVertex, LastVertexV, firstVertexV }));
                        Collection<PolygonShape> cutPolygons = new Collection<PolygonShape>();
                        // The left pieces come from the intersection and the right pieces from the
                        // difference. Either may be absent, and left pieces are listed first.
                        MultipolygonShape leftPolygons = (encompassingPolygon.GetIntersection(polygon)) as MultipolygonShape;
                        if (leftPolygons != null)
                        {
                            foreach (PolygonShape leftPolygon in leftPolygons.Polygons)
                            {
                                cutPolygons.Add(leftPolygon);
                            }
                        }
                        MultipolygonShape rightPolygons = (polygon.GetDifference(encompassingPolygon)) as MultipolygonShape;
                        if (rightPolygons != null)
                        {
                            foreach (PolygonShape rightPolygon in rightPolygons.Polygons)
                            {
                                cutPolygons.Add(rightPolygon);
                            }
                        }
                        return new MultipolygonShape(cutPolygons);

                    default:
                        throw new Exception("A cut direction must be specified.");
                }
            }
            return null;
        }


        /// <summary>
        /// Takes the outer-ring vertex with the smallest Y minus X. For the square
        /// (0,0),(10,0),(10,10),(0,10) the scores are 0, -10, 0, 10, so it gives (10,0). OrderBy is
        /// stable, so ties keep ring order, and holes are ignored.
        /// </summary>
        public static Vertex GetLowerRightVertex(this PolygonShape polygonShape)
        {
            return polygonShape.OuterRing.Vertices.OrderBy(v => v.Y - v.X).First();
        }

        /// <summary>
        /// Largest X plus Y, which is (10,10) with score 20 for that square.
        /// </summary>
        public static Vertex GetUpperRightVertex(this PolygonShape polygonShape)
        {
            return polygonShape.OuterRing.Vertices.OrderBy(v => v.Y + v.X).Last();
        }

        /// <summary>
        /// Smallest X plus Y, which is (0,0) for that square.
        /// </summary>
        public static Vertex GetLowerLeftVertex(this PolygonShape polygonShape)
        {
            return polygonShape.OuterRing.Vertices.OrderBy(v => v.Y + v.X).First();
        }

        /// <summary>
        /// Largest Y minus X, which is (0,10) with score 10 for that square.
        /// </summary>
        public static Vertex GetUpperLeftVertex(this PolygonShape polygonShape)
        {
            return polygonShape.OuterRing.Vertices.OrderBy(v => v.Y - v.X).Last();
        }

        /// <summary>
        /// Makes separate two-point lines from vertices 0-1, 2-3 and so on. It expects an even
        /// count, because with an odd count the last vertices[i + 1] read runs past the end. An
        /// empty collection gives no lines.
        /// </summary>
        public static Collection<LineShape> CreateLineShapes(this Collection<Vertex> vertices)
        {
            Collection<LineShape> lineShapes = new Collection<LineShape>();

            for (int i = 0; i < vertices.Count; i += 2)
            {
                lineShapes.Add(new LineShape(new[] { vertices[i], vertices[i + 1] }));
            }

            return lineShapes;
        }

        /// <summary>
        /// Makes one feature per polygon in input order, passing the same dictionary to each.
        /// </summary>
        public static Collection<Feature> ToFeatures(this Collection<PolygonShape> polygons, IDictionary<string, string> columnValues)
        {
            Collection<Feature> features = new Collection<Feature>();
            foreach (PolygonShape polygon in polygons)
            {
                Feature feature = new Feature(polygon, columnValues);
                features.Add(feature);
            }
            return features;
        }
    }
}
