/*
 * Checks and repairs feature geometry against topology rules. The two cluster-tolerance methods
 * change, in place, the line or polygon shapes taken from the input features. A snapping pass
 * merges vertices lying closer than the tolerance to their average. A cracking pass moves a vertex
 * and the nearest point on another shape's segment to their midpoint, and both passes repeat until
 * nothing moves. The other public rules leave their inputs alone and return error features. Most
 * of them filter by well-known type, index bounding boxes in an STR-tree, then confirm each
 * candidate with exact intersection, containment, union or difference calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NetTopologySuite.Geometries;
using GisSharpBlog.NetTopologySuite.Index.Strtree;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a class to valid against topologies.
    /// </summary>
    [Serializable()]
    public static class TopologyValidator
    {
        /// <summary>
        /// String form that LinesEndPointMustBeCoveredByPoints compares with the unioned point
        /// feature; when the union prints as this text, that rule reports nothing.
        /// </summary>
        private const string GEOMEMPTY = "GEOMETRYCOLLECTION EMPTY";
        /// <summary>
        /// Work counter for the cluster-tolerance passes. Both public cluster-tolerance methods
        /// reset it to zero and the helpers below increment it. Being static, one value is shared
        /// by every caller of the class at once.
        /// </summary>
        private static int stepCount = 0;
        private static string crackingStepLabel = "Cracking";
        private static string updateStepLabel = "Snapping";
        
        /// <summary>
        /// check if the lines are larger than the given cluster tolerance.
        /// </summary>
        /// <param name="lineFeatures">The lines that need to be updated</param>
        /// <param name="tolerance">the cluster tolerance</param>
        /// <returns>the updated features, it will be empty, if the features don't need update</returns>
        public static Collection<Feature> LinesMustBeLargerThanClusterTolerance(IEnumerable<Feature> lineFeatures, double tolerance)
        {
            // Multilines are split into their member lines, so each part is snapped and cracked on
            // its own and comes back as a separate feature.
            Collection<LineShape> lineShapesToCheck = GetLinesFromFeatures(lineFeatures);

            // The loop alternates two phases. Snapping runs every round; cracking runs only after
            // a snapping round that moved nothing. The loop ends when a snapping round and the
            // cracking that follows it both report no change.
            bool stop = false;
            stepCount = 0;
            while (!stop)
            {
                stepCount++;
                // True only when no vertex was moved in this snapping round.
                stop = UpdateVerticesForClusterTolerance(lineShapesToCheck, tolerance);

                // Snapping can leave consecutive equal vertices in a line; they are collapsed here
                // so each line keeps one copy of each position in a row.
                RemoveCombinedNeighborVertexesInSameLineShape(lineShapesToCheck);
                // A line whose vertices all coincide has shrunk to a single position; it is
                // dropped from the working set and so from the result.
                Collection<LineShape> lines = GetSpareLines(lineShapesToCheck);
                if (lines.Count > 0)
                {
                    foreach (LineShape line in lines)
                    {
                        if (lineShapesToCheck.Contains(line))
                        {
                            lineShapesToCheck.Remove(line);
                        }
                    }
                }
                // For example, with tolerance 1, two lines whose nearest vertices are 0.3 apart
                // are merged by snapping in round one. In round two their distance is 0, which
                // snapping ignores, so stop becomes true and cracking is tried.
                if (stop)
                {
                    stepCount++;
                    // Cracking returns false right after its first change, so control goes back to
                    // snapping before any further crack is attempted.
                    stop = CrackingForClusterTolerance(lineShapesToCheck, tolerance);
                }
            }

            // Each remaining line shape becomes its own feature, in working-list order.
            return GetFeaturesFromShapes(lineShapesToCheck);
        }


        /// <summary>
        /// check if the polygons are larger than the given cluster tolerance.
        /// </summary>
        /// <param name="polygonFeatures">the polygon features.</param>
        /// <param name="tolerance">the cluster tolerance.</param>
        /// <returns>the updated polygon features.</returns>
        public static Collection<Feature> PolygonsMustBeLargerThanClusterTolerance(IEnumerable<Feature> polygonFeatures, double tolerance)
        {
            // Working list of the polygons from the input. A multipolygon is split so that each
            // member polygon is processed and returned on its own.
            Collection<PolygonShape>polygonShapesDif = new Collection<PolygonShape>();
            Validators.CheckParameterIsNotNull(polygonFeatures, "polygonFeatures");
            
            try
            {
                // Only Polygon and Multipolygon features are gathered; features of any other type
                // are ignored.
                foreach (Feature feature in polygonFeatures)
                {
                    if (feature.GetWellKnownType() == WellKnownType.Multipolygon)
                    {
                        foreach (PolygonShape polygon in ((MultipolygonShape)feature.GetShape()).Polygons)
                        {
                            polygonShapesDif.Add(polygon);
                        }
                    }
                    else if (feature.GetWellKnownType() == WellKnownType.Polygon)
                    {
                        polygonShapesDif.Add((PolygonShape)feature.GetShape());
                    }
                }
            }
            catch
            { }


            // Snapping repeats until a whole pass over every ring moves no vertex.
            bool stop = false;
            stepCount = 0;
            while (!stop)
            {
                stepCount++;
                stop = UpdateVerticesForPolygonClusterTolerance(polygonShapesDif, tolerance);
            }

            // Cracking starts only after snapping has settled. Unlike the line rule, the two
            // phases do not alternate: once cracking starts, snapping is not run again.
            stop = false;
            while (!stop)
            {
                stepCount++;
                // Each call stops after the first ring in which a vertex moved, so the loop runs
                // once per cracked ring plus one final call that finds nothing.
                stop = CrackingForPolygonClusterTolerance(polygonShapesDif, tolerance);
            }
            
            // Every polygon becomes a separate feature, including those that came from one
            // multipolygon.
            Collection<Feature> results = new Collection<Feature>();
            foreach (PolygonShape item in polygonShapesDif)
            {
                results.Add(item.GetFeature());
            }

            return results;
           
        }

        #region Private LinesMustBeLargerThanClusterTolerance

        /// <summary>
        /// Collects lines whose vertices all equal the first one, meaning lines with no length left
        /// after snapping. A one-vertex line also qualifies, because the inner loop never runs.
        /// </summary>
        private static Collection<LineShape> GetSpareLines(IList intersectingLines)
        {
            Collection<LineShape> spareLines = new Collection<LineShape>();
            bool lineNeedRemove;
            Vertex vertex;
            foreach (LineShape lineShape in intersectingLines)
            {
                lineNeedRemove = true;
                vertex = lineShape.Vertices[0];
                for (int i = 1; i < lineShape.Vertices.Count; i++)
                {
                    // A single vertex that differs from the first is enough to keep the line.
                    if (lineShape.Vertices[i] != vertex)
                    {
                        lineNeedRemove = false;
                        break;
                    }
                }
                if (lineNeedRemove)
                {
                    spareLines.Add(lineShape);
                }
            }

            return spareLines;
        }

        /// <summary>
        /// Drops each vertex that equals its predecessor, for example A,A,B,B,B becomes A,B. It
        /// walks backwards so that RemoveAt does not shift indexes still to be visited.
        /// </summary>
        private static void RemoveCombinedNeighborVertexesInSameLineShape(Collection<LineShape> results)
        {
            int vertexesCount;
            foreach (LineShape lineShapeResult in results)
            {
                vertexesCount = lineShapeResult.Vertices.Count;
                // i stops at 1 because the first vertex has no predecessor to compare with.
                for (int i = vertexesCount - 1; i > 0; i--)
                {
                    if (lineShapeResult.Vertices[i] == lineShapeResult.Vertices[i - 1])
                    {
                        lineShapeResult.Vertices.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps each line shape in the working list back into a feature, keeping the list order.
        /// </summary>
        private static Collection<Feature> GetFeaturesFromShapes(Collection<LineShape> results)
        {
            Collection<Feature> features = new Collection<Feature>();
            foreach (LineShape lineShapeResult in results)
            {
                features.Add(lineShapeResult.GetFeature());
            }
            return features;
        }

        /// <summary>
        /// Extracts line shapes from Line and Multiline features and ignores other types; a
        /// multiline contributes each of its member lines.
        /// </summary>
        private static Collection<LineShape> GetLinesFromFeatures(IEnumerable<Feature> lineFeatures)
        {
            Collection<LineShape> lineShapesToCheck = new Collection<LineShape>();
            try
            {
                foreach (Feature feature in lineFeatures)
                {
                    if (feature.GetWellKnownType() == WellKnownType.Multiline)
                    {
                        foreach (LineShape polygon in ((MultilineShape)feature.GetShape()).Lines)
                        {
                            lineShapesToCheck.Add(polygon);
                        }
                    }
                    else if (feature.GetWellKnownType() == WellKnownType.Line)
                    {
                        lineShapesToCheck.Add((LineShape)feature.GetShape());
                    }
                }
            }
            catch
            { }

            return lineShapesToCheck;
        }

        /// <summary>
        /// Looks for a vertex that lies strictly within tolerance of another line at a point that
        /// is not one of either line's vertices. It moves both the vertex and that point to their
        /// midpoint. Returns false immediately after the first such change, and true after a full
        /// scan without one.
        /// </summary>
        private static bool CrackingForClusterTolerance(Collection<LineShape> lineShapes, double tolerance)
        {
            bool noClusterTolerance = true;
            // Distances are compared squared, which avoids a square root per test; for example
            // tolerance 0.5 gives 0.25.
            double squareTolerance = tolerance * tolerance;

            // Each line is indexed by its bounding box. A query returns the lines whose box meets
            // the vertex's search square, and the exact closest-point test below then confirms
            // them.
            STRtree spatialTree = BuildRTreeIndex(lineShapes);

            // With a single line there is nothing to crack against, so the pass reports no change.
            if (lineShapes.Count == 1)
            {
                return true;
            }

            // Vertices already handled are skipped. Because Contains compares vertices by value, a
            // position shared by several lines is tested only once per pass.
            Collection<Vertex> checkedVertices = new Collection<Vertex>();
            foreach (LineShape lineShape in lineShapes)
            {
                for (int i = 0; (i < lineShape.Vertices.Count); i++)
                {
                    Vertex vertex = lineShape.Vertices[i];
                    if (checkedVertices.Contains(vertex))
                    {
                        continue;
                    }
                    // Square of half-width tolerance around the vertex. Envelope sorts each
                    // coordinate pair itself, so passing the larger y first still yields a valid
                    // box.
                    Envelope bBox = new Envelope(vertex.X - tolerance, vertex.X + tolerance, vertex.Y + tolerance, vertex.Y - tolerance);

                    IList intersectingLines = (IList)spatialTree.Query(bBox);
                    EllipseShape ellipseShape = new EllipseShape(new Feature(vertex), tolerance);
                    Feature centerFeature = new Feature(ellipseShape);

                    stepCount++;

                    // Removes the vertex's own line from the candidates, scanning backwards so
                    // RemoveAt keeps the remaining indexes valid. The match is by Id, so any other
                    // line that carries the same Id is dropped too.
                    for (int j = intersectingLines.Count - 1; j >= 0; j--)
                    {
                        if (intersectingLines.Count == 0)
                        {
                            break;
                        }
                        if (((LineShape)intersectingLines[j]).Id == lineShape.Id)
                        {
                            intersectingLines.RemoveAt(j);
                        }
                    }

                    foreach (LineShape intersectingLine in intersectingLines)
                    {
                        // Nearest point on the candidate line to the vertex; it may lie inside a
                        // segment rather than on a vertex.
                        var closestPoint = intersectingLine.GetClosestPointTo(new PointShape(vertex), GeographyUnit.Meter);
                        stepCount++;
                        double squareDistance = Math.Pow(vertex.X - closestPoint.X, 2) + Math.Pow(vertex.Y - closestPoint.Y, 2);
                        // A zero distance means the vertex already lies on the line, so it needs
                        // no crack. The strict less-than leaves a point exactly at the tolerance
                        // untouched.
                        if (squareDistance != 0 && squareDistance < squareTolerance)
                        {
                            // If the closest point is already a vertex of either line, this is
                            // vertex-to-vertex closeness, which the snapping pass deals with, so
                            // no crack is made here.
                            if (lineShape.Vertices.Contains(new Vertex(closestPoint)) || intersectingLine.Vertices.Contains(new Vertex(closestPoint)))
                            {
                                continue;
                            }
                            // UpdateLineShapes fails when no segment of the candidate is accepted
                            // as holding the closest point; that candidate is then skipped.
                            if (!UpdateLineShapes(vertex, lineShape, i, intersectingLine, closestPoint))
                            {
                                continue;
                            }
                            noClusterTolerance = false;
                            stepCount++;

                            if (!checkedVertices.Contains(lineShape.Vertices[i]))
                            {
                                checkedVertices.Add(lineShape.Vertices[i]);
                            }

                            // Line count before cut lines are removed; it is compared afterwards
                            // only to bump the step counter.
                            int tempCount = lineShapes.Count;

                            // When the line with more vertices contains the other, the other is
                            // tagged Cut. If both have the same number of vertices, the current
                            // line is the one that can be tagged.
                            SetCutInformation(lineShape, intersectingLine);

                            // Drops every line whose Tag text contains Cut. k is decremented after
                            // RemoveAt so that the element shifted into slot k is not skipped.
                            for (int k = 0; k < lineShapes.Count; k++)
                            {
                                if (lineShapes[k].Tag != null)
                                {
                                    if (lineShapes[k].Tag.ToString().Contains("Cut"))
                                    {
                                        lineShapes.RemoveAt(k);
                                        k--;
                                    }
                                }
                            }

                            spatialTree = BuildRTreeIndex(lineShapes);

                            if (lineShapes.Count < tempCount)
                            {
                                stepCount++;
                            }
                            // Returns false after the first crack so that the caller runs snapping
                            // again on the changed geometry before trying another crack.
                            return noClusterTolerance;
                        }
                    }

                    // A vertex with no crackable neighbour is recorded, so later occurrences of
                    // the same position in any line are skipped.
                    if (!checkedVertices.Contains(vertex))
                    {
                        checkedVertices.Add(vertex);
                    }
                }
            }
            // Reached only when nothing was cracked in this pass. It still clears lines tagged
            // Cut, backing i up after each removal.
            for (int i =0; i<lineShapes.Count; i++)
            {
                if (lineShapes[i].Tag != null)
                {
                    if (lineShapes[i].Tag.ToString().Contains("Cut"))
                    {
                        lineShapes.RemoveAt(i);
                        i--;
                    }
                }
            }

            return noClusterTolerance;
        }

        /// <summary>
        /// Tags the line with fewer vertices as Cut when the other line's geometry contains it; on
        /// a tie in vertex count, lineShape is the one tested. Returns whether a tag was set.
        /// </summary>
        private static bool SetCutInformation(LineShape lineShape, LineShape intersectingLine)
        {
            bool succeed = false;
            LineShape toBeContained, toContain;
            if (lineShape.Vertices.Count > intersectingLine.Vertices.Count)
            {
                toBeContained = lineShape;
                toContain = intersectingLine;
            }
            else
            {
                toBeContained = intersectingLine;
                toContain = lineShape;
            }
            if (toBeContained.Contains(toContain))
            {
                toContain.Tag = "Cut";
                return true;
            }
            return succeed;
        }
        
        /// <summary>
        /// Finds the first segment of the closest line that IsPointOnTheLine accepts for the
        /// closest point, then moves the current vertex and that point to their midpoint. Example:
        /// vertex (0.8,1.2) and closest point (1,1) on segment (0,0)-(2,2) give (0.9,1.1). That
        /// midpoint is inserted after (0,0) and also replaces the current vertex. Returns false
        /// when no segment matches.
        /// </summary>
        private static bool UpdateLineShapes(Vertex currentVertex, LineShape currentLineShape, int currentVertexIndex, LineShape closestLineShape, PointShape closestPoint)
        {
            for (int i = 0; i < closestLineShape.Vertices.Count - 1; i++)
            {
                if (IsPointOnTheLine(closestLineShape.Vertices[i], closestLineShape.Vertices[i + 1], closestPoint))
                {
                    Vertex newVertex = new Vertex((currentVertex.X + closestPoint.X) / 2, (currentVertex.Y + closestPoint.Y) / 2);

                    // If the point is exactly a segment end, that vertex is replaced rather than a
                    // new one being inserted, so the line gains no duplicate vertex.
                    if (closestLineShape.Vertices[i] == new Vertex(closestPoint))
                    {
                        closestLineShape.Vertices[i] = newVertex;
                    }
                    else if (closestLineShape.Vertices[i + 1] == new Vertex(closestPoint))
                    {
                        closestLineShape.Vertices[i + 1] = newVertex;
                    }
                    else
                    {
                        // Otherwise the segment is split: the midpoint becomes a new vertex
                        // between the two ends, and the closest line grows by one vertex.
                        closestLineShape.Vertices.Insert(i + 1, newVertex);
                    }

                    // The current line keeps its vertex count, so currentVertexIndex still points
                    // at the vertex being moved.
                    currentLineShape.Vertices[currentVertexIndex] = newVertex;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when middle lies in the closed range between start and end, in either order; for
        /// example (5, 3, 1) is true and (1, 0, 5) is false.
        /// </summary>
        private static bool IsPointBetween(double start, double middle, double end)
        {
            if (middle >= start && middle <= end || middle >= end && middle <= start)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Treats the point as on the segment when its offset ratio from the start (x offset
        /// divided by y offset) matches the segment's ratio, and its x lies between the segment's x
        /// values. Example: start (0,0), end (4,2), point (2,1) gives ratios 2 and 2, and x 2 lies
        /// in [0,4], so the result is true.
        /// </summary>
        private static bool IsPointOnTheLine(Vertex startVertex, Vertex endVertex, PointShape point)
        {
            bool isOnLine = false;

            // A zero-length segment has no direction, since its own ratio would be 0/0, so only a
            // point exactly equal to it counts as on it.
            if (startVertex.X == endVertex.X && startVertex.Y == endVertex.Y)
            {
                if (startVertex.X == point.X && startVertex.Y == point.Y)
                {
                    isOnLine = true;
                }
                else
                {
                    isOnLine = false;
                }
            }
            else if (Math.Round((point.X - startVertex.X) / (point.Y - startVertex.Y), 6) == Math.Round((endVertex.X - startVertex.X) / (endVertex.Y - startVertex.Y), 6))
            {
                if (IsPointBetween(startVertex.X, point.X, endVertex.X))
                {
                    isOnLine = true;
                }
            }
            return isOnLine;
        }

        #endregion

        #region Private PolygonsMustBeLargerThanClusterTolerance
       
        /// <summary>
        /// Snapping step for one ring. For each vertex not yet handled, it gathers every vertex of
        /// nearby polygons' rings that lies strictly within tolerance. It then moves all of them,
        /// together with this vertex, to their average. The checked and updated lists are shared
        /// with the caller across all rings of the pass. noClusterTolerance is set to false when
        /// anything moves.
        /// </summary>
        private static bool UpdateRing(IEnumerable<PolygonShape> polygonShapes, RingShape ringShape, double tolerance, Collection<Vertex> checkedVertices,
                            Collection<Vertex> updatedVertices, STRtree rTree, ref bool noClusterTolerance)
        {
            double squareTolerance = tolerance * tolerance;
            for (int i = 0; i < ringShape.Vertices.Count; i++)
            {
                Vertex vertex = ringShape.Vertices[i];
                // The last vertex is skipped because a ring repeats its first vertex at the end;
                // the code below keeps that closing vertex equal to the first whenever the first
                // moves.
                if (updatedVertices.Contains(vertex) || checkedVertices.Contains(vertex) || i == ringShape.Vertices.Count - 1)
                {
                    continue;
                }
                Feature centerFeature = new Feature(new EllipseShape(new Feature(vertex), tolerance));

                stepCount++;

                // Pairs of ring and vertex index to move. They are collected from every candidate
                // polygon, including this vertex's own polygon, since the query does not exclude
                // it; close vertices in the same ring therefore merge as well.
                Collection<KeyValuePair<RingShape, int>> toBeUpdated = new Collection<KeyValuePair<RingShape, int>>();
                Collection<PointShape> pendingUpdatedVertex = new Collection<PointShape>();
                // Square of half-width tolerance around the vertex; Envelope orders each
                // coordinate pair itself.
                Envelope bBox = new Envelope(vertex.X - tolerance, vertex.X + tolerance, vertex.Y + tolerance, vertex.Y - tolerance);

                IList intersectingPolys = rTree.Query(bBox);
                foreach (PolygonShape element in intersectingPolys)
                {
                    if (IntersectWithRing(polygonShapes, element.OuterRing, vertex, squareTolerance, centerFeature, pendingUpdatedVertex, toBeUpdated))
                    {
                        return true;
                    }
                    // Inner rings (holes) of each candidate are searched as well as its outer
                    // ring.
                    foreach (RingShape innerRing in element.InnerRings)
                    {
                        if (IntersectWithRing(polygonShapes, innerRing, vertex, squareTolerance, centerFeature, pendingUpdatedVertex, toBeUpdated))
                        {
                            return true;
                        }
                    }
                }
                if (toBeUpdated.Count > 0)
                {

                    // The sums start with the current vertex, which is why the divisor below is
                    // the neighbour count plus one.
                    double sumX = vertex.X, sumY = vertex.Y;
                    foreach (KeyValuePair<RingShape, int> item in toBeUpdated)
                    {
                        sumX += item.Key.Vertices[item.Value].X;
                        sumY += item.Key.Vertices[item.Value].Y;
                    }
                    // Example: vertex (0,0) with neighbours (0.2,0) and (0.1,0.3) gives sums 0.3
                    // and 0.3 over 3 points, so the new position is (0.1,0.1).
                    double newX = sumX / (toBeUpdated.Count + 1);
                    double newY = sumY / (toBeUpdated.Count + 1);

                    Vertex newVertex = new Vertex(newX, newY);
                    ringShape.Vertices[i] = newVertex;

                    // When the moved vertex is the ring's first, the closing vertex is set as well
                    // so the ring stays closed.
                    if (i == 0 || i == ringShape.Vertices.Count - 1)
                    {
                        ringShape.Vertices[0] = ringShape.Vertices[ringShape.Vertices.Count - 1] = newVertex;
                    }

                    // Every collected neighbour moves to the same new point, and each of their
                    // rings is kept closed too.
                    UpdateCachedRings(toBeUpdated, newVertex);

                    noClusterTolerance = false;
                    rTree = BuildRTreeIndex(polygonShapes);

                    // The new position is recorded as updated and checked, so any vertex that now
                    // sits there is skipped for the rest of the pass instead of being snapped
                    // again.
                    updatedVertices.Add(newVertex);
                    if (!checkedVertices.Contains(newVertex))
                    {
                        checkedVertices.Add(newVertex);
                    }
                    if (toBeUpdated.Count > 0)
                    {
                        stepCount++;
                    }
                }
                else
                {
                    // A vertex with no neighbour in tolerance is marked checked, so equal vertices
                    // elsewhere are not tested again in this pass.
                    if (!checkedVertices.Contains(vertex))
                    {
                        checkedVertices.Add(vertex);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Appends to both pending collections every vertex of the ring that lies strictly within
        /// tolerance of the given vertex but not on it. For example, with tolerance 1 (squared 1),
        /// a vertex 0.5 away (squared 0.25) is taken and one exactly 1 away is not.
        /// </summary>
        private static bool IntersectWithRing(IEnumerable<PolygonShape> polygonShapes, RingShape ringShape, Vertex vertex, double squareTolerance, Feature feature,
                                             Collection<PointShape> pendingUpdatedVertex, Collection<KeyValuePair<RingShape, int>> pendingUpdatedVertexIndex)
        {
            for (int i = 0; i < ringShape.Vertices.Count; i++)
            {
                // The closing vertex duplicates the first one, so it is skipped to avoid
                // collecting the same position twice.
                if (i == ringShape.Vertices.Count - 1)
                {
                    continue;
                }
                Vertex ringVertex = ringShape.Vertices[i];

                double squareDistance = Math.Pow(vertex.X - ringVertex.X, 2) + Math.Pow(vertex.Y - ringVertex.Y, 2);

                if (squareDistance != 0 && squareDistance < squareTolerance)
                {
                    stepCount++;
                    pendingUpdatedVertexIndex.Add(new KeyValuePair<RingShape, int>(ringShape, i));
                    pendingUpdatedVertex.Add(new PointShape(ringShape.Vertices[i]));
                }
                else
                {
                    stepCount++;
                }
            }
            return false;
        }

        /// <summary>
        /// One snapping pass over every ring of every polygon, outer rings before holes. The
        /// checked and updated vertex lists are shared so that a position is handled only once per
        /// pass. Returns true only when no vertex moved.
        /// </summary>
        private static bool UpdateVerticesForPolygonClusterTolerance(IEnumerable<PolygonShape> polygonShapes, double tolerance)
        {
            bool noClusterTolerance = true;

            STRtree rTree = BuildRTreeIndex(polygonShapes);

            Collection<Vertex> checkedVertices = new Collection<Vertex>();
            Collection<Vertex> updatedVertices = new Collection<Vertex>();

            foreach (PolygonShape polygon in polygonShapes)
            {
                if (UpdateRing(polygonShapes, polygon.OuterRing, tolerance, checkedVertices, updatedVertices, rTree, ref noClusterTolerance))
                {
                    return true;
                }
                foreach (RingShape innerRing in polygon.InnerRings)
                {
                    if (UpdateRing(polygonShapes, innerRing, tolerance, checkedVertices, updatedVertices, rTree, ref noClusterTolerance))
                    {
                        return true;
                    }
                }
            }

            return noClusterTolerance;
        }

        /// <summary>
        /// Moves each recorded line vertex to the new position. The stored indexes are still valid
        /// because no vertices are inserted or removed between recording and this call.
        /// </summary>
        private static void UpdateCachedLines(Collection<KeyValuePair<LineShape, int>> linesCache, Vertex newVertex)
        {
            foreach (KeyValuePair<LineShape, int> updatedLineShape in linesCache)
            {
                updatedLineShape.Key.Vertices[updatedLineShape.Value] = newVertex;
            }
        }

        /// <summary>
        /// Moves each recorded ring vertex to the new position. When the index is the first or
        /// last, both ends are set so the ring stays closed.
        /// </summary>
        private static void UpdateCachedRings(Collection<KeyValuePair<RingShape, int>> ringsCache, Vertex newVertex)
        {
            int vertexIndex;
            foreach (KeyValuePair<RingShape, int> updatedRingShape in ringsCache)
            {
                vertexIndex = updatedRingShape.Value;
                updatedRingShape.Key.Vertices[vertexIndex] = newVertex;
                if (vertexIndex == 0 || vertexIndex == updatedRingShape.Key.Vertices.Count - 1)
                {
                    updatedRingShape.Key.Vertices[0] = updatedRingShape.Key.Vertices[updatedRingShape.Key.Vertices.Count - 1] = newVertex;
                }
            }
        }

        /// <summary>
        /// Cracking pass for polygons. It walks each polygon's outer ring and then its holes, and
        /// returns false as soon as a ring reports a change. After a full pass without one, it
        /// removes polygons tagged Cut and returns true.
        /// </summary>
        private static bool CrackingForPolygonClusterTolerance(Collection<PolygonShape> polygons, double tolerance)
        {
            bool noClusterTolerance = true;

            double squareTolerance = tolerance * tolerance;
            STRtree spatialTree = BuildRTreeIndex(polygons);

            // With a single polygon there is nothing to crack against, so the pass reports no
            // change.
            if (polygons.Count == 1)
            {
                return true;
            }

            // Shared by every ring in the pass, so a vertex position already handled is not tested
            // again.
            Collection<Vertex> checkedVertices = new Collection<Vertex>();

            foreach (PolygonShape polygon in polygons)
            {
                if (CrackingForRingClusterTolerance(polygons, polygon, polygon.OuterRing, tolerance, spatialTree, checkedVertices, squareTolerance, ref noClusterTolerance))
                {
                    return true;
                }
                // The ring helper reports a change only through noClusterTolerance, so the pass
                // stops after the first ring in which it became false.
                if (!noClusterTolerance)
                {
                    return noClusterTolerance;
                }
                foreach (RingShape innerRing in polygon.InnerRings)
                {
                    if (CrackingForRingClusterTolerance(polygons, polygon, innerRing, tolerance, spatialTree, checkedVertices, squareTolerance, ref noClusterTolerance))
                    {
                        return true;
                    }
                    if (!noClusterTolerance)
                    {
                        return noClusterTolerance;
                    }
                }

            }
            // Removes polygons whose Tag text contains Cut, backing i up after each RemoveAt so
            // that the shifted element is still visited.
            for (int i = 0; i < polygons.Count; i++)
            {
                if (polygons[i].Tag != null)
                {
                    if (polygons[i].Tag.ToString().Contains("Cut"))
                    {
                        polygons.RemoveAt(i);
                        i--;
                    }
                }
            }

            return noClusterTolerance;
        }

        /// <summary>
        /// For each vertex of the ring except the closing one, it queries nearby polygons and drops
        /// its own polygon and any polygon that already has this exact vertex. For each remaining
        /// polygon whose nearest point lies strictly within tolerance, it moves the vertex and that
        /// point to their midpoint. Unlike the line version it keeps scanning after a change, and
        /// noClusterTolerance takes the outcome of each update attempt.
        /// </summary>
        private static bool CrackingForRingClusterTolerance(IEnumerable<PolygonShape> polygons, PolygonShape polygon, RingShape ringShape, double tolerance, STRtree rTree, Collection<Vertex> checkedVertices, double squareTolerance, ref bool noClusterTolerance)
        {
            // Stops before the last vertex, which repeats the first.
            for (int i = 0; (i < ringShape.Vertices.Count - 1); i++)
            {
                Vertex vertex = ringShape.Vertices[i];
                if (checkedVertices.Contains(vertex))
                {
                    continue;
                }
                // Search square of half-width tolerance around the vertex.
                Envelope bBox = new Envelope(vertex.X - tolerance, vertex.X + tolerance, vertex.Y + tolerance, vertex.Y - tolerance);

                IList intersectingPolys = rTree.Query(bBox);
                EllipseShape ellipseShape = new EllipseShape(new Feature(vertex), tolerance);
                Feature centerFeature = new Feature(ellipseShape);

                stepCount++;

                // Drops the vertex's own polygon, by Id, and any polygon that has this exact
                // vertex in one of its rings.
                RemoveRedundentPolygons(polygon.Id, vertex, intersectingPolys);
                foreach (PolygonShape intersectingPolygon in intersectingPolys)
                {
                    // Nearest point on the candidate polygon to the vertex; a null result is
                    // skipped below.
                    var closestPoint = intersectingPolygon.GetClosestPointTo(new PointShape(vertex), GeographyUnit.Meter);
                    stepCount++;
                    if (closestPoint != null)
                    {
                        double squareDistance = Math.Pow(vertex.X - closestPoint.X, 2) + Math.Pow(vertex.Y - closestPoint.Y, 2);

                        if (squareDistance != 0 && squareDistance < squareTolerance)
                        {
                            // If the nearest point is already a vertex of this ring, no crack is
                            // made.
                            if (ringShape.Vertices.Contains(new Vertex(closestPoint)))
                            {
                                continue;
                            }
                            noClusterTolerance = !UpdatePolygonShapes(vertex, ringShape, i, intersectingPolygon, closestPoint);

                            // Records the vertex now at index i, which is the midpoint when the
                            // update succeeded, so that position is not cracked again in this
                            // pass.
                            if (!checkedVertices.Contains(ringShape.Vertices[i]))
                            {
                                checkedVertices.Add(ringShape.Vertices[i]);
                            }

                            // Marks rings of the two polygons as Cut when they match vertex for
                            // vertex; see SetRingCutInformation.
                            SetPolygonCutInformation(polygon, intersectingPolygon);

                            rTree = BuildRTreeIndex(polygons);
                            stepCount++;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Filters the query results in place, walking backwards so RemoveAt does not disturb
        /// indexes not yet read. A candidate is removed when its Id equals id or when any of its
        /// rings contains the vertex exactly. The inner-ring loop breaks after a removal so the
        /// same index is not removed twice.
        /// </summary>
        private static void RemoveRedundentPolygons(string id, Vertex vertex, IList intersectingPolys)
        {
            for (int i = intersectingPolys.Count - 1; i >= 0; i--)
            {
                if (intersectingPolys.Count == 0)
                {
                    break;
                }
                if (((PolygonShape)intersectingPolys[i]).Id == id)
                {
                    intersectingPolys.RemoveAt(i);
                }
                else
                {
                    if (((PolygonShape)intersectingPolys[i]).OuterRing.Vertices.Contains(vertex))
                    {
                        intersectingPolys.RemoveAt(i);
                    }
                    else
                    {
                        foreach (RingShape innerRing in ((PolygonShape)intersectingPolys[i]).InnerRings)
                        {
                            if (innerRing.Vertices.Contains(vertex))
                            {
                                intersectingPolys.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries to tag rings as Cut, but only when both polygons have the same number of holes.
        /// The outer rings are compared first, then hole i with hole i, and it returns false at the
        /// first pair that does not qualify. Tags already set on earlier pairs stay in place even
        /// when a later pair fails.
        /// </summary>
        private static bool SetPolygonCutInformation(PolygonShape polygonShape, PolygonShape intersectingPolygon)
        {
            bool succeed = false;

            if (polygonShape.InnerRings.Count != intersectingPolygon.InnerRings.Count)
            {
                return false;
            }

            succeed = SetRingCutInformation(polygonShape.OuterRing, intersectingPolygon.OuterRing);

            if (!succeed)
            {
                return false;
            }
            for (int i = 0; i < polygonShape.InnerRings.Count; i++)
            {
                succeed = SetRingCutInformation(polygonShape.InnerRings[i], intersectingPolygon.InnerRings[i]);
                if (!succeed)
                {
                    return false;
                }
            }

            return succeed;
        }

        /// <summary>
        /// Counts the vertices of the ring with more vertices (the second ring on a tie) that also
        /// appear, by exact coordinates, in the other ring. It tags the other ring Cut when that
        /// count equals the other ring's vertex count. Example: A,B,C,D,A against A,B,C,A gives 4
        /// matches, which equals the smaller ring's 4 vertices, so A,B,C,A is tagged.
        /// </summary>
        private static bool SetRingCutInformation(RingShape polygonRing, RingShape intersectingRing)
        {
            int containCount = 0;
            RingShape toBeContained, toContain;

            if (polygonRing.Vertices.Count > intersectingRing.Vertices.Count)
            {
                toBeContained = polygonRing;
                toContain = intersectingRing;
            }
            else
            {
                toBeContained = intersectingRing;
                toContain = polygonRing;
            }

            foreach (Vertex vertex1 in toBeContained.Vertices)
            {
                foreach (Vertex vertex2 in toContain.Vertices)
                {
                    if (vertex2.X == vertex1.X && vertex2.Y == vertex1.Y)
                    {
                        containCount++;
                        // Each vertex of the larger ring counts at most once, even if it matches
                        // several vertices of the smaller ring.
                        break;
                    }
                }
            }

            if (containCount == toContain.Vertices.Count)
            {
                toContain.Tag = "Cut";
                return true;
            }

            return false;
        }

        #region Private PolygonsMustBeLargerThanClusterTolerance Update polygons
        
        /// <summary>
        /// Tries the nearest polygon's outer ring first, then each hole in turn until one of them
        /// accepts the point. Returns whether any ring changed.
        /// </summary>
        private static bool UpdatePolygonShapes(Vertex currentVertex, RingShape currentRing, int currentVertexIndex, PolygonShape closestPolygonShape, PointShape closestPoint)
        {
            bool updateSucceed = false;

            UpdateRing(currentVertex, currentRing, currentVertexIndex, closestPolygonShape.OuterRing, closestPoint, ref updateSucceed);

            for (int i = 0; i < closestPolygonShape.InnerRings.Count; i++)
            {
                if (!updateSucceed)
                {
                    UpdateRing(currentVertex, currentRing, currentVertexIndex, closestPolygonShape.InnerRings[i], closestPoint, ref updateSucceed);
                }
            }
            return updateSucceed;
        }

        /// <summary>
        /// Ring counterpart of UpdateLineShapes. It moves the current vertex and the closest point
        /// on the first matching segment to their midpoint, either by replacing a segment end equal
        /// to the point or by inserting a new vertex. Both rings are kept closed when their first
        /// or last vertex changes.
        /// </summary>
        private static void UpdateRing(Vertex currentVertex, RingShape currentRing, int currentVertexIndex, RingShape closestRing, PointShape closestPoint, ref bool updateSucceed)
        {
            for (int i = 0; i < closestRing.Vertices.Count - 1; i++)
            {
                if (IsPointOnTheLine(closestRing.Vertices[i], closestRing.Vertices[i + 1], closestPoint))
                {
                    updateSucceed = true;
                    Vertex newVertex = new Vertex((currentVertex.X + closestPoint.X) / 2, (currentVertex.Y + closestPoint.Y) / 2);
                    if (closestRing.Vertices[i] == new Vertex(closestPoint))
                    {
                        closestRing.Vertices[i] = newVertex;
                        // Replacing the first vertex also replaces the closing copy at the end.
                        if (i == 0)
                        {
                            closestRing.Vertices[closestRing.Vertices.Count - 1] = newVertex;
                        }
                    }
                    else if (closestRing.Vertices[i + 1] == new Vertex(closestPoint))
                    {
                        closestRing.Vertices[i + 1] = newVertex;
                        // When i is Count minus 2, i + 1 is the closing vertex, so the first
                        // vertex is updated to match.
                        if (i == closestRing.Vertices.Count - 2)
                        {
                            closestRing.Vertices[0] = newVertex;
                        }
                    }
                    else
                    {
                        // An inserted vertex lies strictly inside a segment and never touches the
                        // ring ends, so closure holds without further work.
                        closestRing.Vertices.Insert(i + 1, newVertex);
                    }

                    currentRing.Vertices[currentVertexIndex] = newVertex;

                    // Keeps the current ring closed when the vertex that moved is its first.
                    if (currentVertexIndex == currentRing.Vertices.Count - 1 || currentVertexIndex == 0)
                    {
                        currentRing.Vertices[0] = currentRing.Vertices[currentRing.Vertices.Count - 1] = newVertex;
                    }

                    break;
                }
            }
        }

        #endregion

        #endregion

        #region Private Update lines and points


        /// <summary>
        /// Update the lines' vertices which involve node die to cluster tolerance
        /// </summary>
        /// <param name="lineShapes">the lines which need to update</param>
        /// <param name="tolerance">the cluster tolerance</param>
        /// <returns>true if there are no updated vertices else return false</returns>
        private static bool UpdateVerticesForClusterTolerance(IEnumerable<LineShape> lineShapes, double tolerance)
        {
            // One snapping pass over all lines. For each vertex not yet handled, it collects every
            // vertex of nearby lines that lies strictly within tolerance, including vertices of
            // its own line. All of them, together with this vertex, move to their average.
            bool noClusterTolerance = true;
            double squareTolerance = tolerance * tolerance;

            STRtree spatialTree = BuildRTreeIndex(lineShapes);

            // Both lists live for the whole pass; positions that were snapped to, or found to have
            // no neighbour, are skipped when met again in any line.
            Collection<Vertex> checkedVertices = new Collection<Vertex>();
            Collection<Vertex> updatedVertices = new Collection<Vertex>();

            foreach (LineShape lineShape in lineShapes)
            {
                for (int i = 0; (i < lineShape.Vertices.Count); i++)
                {
                    Vertex vertex = lineShape.Vertices[i];
                    if (updatedVertices.Contains(vertex) || checkedVertices.Contains(vertex))
                    {
                        continue;
                    }
                    // Search square of half-width tolerance around the vertex.
                    Envelope bBox = new Envelope(vertex.X - tolerance, vertex.X + tolerance, vertex.Y + tolerance, vertex.Y - tolerance);

                    IList intersectingLines = (IList)spatialTree.Query(bBox);
                    EllipseShape ellipseShape = new EllipseShape(new Feature(vertex), tolerance);
                    Feature centerFeature = new Feature(ellipseShape);

                    stepCount++;

                    Collection<KeyValuePair<LineShape, int>> toBeUpdated = new Collection<KeyValuePair<LineShape, int>>();
                    Collection<PointShape> pendingUpdatedVertex = new Collection<PointShape>();
                    // Positions already accepted for this vertex. A later vertex at one of these
                    // positions is added without a distance test, so every duplicate at that
                    // position moves with it.
                    Collection<Vertex> updatedVertexesInThisLineShape = new Collection<Vertex>();
                    // Positions found out of range for this vertex; they are skipped when met
                    // again on another candidate line.
                    Collection<Vertex> alreadyCheckedVertices = new Collection<Vertex>();
                    foreach (LineShape element in intersectingLines)
                    {
                        for (int j = 0; j < element.Vertices.Count; j++)
                        {
                            Vertex v = element.Vertices[j];
                            if (updatedVertexesInThisLineShape.Contains(v))
                            {
                                toBeUpdated.Add(new KeyValuePair<LineShape, int>(element, j));
                                pendingUpdatedVertex.Add(new PointShape(element.Vertices[j]));
                            }
                            else if (alreadyCheckedVertices.Contains(v))
                            {
                                continue;
                            }
                            else
                            {
                                double squareDistance = Math.Pow(vertex.X - v.X, 2) + Math.Pow(vertex.Y - v.Y, 2);
                                // A zero distance means the vertex itself or a copy of it, which
                                // is neither moved nor recorded as out of range.
                                if (squareDistance != 0 && squareDistance < squareTolerance)
                                {
                                    stepCount++;
                                    toBeUpdated.Add(new KeyValuePair<LineShape, int>(element, j));
                                    pendingUpdatedVertex.Add(new PointShape(element.Vertices[j]));

                                    if (!updatedVertexesInThisLineShape.Contains(element.Vertices[j]))
                                    {
                                        updatedVertexesInThisLineShape.Add(element.Vertices[j]);
                                    }
                                }
                                else if (squareDistance != 0)
                                {
                                    stepCount++;
                                    if (!alreadyCheckedVertices.Contains(element.Vertices[j]))
                                    {
                                        alreadyCheckedVertices.Add(element.Vertices[j]);
                                    }
                                }
                            }
                        }
                    }
                    if (toBeUpdated.Count > 0)
                    {

                        // The sums start with the current vertex, hence the divisor of the count
                        // plus one.
                        double sumX = vertex.X, sumY = vertex.Y;
                        foreach (KeyValuePair<LineShape, int> item in toBeUpdated)
                        {
                            sumX += item.Key.Vertices[item.Value].X;
                            sumY += item.Key.Vertices[item.Value].Y;
                        }
                        // Example: with tolerance 0.5, vertex (0,0) and neighbours (0.3,0) and
                        // (0,0.3) average to (0.1,0.1).
                        double newX = sumX / (toBeUpdated.Count + 1);
                        double newY = sumY / (toBeUpdated.Count + 1);

                        Vertex newVertex = new Vertex(newX, newY);
                        lineShape.Vertices[i] = newVertex;
                        UpdateCachedLines(toBeUpdated, newVertex);
                        noClusterTolerance = false;
                        // The index is rebuilt after each move, so later queries in this pass use
                        // the moved lines' new bounding boxes.
                        spatialTree = BuildRTreeIndex(lineShapes);

                        // The new position is marked as updated and checked, so neighbours moved
                        // onto it are not snapped again in this pass.
                        updatedVertices.Add(newVertex);
                        if (!checkedVertices.Contains(newVertex))
                        {
                            checkedVertices.Add(newVertex);
                        }
                        if (toBeUpdated.Count > 0)
                        {
                            stepCount++;
                        }
                    }
                    else
                    {
                        if (!checkedVertices.Contains(vertex))
                        {
                            checkedVertices.Add(vertex);
                        }
                    }
                }
            }
            return noClusterTolerance;
        }

        #endregion

        /// <summary>
        /// Gets the areas where the specified polygon features overlap one another.
        /// </summary>
        /// <param name="polygonFeatures">The features to test. Only Multipolygon and Polygon Features will be used.</param>
        /// <returns>The features resulting from the specified test.</returns>
        public static Collection<Feature> PolygonsMustNotOverlap(IEnumerable<Feature> polygonFeatures)
        {
            Collection<Feature> results = new Collection<Feature>();

            // Keeps only polygon and multipolygon features; other geometry types take no part.
            var filteredFeatures = GetFilteredFeatures(polygonFeatures, WellKnownType.Polygon, WellKnownType.Multipolygon);

            STRtree spatialTree = BuildRTreeIndex(filteredFeatures);

            // cache the overlapped id
            Collection<string> cachedIdList = new Collection<string>();

            foreach (Feature feature in filteredFeatures)
            {
                RectangleShape rect = feature.GetBoundingBox();
                Envelope bBox = new Envelope(rect.UpperLeftPoint.X, rect.LowerRightPoint.X, rect.UpperLeftPoint.Y, rect.LowerRightPoint.Y);
                var intersectingPolysOrMultiPolys = spatialTree.Query(bBox);
                foreach (var item in intersectingPolysOrMultiPolys)
                {
                    // Each pair is intersected once. After A is tested against B, the key B!|!A is
                    // stored; when B later meets A, it looks up B!|!A, finds it and skips the
                    // pair.
                    if (cachedIdList.Contains(feature.Id + "!|!" + ((Feature)item).Id))
                    {
                        continue;
                    }
                    // A feature always finds itself in the index; reference equality excludes only
                    // that same object.
                    if (object.ReferenceEquals(feature, item)) continue;
                    // The overlapping region itself is the reported error; a null intersection
                    // adds nothing.
                    Feature tempFeature = feature.GetIntersection((Feature)item);
                    if (tempFeature != null) results.Add(tempFeature);

                    cachedIdList.Add(((Feature)item).Id + "!|!" + feature.Id);
                }
            }

            return results;
        }

        /// <summary>
        /// Gets the gaps between the specified polygon features.
        /// </summary>
        /// <param name="polygonFeatures">The features to test. Only Multipolygon and Polygon Features will be used.</param>
        /// <returns>The features resulting from the specified test.</returns>
        public static Collection<Feature> PolygonsMustNotHaveGaps(IEnumerable<Feature> polygonFeatures)
        {
            var filteredFeatures = GetFilteredFeatures(polygonFeatures, WellKnownType.Polygon, WellKnownType.Multipolygon);

            Collection<Feature> results = new Collection<Feature>();
            // All polygons are unioned first, so holes in the union are the gaps inside or between
            // the inputs.
            MultipolygonShape multiPolygon = AreaBaseShape.Union(filteredFeatures);
            if (multiPolygon != null)
            {
                // When everything merges into one polygon, only its holes are returned, each with
                // an IsGap column set to true.
                if (multiPolygon.Polygons.Count == 1)
                {
                    if (multiPolygon.Polygons[0].InnerRings.Count > 0)
                    {
                        foreach (RingShape ring in multiPolygon.Polygons[0].InnerRings)
                        {
                            var gapFeature = ring.GetFeature();
                            gapFeature.ColumnValues.Add("IsGap", "true");
                            results.Add(gapFeature);
                        }
                    }
                }
                else
                {
                    // When several separate polygons remain, each one's outer ring is returned as
                    // well, without the IsGap column, alongside its holes tagged IsGap.
                    foreach (PolygonShape polygon in multiPolygon.Polygons)
                    {
                        results.Add(polygon.OuterRing.GetFeature());
                        if (polygon.InnerRings.Count > 0)
                        {
                            foreach (RingShape ring in polygon.InnerRings)
                            {
                                var gapFeature = ring.GetFeature();
                                gapFeature.ColumnValues.Add("IsGap", "true");
                                results.Add(gapFeature);
                            }
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Gets an enumeration of features from the specified source that do not intersect at least one of the points from a point feature class.
        /// </summary>
        /// <param name="polygonFeatures">The features to test. Only Multipolygon and Polygon Features will be used.</param>
        /// <param name="pointFeatures">The features to test. Only MultiPoint and Point Features will be used.</param>
        /// <returns>The features resulting from the specified test.</returns>
        public static Collection<Feature> PolygonsMustContainPoint(IEnumerable<Feature> polygonFeatures, IEnumerable<Feature> pointFeatures)
        {
            // Every polygon starts as a candidate error and is removed once a point is found
            // within it.
            Collection<Feature> originalFeatures = new Collection<Feature>();
            // Polygons and points share one index so that one query per point returns both; points
            // are then filtered out by type below.
            Collection<Feature> totalFeatures = new Collection<Feature>();
            
            var tempPolygonFeatures = GetFilteredFeatures(polygonFeatures, WellKnownType.Multipolygon, WellKnownType.Polygon);
            var tempPointFeatures = GetFilteredFeatures(pointFeatures, WellKnownType.Point, WellKnownType.Multipoint);

            foreach (Feature item in tempPolygonFeatures)
            {
                Feature tempFeature = item;
                totalFeatures.Add(tempFeature);
                originalFeatures.Add(tempFeature);
            }
            foreach (Feature item in tempPointFeatures)
            {
                Feature tempFeature = item;
                totalFeatures.Add(tempFeature);
            }

            STRtree spatialTree = BuildRTreeIndex(totalFeatures);
            
            foreach (Feature feature in tempPointFeatures)
            {
                RectangleShape rect = feature.GetBoundingBox();
                Envelope bBox = new Envelope(rect.UpperLeftPoint.X, rect.UpperLeftPoint.Y, rect.LowerRightPoint.X, rect.LowerRightPoint.Y);
                var intersectingPolyOrMultiPolys = spatialTree.Query(bBox);

                foreach (object item in intersectingPolyOrMultiPolys)
                {
                    Feature tempFeature = (Feature)item;
                    if (tempFeature.GetWellKnownType() == WellKnownType.Polygon || tempFeature.GetWellKnownType() == WellKnownType.Multipolygon)
                    {
                        // A polygon leaves the error list as soon as any point lies within it; the
                        // Contains check lets a later point find it already removed.
                        if (feature.IsWithin(tempFeature) && originalFeatures.Contains(tempFeature))
                        {
                            originalFeatures.Remove(tempFeature);
                        }
                    }
                }
            }
                
            
            // The polygons still listed contain none of the input points.
            return originalFeatures;
        }

        /// <summary>
        /// Gets an enumeration of features from the specified source that do not intersect at least one of the features from a polygon feature class.
        /// </summary>
        /// <param name="coveringPolygonFeatures">The features of the overlapping polygon. Only Multipolygon and Polygon Features will be used.</param>
        /// <param name="coveredPolygonFeatures">The features of the overlapped polygon. Only Multipolygon and Polygon Features will be used.</param>
        /// <returns>The error features resulting from the specified test.</returns>
        public static Collection<Feature> PolygonsMustBeCoveredByPolygons(IEnumerable<Feature> coveringPolygonFeatures, IEnumerable<Feature> coveredPolygonFeatures)
        {
            Collection<Feature> results = new Collection<Feature>();

            var filteredCoveringFeatures = GetFilteredFeatures(coveringPolygonFeatures, WellKnownType.Multipolygon, WellKnownType.Polygon);
            var filteredCoveredFeatures = GetFilteredFeatures(coveredPolygonFeatures, WellKnownType.Polygon, WellKnownType.Multipolygon);

            // Only the covering features are indexed; each covered feature is tested against them.
            STRtree spatialTree = BuildRTreeIndex(filteredCoveringFeatures);
            foreach (Feature feature in filteredCoveredFeatures)
            {
                RectangleShape rect = feature.GetBoundingBox();
                Envelope bBox = new Envelope(rect.UpperLeftPoint.X, rect.LowerRightPoint.X, rect.UpperLeftPoint.Y, rect.LowerRightPoint.Y);
                var intersectingPolysOrMultiPolys = spatialTree.Query(bBox);

                // With no covering feature near it, a covered feature cannot be covered and is
                // reported whole.
                if (intersectingPolysOrMultiPolys.Count == 0)
                {
                    results.Add(feature);
                }
                else
                {
                    //it may be inside the multipolygon, but it doesn't have the same boundary, so it dissatisfies the rule.
                    bool isContained = false;
                    foreach (Feature item in intersectingPolysOrMultiPolys)
                    {
                        Feature tempFeature = (Feature)feature.GetIntersection((Feature)item);
                        if (tempFeature != null)
                        {
                            // A feature passes only when a single covering feature contains it;
                            // coverage split across several covering features is still reported.
                            if (((Feature)item).Contains(feature))
                            {
                                isContained = true;
                                break;
                            }
                        }
                    }
                    if (!isContained)
                    {
                        results.Add(feature);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Gets an enumeration of features from the specified source that the bordering lines must be covered by the given lines.
        /// </summary>
        /// <param name="polygonFeatures">The features of the overlapping polygon. Only Multipolygon and Polygon Features will be used.</param>
        /// <param name="lineFeatures">The features which comprise the border of the overlapped polygon. Only Multiline and Line Features will be used.</param>
        /// <returns>The error features resulting from the specified test.</returns>
        public static Collection<Feature> PolygonsBoundaryMustBeCoveredByLines(IEnumerable<Feature> polygonFeatures, IEnumerable<Feature> lineFeatures)
        {
            // Every polygon ring becomes a line feature. The result is the part of those boundary
            // lines that the given lines do not cover.
            var polygonLineFeatures = GetPolygonsBoundary(polygonFeatures);
            return LinesMustBeCoveredByFeatureClassOfLines(lineFeatures, polygonLineFeatures);
        }

        /// <summary>
        /// Gets an enumeration of features from the specified source that are not covered by features of the other polygons.
        /// </summary>
        /// <param name="coveringPolygonFeatures">The features of the overlapping polygon. Only Multipolygon and Polygon Features will be used.</param>
        /// <param name="coveredPolygonFeatures">The features of the overlapped polygon. Only Multipolygon and Polygon Features will be used.</param>
        /// <returns>The error features resulting from the specified test.</returns>
        public static Collection<Feature> PolygonsMustBeCoveredByFeatureClassOfPolygons(IEnumerable<Feature> coveringPolygonFeatures, IEnumerable<Feature> coveredPolygonFeatures)
        {
            // For each covered polygon, reports what is left after subtracting the union of all
            // covering polygons.
            return MustBeCoveredByFeatureClassOf(GetFilteredFeatures(coveringPolygonFeatures, WellKnownType.Multipolygon, WellKnownType.Polygon), GetFilteredFeatures(coveredPolygonFeatures, WellKnownType.Polygon, WellKnownType.Multipolygon));
        }

        /// <summary>
        /// Gets an enumeration of features from the specified source that are not covered by features of other polygons.
        /// </summary>
        /// <param name="coveringPolygonFeatures">The features of the overlapping polygon. Only Multipolygon and Polygon Features will be used.</param>
        /// <param name="coveredPolygonFeatures">The features of the overlapped polygon. Only Multipolygon and Polygon Features will be used.</param>
        /// <returns>The error features resulting from the specified test.</returns>
        public static Collection<Feature> PolygonsMustNotOverlapWithPolygons(IEnumerable<Feature> coveringPolygonFeatures, IEnumerable<Feature> coveredPolygonFeatures)
        {
            // For each polygon of the second set, reports its intersection with the union of the
            // first set.
            return MustNotOverlapWith(GetFilteredFeatures(coveringPolygonFeatures, WellKnownType.Multipolygon, WellKnownType.Polygon), GetFilteredFeatures(coveredPolygonFeatures, WellKnownType.Multipolygon, WellKnownType.Polygon));
        }

        /// <summary>
        /// Gets the features where the polygon do not cover each other.
        /// </summary>
        /// <param name="coveringPolygonFeatures">The features of the overlapping polygon. Only Multipolygon and Polygon Features will be used.</param>
        /// <param name="coveredPolygonFeatures">The features of the overlapped polygon. Only Multipolygon and Polygon Features will be used.</param>
        /// <returns>The error features resulting from the specified test.</returns>
        public static Collection<Feature> PolygonsMustCoverEachOther(IEnumerable<Feature> coveringPolygonFeatures, IEnumerable<Feature> coveredPolygonFeatures)
        {
            // Each set is folded into one feature so that a single difference in each direction
            // covers it.
            var polyFeaturesOne = UnionFeatures(GetFilteredFeatures(coveringPolygonFeatures, WellKnownType.Multipolygon, WellKnownType.Polygon));
            var polyFeaturesTwo = UnionFeatures(GetFilteredFeatures(coveredPolygonFeatures, WellKnownType.Multipolygon, WellKnownType.Polygon));

            // Area of the second set that lies outside the first.
            var difFeaturesOne = polyFeaturesTwo.GetDifference(polyFeaturesOne);
            // Area of the first set that lies outside the second.
            var difFeaturesTwo = polyFeaturesOne.GetDifference(polyFeaturesTwo);
            Collection<Feature> resultFeatures = new Collection<Feature>();

            if (difFeaturesOne != null)
            {
                resultFeatures.Add(difFeaturesOne);
            }
            if (difFeaturesTwo != null)
            {
                resultFeatures.Add(difFeaturesTwo);
            }
            return resultFeatures;
        }

        /// <summary>
        /// Gets an enumeration of features from the specified source that the bordering lines must be covered by the bordering line of other polygons.
        /// </summary>
        /// <param name="coveringPolygonFeatures">The features of the overlapping polygon. Only Multipolygon and Polygon Features will be used.</param>
        /// <param name="coveredPolygonFeatures">The features of the overlapped polygon. Only Multipolygon and Polygon Features will be used.</param>
        /// <returns>The errors features resulting from the specified test.</returns>
        public static Collection<Feature> PolygonsBoundaryMustBeCoveredByBoundaryOfPolygons(IEnumerable<Feature> coveringPolygonFeatures, IEnumerable<Feature> coveredPolygonFeatures)
        {
            // Both polygon sets are reduced to ring lines. The reported part is the second set's
            // boundary that does not lie on the first set's boundary.
            return LinesMustBeCoveredByFeatureClassOfLines(GetPolygonsBoundary(coveringPolygonFeatures), GetPolygonsBoundary(coveredPolygonFeatures));
        }

        /// <summary>
        /// Ensure that a line does not have a dangle (either a dead end or a node where only one line intersects another). Dangles occur mainly due to unseen errors in coordinates or errors during data input.
        /// </summary>
        /// <param name="lineFeatures">The features to test. Only Multiline and Line Features will be used.</param>
        /// <returns>The features resulting from the specified test.</returns>
        public static Collection<Feature> LinesMustNotHaveDangles(IEnumerable<Feature> lineFeatures)
        {
            var filteredLines = GetFilteredFeatures(lineFeatures, WellKnownType.Line, WellKnownType.Multiline);

            Collection<Feature> results = new Collection<Feature>();

            // Start and end point of every line, two per feature; each one is tested on its own.
            Collection<Feature> endPoints = GetEndPoints(filteredLines);
            STRtree spatialTree = BuildRTreeIndex(filteredLines);

            foreach (Feature endPoint in endPoints)
            {
                RectangleShape rect = endPoint.GetBoundingBox();
                Envelope bBox = new Envelope(rect.UpperLeftPoint.X, rect.UpperLeftPoint.Y, rect.LowerRightPoint.X, rect.LowerRightPoint.Y);
                var intersectingLines = spatialTree.Query(bBox);
                int count = 0;
                // With one candidate, only that line's own ends are counted: an open line gives 1,
                // and a closed line, whose start equals its end, gives 2.
                if (intersectingLines.Count == 1)
                {
                    Feature lineFeature = intersectingLines[0] as Feature;
                    count = GetSamePointCountFromEndPoints(lineFeature, endPoint);
                }
                else
                {
                    // Adds up every line end, across all candidates, that equals this point in
                    // well-known binary.
                    foreach (object item in intersectingLines)
                    {
                        Feature lineFeature = (Feature)item;
                        count += GetSamePointCountFromEndPoints(lineFeature, endPoint);
                    }
                }
                // Fewer than two matching ends means only the point's own line ends there, which
                // is a dangle. Example: a line ending on the middle of another line counts 1 and
                // is reported.
                if (count < 2)
                {
                    results.Add(endPoint);
                }
            }
            return results;
        }

        /// <summary>
        /// Ensures that a line does not have pseudo-nodes. A line must not have pseudo-node, the same two features connected to each other in two places, causing the polygon to be composed of two line segments only.
        /// </summary>
        /// <param name="lineFeatures">The features to test. Only Multiline and Line Features will be used.</param>
        /// <returns>The features resulting from the specified test.</returns>
        public static Collection<Feature> LinesMustNotHavePseudonodes(IEnumerable<Feature> lineFeatures)
        {
            Collection<Feature> filteredFeatures = GetFilteredFeatures(lineFeatures, WellKnownType.Line, WellKnownType.Multiline);
            Collection<Feature> endPoints = GetEndPoints(filteredFeatures);
            Collection<Feature> results = new Collection<Feature>();
            foreach (Feature pointFeature in endPoints)
            {
                int count = 0;
                foreach (Feature lineFeature in filteredFeatures)
                {
                    // A line matches when its start equals the end point's start or its end equals
                    // the end point's end. Points are compared as Base64 text of their well-known
                    // binary, so the match is byte-exact.
                    if (Convert.ToBase64String(lineFeature.GetStartPoint().GetWellKnownBinary()) == Convert.ToBase64String(pointFeature.GetStartPoint().GetWellKnownBinary()) || Convert.ToBase64String(lineFeature.GetEndPoint().GetWellKnownBinary()) == Convert.ToBase64String(pointFeature.GetEndPoint().GetWellKnownBinary()))
                    {
                        count += 1;
                    }
                }
                // Exactly two matching lines at a point is reported as a pseudo-node; one match,
                // or three or more, is not.
                if (count == 2)
                {
                    results.Add(pointFeature);
                }
            }
            return results;
        }

        /// <summary>
        /// Ensure that a line does not overlap another line. Overlapping lines means that if two or more lines share the same space they are considered overlapping.
        /// </summary>
        /// <param name="lineFeatures">The features to test. Only Multiline and Line Features will be used.</param>
        /// <returns>The features resulting from the specified test.</returns>
        public static Collection<Feature> LinesMustNotOverlap(IEnumerable<Feature> lineFeatures)
        {
            Collection<Feature> filteredFeatures = GetFilteredFeatures(lineFeatures, WellKnownType.Line, WellKnownType.Multiline);

            // Runs the general pairwise intersect check, then keeps only line results, meaning
            // overlaps that share length.
            var allResults = LinesMustNotIntersectOrTouchInterior(filteredFeatures);
            // i is decremented after RemoveAt so the element moved into slot i is not skipped.
            for (int i = 0; i < allResults.Count; i++)
            {
                if (!(allResults[i].GetShape() is LineBaseShape))
                {
                    allResults.RemoveAt(i);
                    i--;
                }
            }
            return allResults;
        }

        /// <summary>
        /// Ensure that a line does not overlap itself.
        /// </summary>
        /// <param name="lineFeatures">The features to test. Only Multiline and Line Features will be used.</param>
        /// <returns>The features resulting from the specified test.</returns>
        public static Collection<Feature> LinesMustNotSelfOverlap(IEnumerable<Feature> lineFeatures)
        {
            Collection<Feature> filteredFeatures = GetFilteredFeatures(lineFeatures, WellKnownType.Line, WellKnownType.Multiline);
            // Self-intersections are found segment by segment; only line results, which mean a
            // line runs over itself, are kept.
            var allResults = LinesMustNotSelfIntersect(filteredFeatures);

            for (int i = 0; i < allResults.Count; i++)
            {
                if (!(allResults[i].GetShape() is LineBaseShape))
                {
                    allResults.RemoveAt(i);
                    i--;
                }
            }
            return allResults;
        }

        /// <summary>
        /// Determines whether the LineBaseShape intersects with the other.
        /// </summary>
        /// <param name="lineFeatures">The features to test. Only Multiline and Line Features will be used.</param>
        /// <returns>The features resulting from the specified test.</returns>
        public static Collection<Feature> LinesMustNotIntersect(IEnumerable<Feature> lineFeatures)
        {
            Collection<Feature> filteredFeatures = GetFilteredFeatures(lineFeatures, WellKnownType.Line, WellKnownType.Multiline);

            // Drops multipoint results, which gather contacts at line start or end points, and
            // keeps crossing points and overlaps.
            var allResults = LinesMustNotIntersectOrTouchInterior(filteredFeatures);

            for (int i = 0; i < allResults.Count; i++)
            {
                if (allResults[i].GetShape() is MultipointShape)
                {
                    allResults.RemoveAt(i);
                    i--;
                }
            }
            return allResults;
        }

        /// <summary>
        /// Determines whether specified features which are LineStrings intersect themselves.
        /// </summary>
        /// <param name="lineFeatures">The features to test. Only Line Features will be used.</param>
        /// <returns>The features resulting from the specified test.</returns>
        public static Collection<Feature> LinesMustNotSelfIntersect(IEnumerable<Feature> lineFeatures)
        {
            var filteredFeatures = GetFilteredFeatures(lineFeatures, WellKnownType.Line, WellKnownType.Multiline);
            Collection<Feature> results = new Collection<Feature>();
            foreach (Feature feature in filteredFeatures)
            {
                // Splits the line into two-vertex segments so the pairwise check can compare parts
                // of one feature with each other.
                Collection<Feature> segments = GetSegmentsFromLine(feature);
                Collection<Feature> intersectionPoints = LinesMustNotIntersectOrTouchInterior(segments);
                foreach (Feature point in intersectionPoints)
                {
                    // Neighbouring segments always share a vertex that is an end of both. Such
                    // contacts arrive grouped as multipoints and are skipped.
                    if (!(point.GetShape() is MultipointShape))
                    {
                        results.Add(point);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Determines whether the specified features from line feature class do not intersect or touch interior of one another.
        /// </summary>
        /// <param name="lineFeatures">The features to test. Only Multiline and Line Features will be used.</param>
        /// <returns>The features resulting from the specified test.</returns>
        public static Collection<Feature> LinesMustNotIntersectOrTouchInterior(IEnumerable<Feature> lineFeatures)
        {
            // Compares every pair of nearby lines once and records their errors through
            // AddMustNotIntersectOrOverlapErrors.
            var filteredFeatures = GetFilteredFeatures(lineFeatures, WellKnownType.Line, WellKnownType.Multiline);

            STRtree spatialTree = BuildRTreeIndex(filteredFeatures);

            Collection<string> cachedIdList = new Collection<string>();
            Collection<Feature> errorFeatures = new Collection<Feature>();

            foreach (Feature feature in filteredFeatures)
            {
                RectangleShape rect = feature.GetBoundingBox();
                Envelope bBox = new Envelope(rect.UpperLeftPoint.X, rect.LowerRightPoint.X, rect.UpperLeftPoint.Y, rect.LowerRightPoint.Y);
                var intersectingLines = spatialTree.Query(bBox);

                // The index always returns the feature itself, so one hit or none means no other
                // line is near.
                if (intersectingLines.Count <= 1)
                {
                    continue;
                }
                foreach (Feature item in intersectingLines)
                {
                    // Same pair de-duplication as in PolygonsMustNotOverlap, keyed by Id with the
                    // !|! separator.
                    if (cachedIdList.Contains(feature.Id + "!|!" + item.Id))
                    {
                        continue;
                    }
                    // Uses Id rather than reference, so two distinct features that share an Id are
                    // never compared.
                    if (item.Id == feature.Id) //itself
                    {
                        continue;
                    }
                    AddMustNotIntersectOrOverlapErrors(errorFeatures, feature, item);

                    cachedIdList.Add(item.Id + "!|!" + feature.Id);
                }
            }
            return errorFeatures;
        }

        /// <summary>
        /// Ensures that a line should only be a single part.
        /// </summary>
        /// <param name="lineFeatures">The features to test. Only Multiline and Line Features will be used.</param>
        /// <returns>The features resulting from the specified test.</returns>
        public static Collection<Feature> LinesMustBeSinglePart(IEnumerable<Feature> lineFeatures)
        {
            // Reports multilines with more than one member line; a Line, or a Multiline with a
            // single member, passes.
            var filteredFeatures = GetFilteredFeatures(lineFeatures, WellKnownType.Line, WellKnownType.Multiline);
            Collection<Feature> results = new Collection<Feature>();
            foreach (Feature item in filteredFeatures)
            {
                if (item.GetShape() is MultilineShape)
                {
                    if (((MultilineShape)item.GetShape()).Lines.Count > 1)
                    {
                        results.Add(item);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Ensures that a line must not overlap with a line.
        /// </summary>
        /// <param name="coveringLineFeatures">The features of the overlapping line. Only Multiline and Line Features will be used.</param>
        /// <param name="coveredLineFeatures">The features of the overlapped line. Only Multiline and Line Features will be used.</param>
        /// <returns>The features resulting from the specified test.</returns>
        public static Collection<Feature> LinesMustNotOverlapWithLines(IEnumerable<Feature> coveringLineFeatures, IEnumerable<Feature> coveredLineFeatures)
        {
            // For each line of the second set, reports its intersection with the union of the
            // first set.
            return MustNotOverlapWith(GetFilteredFeatures(coveringLineFeatures, WellKnownType.Line, WellKnownType.Multiline), GetFilteredFeatures(coveredLineFeatures, WellKnownType.Line, WellKnownType.Multiline));
        }

        /// <summary>
        /// Ensures that a line must be covered by the given lines.
        /// </summary>
        /// <param name="coveringLineFeatures">The features of the overlapping line. Only Multiline and Line Features will be used.</param>
        /// <param name="coveredLineFeatures">The features of the overlapped line. Only Multiline and Line Features will be used.</param>
        /// <returns>The featuress resulting from the specified test.</returns>
        public static Collection<Feature> LinesMustBeCoveredByFeatureClassOfLines(IEnumerable<Feature> coveringLineFeatures, IEnumerable<Feature> coveredLineFeatures)
        {
            Collection<Feature> errorFeatures = new Collection<Feature>();

            Collection<Feature> filteredFeaturesOne = GetFilteredFeatures(coveringLineFeatures, WellKnownType.Multiline, WellKnownType.Line);
            Collection<Feature> filteredFeaturesTwo = GetFilteredFeatures(coveredLineFeatures, WellKnownType.Line, WellKnownType.Multiline);

            // Both sets are unioned. The reported feature is the part of the covered lines that
            // lies off the covering lines, and it is added only when the difference is not null.
            var featureTwo = UnionFeatures(filteredFeaturesTwo);
            var featureOne = UnionFeatures(filteredFeaturesOne);
            var difFeaturesOne = featureTwo.GetDifference(featureOne);

            if (difFeaturesOne != null)
            {
                errorFeatures.Add(difFeaturesOne);
            }
            
            return errorFeatures;
        }

        /// <summary>
        /// Determines whether the end points of the lines are not covered by any points.
        /// </summary>
        /// <param name="lineFeatures">The features of the overlapping line. Only Multiline and Line Features will be used.</param>
        /// <param name="pointFeatures">The features of the overlapping points. Only Multipint and Point Features will be used.</param>
        /// <returns>The features resulting from the specified test.</returns>
        public static Collection<Feature> LinesEndPointMustBeCoveredByPoints(IEnumerable<Feature> lineFeatures, IEnumerable<Feature> pointFeatures)
        {
            Collection<Feature> errorFeatures = new Collection<Feature>();
            Collection<Feature> filteredFeaturesOne = GetFilteredFeatures(lineFeatures, WellKnownType.Line, WellKnownType.Multiline);
            Collection<Feature> filteredFeaturesTwo = GetFilteredFeatures(pointFeatures, WellKnownType.Point, WellKnownType.Multipoint);
            Collection<Feature> filteredEndPoints = GetEndPoints(filteredFeaturesOne);
            // All point features are merged into one, so each end point needs a single containment
            // test.
            Feature totalPointFeatures = UnionFeatures(filteredFeaturesTwo);
            // When the point union prints as an empty collection, nothing is reported, not even
            // uncovered end points.
            if (totalPointFeatures.ToString() != GEOMEMPTY)
            {

                foreach (Feature endPointFeature in filteredEndPoints)
                {
                    // Each line end that the point union does not contain is an error.
                    if (!totalPointFeatures.Contains(endPointFeature))
                    {
                        errorFeatures.Add(endPointFeature);
                    }
                }
            }

            return errorFeatures;
        }

        /// <summary>
        /// Determines whether the lines are not covered by the borders of the polygons.
        /// </summary>
        /// <param name="lineFeatures">The features of the overlapped line. Only Multiline and Line Features will be used.</param>
        /// <param name="polygonFeatures">The features of the overlapping polygon. Only Multipolygon and Polygon Features will be used.</param>
        /// <returns>The features resulting from the specified test.</returns>
        public static Collection<Feature> LinesMustBeCoveredByBoundaryOfPolygons(IEnumerable<Feature> lineFeatures, IEnumerable<Feature> polygonFeatures)
        {
            // Ring lines act as the covering set here, so the result is the part of the input
            // lines not on any polygon boundary.
            var polygonLineFeatures = GetPolygonsBoundary(polygonFeatures);
            return LinesMustBeCoveredByFeatureClassOfLines(polygonLineFeatures, lineFeatures);
        }

       

        /// <summary>
        /// Determines whether specified points are not contained by any polygons.
        /// </summary>
        /// <param name="pointFeatures">The point features to test. Only MultiPoint and Point Features will be used.</param>
        /// <param name="polygonFeatures">The polygon features to test. Only Multipolygon and Polygon Features will be used.</param>
        /// <returns>The error features resulting from the specified test.</returns>
        public static Collection<Feature> PointsMustBeProperlyInsidePolygons(IEnumerable<Feature> pointFeatures, IEnumerable<Feature> polygonFeatures)
        {
            Collection<Feature> results = new Collection<Feature>();

            var filteredPolyFeatures = GetFilteredFeatures(polygonFeatures, WellKnownType.Multipolygon, WellKnownType.Polygon);
            STRtree spatialTree = BuildRTreeIndex(filteredPolyFeatures);
           
            // Multipoints are split into single point features, so each member point is judged and
            // reported on its own.
            var filteredPointFeatures=GetPointFeatures(GetFilteredFeatures(pointFeatures, WellKnownType.Multipoint, WellKnownType.Point));

            foreach (Feature feature in filteredPointFeatures)
            {
                RectangleShape rect = feature.GetBoundingBox();
                Envelope bBox = new Envelope(rect.UpperLeftPoint.X, rect.UpperLeftPoint.Y, rect.LowerRightPoint.X, rect.LowerRightPoint.Y);
                var intersectingPolysOrMultiPolys = spatialTree.Query(bBox);

                bool isContained = false;
                foreach (Feature item in intersectingPolysOrMultiPolys)
                {
                    // One polygon that holds the point within it is enough to pass.
                    if (feature.IsWithin(item))
                    {
                        isContained = true;
                        break;
                    }
                }
                if (!isContained)
                {
                    results.Add(feature);
                }
            }
            return results;
        }

        /// <summary>
        /// Determines whether specified points are not contained by the boundary of polygons.
        /// </summary>
        /// <param name="pointFeatures">The point features to test. Only Multipoint and Point Features will be used.</param>
        /// <param name="polygonFeatures">The polygon features. Only Multipolygon and Polygon Features will be used.</param>
        /// <returns>The error features resulting from the specified test.</returns>
        public static Collection<Feature> PointsMustBeCoveredByBoundaryOfPolygons(IEnumerable<Feature> pointFeatures, IEnumerable<Feature> polygonFeatures)
        {
            Collection<Feature> results = new Collection<Feature>();

            var filteredPolyFeatures = GetFilteredFeatures(polygonFeatures, WellKnownType.Polygon, WellKnownType.Multipolygon);
            STRtree spatialTree = BuildRTreeIndex(filteredPolyFeatures);

            var filteredPointFeatures = GetPointFeatures(GetFilteredFeatures(pointFeatures, WellKnownType.Point, WellKnownType.Multipoint));

            foreach (Feature feature in filteredPointFeatures)
            {
                RectangleShape rect = feature.GetBoundingBox();
                Envelope bBox = new Envelope(rect.UpperLeftPoint.X, rect.UpperLeftPoint.Y, rect.LowerRightPoint.X, rect.LowerRightPoint.Y);
                var intersectingPolysOrMultiPolys = spatialTree.Query(bBox);
                bool isCoveredByBorder = false;
                foreach (Feature polyFeature in intersectingPolysOrMultiPolys)
                {
                    // Touches holds for a point on a polygon's boundary but not in its interior,
                    // so interior points are reported as well as outside ones.
                    if (feature.Touches(polyFeature))
                    {
                        isCoveredByBorder = true;
                        break;
                    }
                }
                if (!isCoveredByBorder)
                {
                    results.Add(feature);
                }
            }
            return results;
        }

        /// <summary>
        /// Determines whether specified points are not intersect with the start point or the end point of lines.
        /// </summary>
        /// <param name="pointFeatures">The features of the overlapping points. Only Multipint and Point Features will be used.</param>
        /// <param name="lineFeatures">The features of the overlapped line. Only Multiline and Line Features will be used.</param>
        /// <returns>The error features resulting from the specified test.</returns>
        public static Collection<Feature> PointsMustBeCoveredByEndPointOfLines(IEnumerable<Feature> pointFeatures, IEnumerable<Feature> lineFeatures)
        {
            var filteredPointFeatures = GetPointFeatures(GetFilteredFeatures(pointFeatures, WellKnownType.Multipoint, WellKnownType.Point));
            // Start and end point of every line; the points are then merged so each test needs a
            // single intersects call.
            var filteredLineFeatures = GetEndPoints(GetFilteredFeatures(lineFeatures, WellKnownType.Line, WellKnownType.Multiline));
            var unionFeature = UnionFeatures(filteredLineFeatures);
            Collection<Feature> results = new Collection<Feature>();
            foreach (Feature feature in filteredPointFeatures)
            {
                // A point that meets no line end is reported.
                if (!unionFeature.Intersects(feature))
                {
                    results.Add(feature);
                }
            }
            return results;
        }

        /// <summary>
        /// Determines whether specified points are not intersects with lines.
        /// </summary>
        /// <param name="pointFeatures">The features of the overlapping points. Only Multipint and Point Features will be used.</param>
        /// <param name="lineFeatures">The features of the overlapped line. Only Multiline and Line Features will be used.</param>
        /// <returns>The error features resulting from the specified test.</returns>
        public static Collection<Feature> PointsMustBeCoveredByLines(IEnumerable<Feature> pointFeatures, IEnumerable<Feature> lineFeatures)
        {
            Collection<Feature> results = new Collection<Feature>();

            var filteredPointFeatures = GetPointFeatures(GetFilteredFeatures(pointFeatures, WellKnownType.Point, WellKnownType.Multipoint));
            var filteredLineFeatures = GetFilteredFeatures(lineFeatures, WellKnownType.Multiline, WellKnownType.Line);

            STRtree spatialTree = BuildRTreeIndex(filteredLineFeatures);

            foreach (Feature pointFeature in filteredPointFeatures)
            {
                RectangleShape rect = pointFeature.GetBoundingBox();
                Envelope bBox = new Envelope(rect.UpperLeftPoint.X, rect.UpperLeftPoint.Y, rect.LowerRightPoint.X, rect.LowerRightPoint.Y);
                var intersectingLines = spatialTree.Query(bBox);
                bool isIntersectedByLine = false;
                foreach (Feature lineFeature in intersectingLines)
                {
                    // Exact test after the bounding-box query; a point on any line passes.
                    if (pointFeature.Intersects(lineFeature))
                    {
                        isIntersectedByLine = true;
                        break;
                    }
                }
                if (!isIntersectedByLine)
                {
                    results.Add(pointFeature);
                }
            }

            return results;
        }
        #region private

        /// <summary>
        /// Keeps the features whose well-known type is either of the two given, in input order; the
        /// order of the two types does not change the result.
        /// </summary>
        private static Collection<Feature> GetFilteredFeatures(IEnumerable<Feature> sourceFeatures, WellKnownType filterType1, WellKnownType filterType2)
        {
            Collection<Feature> filteredFeatures = new Collection<Feature>();
            foreach (Feature feature in sourceFeatures)
            {
                WellKnownType wkt = feature.GetWellKnownType();
                if (wkt == filterType1 || wkt == filterType2)
                {
                    filteredFeatures.Add(feature);
                }
            }
            return filteredFeatures;
        }

        /// <summary>
        /// Unions the covering features once, then reports each covered feature's leftover part
        /// after subtracting that union.
        /// </summary>
        private static Collection<Feature> MustBeCoveredByFeatureClassOf(IEnumerable<Feature> coveringFeatures, IEnumerable<Feature> coveredFeatures)
        {
            var featureOne = UnionFeatures(coveringFeatures);
            Collection<Feature> errorFeatures = new Collection<Feature>();
            foreach (Feature featureTwo in coveredFeatures)
            {
                Feature tempFeature = featureTwo.GetDifference(featureOne);
                if (tempFeature != null)
                {
                    errorFeatures.Add(tempFeature);
                }
            }
            return errorFeatures;
        }

        /// <summary>
        /// Unions the first set once and reports each second-set feature's intersection with it,
        /// skipping null intersections.
        /// </summary>
        private static Collection<Feature> MustNotOverlapWith(IEnumerable<Feature> coveringFeatures, IEnumerable<Feature> coveredFeatures)
        {
            var featureOne = UnionFeatures(coveringFeatures);
            Collection<Feature> errorFeatures = new Collection<Feature>();
            foreach (Feature featureTwo in coveredFeatures)
            {
                Feature tempFeature = featureTwo.GetIntersection(featureOne);
                if (tempFeature != null)
                {
                    errorFeatures.Add(tempFeature);
                }
            }
            return errorFeatures;
        }

        /// <summary>
        /// Expands each feature into one point feature per vertex, so a multipoint of three points
        /// yields three features. Each is built from the vertex alone, so the source feature's
        /// columns are not carried over.
        /// </summary>
        private static Collection<Feature> GetPointFeatures(IEnumerable<Feature> pointFeatures)
        {
            Collection<Feature> totalPoints = new Collection<Feature>();
            foreach (Feature item in pointFeatures)
            {
                Collection<Vertex> pointVertexes = item.GetAllPoints();
                foreach (Vertex vertex in pointVertexes)
                {
                    Feature feature = new Feature(vertex);
                    totalPoints.Add(feature);
                }
            }
            return totalPoints;
        }

        /// <summary>
        /// Turns each outer ring and each inner ring, including those of every member of a
        /// multipolygon, into a separate line feature over the same vertices. Other shape types are
        /// skipped.
        /// </summary>
        private static Collection<Feature> GetPolygonsBoundary(IEnumerable<Feature> polygonShapes)
        {
            Collection<Feature> lineBoundaries = new Collection<Feature>();
            foreach (Feature item in polygonShapes)
            {
                if (item.GetShape() is PolygonShape)
                {
                    LineShape outer = new LineShape(((PolygonShape)item.GetShape()).OuterRing.Vertices);
                    lineBoundaries.Add(outer.GetFeature());
                    foreach (RingShape innerRing in ((PolygonShape)item.GetShape()).InnerRings)
                    {
                        RingShape tempRingShape = innerRing;
                        LineShape innerRingLine = new LineShape(tempRingShape.Vertices);
                        lineBoundaries.Add(innerRingLine.GetFeature());
                    }
                }
                else if (item.GetShape() is MultipolygonShape)
                {
                    foreach (PolygonShape polygon in ((MultipolygonShape)item.GetShape()).Polygons)
                    {
                        LineShape outer = new LineShape(polygon.OuterRing.Vertices);
                        lineBoundaries.Add(outer.GetFeature());
                        foreach (RingShape innerRing in polygon.InnerRings)
                        {
                            RingShape tempRingShape = innerRing;
                            LineShape innerRingLine = new LineShape(tempRingShape.Vertices);
                            lineBoundaries.Add(innerRingLine.GetFeature());
                        }
                    }
                }
            }
            return lineBoundaries;
        }

        /// <summary>
        /// Splits a line into one feature per consecutive vertex pair; for example vertices A,B,C
        /// give A–B and B–C. A multiline recurses into each member line.
        /// </summary>
        private static Collection<Feature> GetSegmentsFromLine(Feature item)
        {
            Collection<Feature> results = new Collection<Feature>();
            LineShape line;
            if (item.GetShape() is LineShape)
            {
                line = item.GetShape() as LineShape;
                for (int i = 0; i < line.Vertices.Count - 1; i++)
                {
                    LineShape lineShape = new LineShape(new Vertex[] { line.Vertices[i], line.Vertices[i + 1] });
                    results.Add(lineShape.GetFeature());
                }
            }
            else if (item.GetShape() is MultilineShape)
            {
                MultilineShape multiLine = item.GetShape() as MultilineShape;
                foreach (LineShape item1 in multiLine.Lines)
                {
                    line = item1;
                    Collection<Feature> temp = GetSegmentsFromLine(line.GetFeature());
                    foreach (Feature item2 in temp)
                    {
                        results.Add(item2);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Returns 0, 1 or 2 according to how many of the line's ends equal the point, comparing
        /// Base64 text of well-known binary so that equality is byte-exact.
        /// </summary>
        private static int GetSamePointCountFromEndPoints(Feature lineFeature, Feature pointFeature)
        {
            int count = 0;
            Feature lineStartPoint = lineFeature.GetStartPoint();
            Feature lineEndPoint = lineFeature.GetEndPoint();
            if (Convert.ToBase64String(pointFeature.GetWellKnownBinary()) == Convert.ToBase64String(lineStartPoint.GetWellKnownBinary()))
            {
                count += 1;
            }
            if (Convert.ToBase64String(pointFeature.GetWellKnownBinary()) == Convert.ToBase64String(lineEndPoint.GetWellKnownBinary()))
            {
                count += 1;
            }

            return count;
        }

        /// <summary>
        /// Two features per line, start then end; a closed line contributes the same point twice.
        /// </summary>
        private static Collection<Feature> GetEndPoints(IEnumerable<Feature> lineFeatures)
        {
            Collection<Feature> features = new Collection<Feature>();
            foreach (Feature lineFeature in lineFeatures)
            {
                features.Add(lineFeature.GetStartPoint());
                features.Add(lineFeature.GetEndPoint());
            }
            return features;
        }

        private static void AddMustNotIntersectOrOverlapErrors(Collection<Feature> results, Feature geom, Feature intersectFeature)
        {
            //We need to check for 3 things here =< 
            //1.) does geom start or end and self-intersect
            //2.) does geom start or end and overlap a line
            //3.) is there any intersection points that are not a node in multi-line or multi-point
            var wktList = GetStartAndEndPointWKTString(geom, intersectFeature);
            // The intersection is sorted into contacts at a line end, collected in multi and added
            // as one multipoint feature, and other parts, each added as its own error feature.
            Feature intersectionResult = geom.GetIntersection(intersectFeature);
            MultipointShape multi = new MultipointShape();
            if (intersectionResult != null)
            {
                // A single intersection equal to any end of either line counts as an end contact.
                if (Convert.ToBase64String(intersectionResult.GetWellKnownBinary()) == Convert.ToBase64String(geom.GetEndPoint().GetWellKnownBinary())
                    || Convert.ToBase64String(intersectionResult.GetWellKnownBinary()) == Convert.ToBase64String(geom.GetStartPoint().GetWellKnownBinary())
                    || Convert.ToBase64String(intersectionResult.GetWellKnownBinary()) == Convert.ToBase64String(intersectFeature.GetEndPoint().GetWellKnownBinary())
                    || Convert.ToBase64String(intersectionResult.GetWellKnownBinary()) == Convert.ToBase64String(intersectFeature.GetStartPoint().GetWellKnownBinary()))
                {
                    multi.Points.Add((PointShape)intersectionResult.GetShape());
                }
                else if (intersectionResult.GetShape() is GeometryCollectionShape)
                {
                    // A mixed result is split up: end contacts go to multi, other multipoints are
                    // broken into point features, and remaining parts such as overlapping lines
                    // are added whole.
                    GeometryCollectionShape geomColl = (GeometryCollectionShape)intersectionResult.GetShape();
                    for (int i = 0; i < geomColl.Shapes.Count; i++)
                    {
                        // Looked up among the Base64 end-point strings built for both lines.
                        if (wktList.Contains(Convert.ToBase64String(geomColl.Shapes[i].GetWellKnownBinary())))
                        {
                            multi.Points.Add((PointShape)geomColl.Shapes[i]);
                        }
                        else if (geomColl.Shapes[i] is MultipointShape)
                        {
                            foreach (PointShape point in (((MultipointShape)geomColl.Shapes[i]).Points))
                            {
                                results.Add(point.GetFeature());
                            }
                        }
                        else
                        {
                            results.Add(geomColl.Shapes[i].GetFeature());
                        }
                    }
                }
                else if (intersectionResult.GetWellKnownText().Contains("MULTIPOINT"))
                {
                    MultipointShape points = (MultipointShape)intersectionResult.GetShape();
                    for (int i = 0; i < points.Points.Count; i++)
                    {
                        if (wktList.Contains(Convert.ToBase64String(points.Points[i].GetWellKnownBinary())))
                        {
                            multi.Points.Add(points.Points[i]);
                        }
                        else
                        {
                            results.Add(points.Points[i].GetFeature());
                        }
                    }
                }
                else
                {
                    // Any other intersection, such as a single interior crossing point or a shared
                    // line, is an error as it stands.
                    results.Add(intersectionResult);
                }
                // End contacts are reported together as one multipoint feature; the line rules
                // above drop or keep it by shape type.
                if (multi.Points.Count > 0)
                {
                    results.Add(multi.GetFeature());
                }
            }
        }

        /// <summary>
        /// Base64 text of the well-known binary of both features' start and end points, four
        /// strings used for byte-exact lookup.
        /// </summary>
        private static Collection<string> GetStartAndEndPointWKTString(Feature feature1, Feature feature2)
        {
            return new Collection<string>(){
                                                Convert.ToBase64String(feature1.GetStartPoint().GetWellKnownBinary()),
                                                Convert.ToBase64String(feature2.GetStartPoint().GetWellKnownBinary()),
                                                Convert.ToBase64String(feature1.GetEndPoint().GetWellKnownBinary()),
                                                Convert.ToBase64String(feature2.GetEndPoint().GetWellKnownBinary())
                                             };
        }


        /// <summary>
        /// Folds the features into one by pairwise Union starting from the first; an empty input
        /// has no element 0, so the indexer throws.
        /// </summary>
        private static Feature UnionFeatures(IEnumerable<Feature> features)
        {
            List<Feature> featureList = new List<Feature>(features);

            Feature resultFeature = featureList[0];
            for (int i = 1; i < featureList.Count; i++)
            {
                resultFeature = resultFeature.Union(featureList[i]);
            }
            return resultFeature;
        }

        /// <summary>
        /// Inserts each shape under its bounding box and builds the STR-tree. After Build the tree
        /// accepts no more inserts, so changed shapes need a fresh tree.
        /// </summary>
        private static STRtree BuildRTreeIndex(IEnumerable<BaseShape> baseShapes)
        {
            STRtree rTree = new STRtree();

            foreach (BaseShape bs1 in baseShapes)
            {
                RectangleShape rect = bs1.GetBoundingBox();
                Envelope bBox = new Envelope(rect.UpperLeftPoint.X, rect.LowerRightPoint.X, rect.UpperLeftPoint.Y, rect.LowerRightPoint.Y);
                rTree.Insert(bBox, bs1);
            }

            rTree.Build();

            return rTree;
        }

        /// <summary>
        /// Feature version of the index; queries return the stored Feature objects, which callers
        /// cast back.
        /// </summary>
        private static STRtree BuildRTreeIndex(IEnumerable<Feature> features)
        {
            STRtree rTree = new STRtree();

            foreach (Feature item in features)
            {
                RectangleShape rect = item.GetBoundingBox();
                Envelope bBox = new Envelope(rect.UpperLeftPoint.X, rect.LowerRightPoint.X, rect.UpperLeftPoint.Y, rect.LowerRightPoint.Y);
                rTree.Insert(bBox, item);
            }

            rTree.Build();

            return rTree;
        }



        #endregion
    }
}
