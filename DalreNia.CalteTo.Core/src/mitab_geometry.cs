/*
 * Picks a point at which to draw a polygon's label. It uses the centre of the bounding box if that
 * point falls inside the polygon; otherwise it uses the middle of the widest inside run found on
 * five horizontal lines across the box. Inside tests count ring crossings over the exterior ring
 * and every interior ring, so a point in a hole counts as outside. The chosen point is written
 * into the caller's OGRPoint, and the return code says whether a point inside the polygon was
 * found.
 */
using System;
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Geometry helpers of the MapInfo port: where to put the label of a region.
    /// </summary>
    internal class mitab_geometry
    {
        private const int NUM_SCANLINES = 5;

        /// <summary>
        /// A label point inside a polygon: the centre of its MBR when that is inside, otherwise
        /// the middle of the longest inside span found on 5 horizontal scan lines. Returns
        /// OGRERR_FAILURE (with the MBR centre) when no inside span is found.
        /// </summary>
        public OGRErr OGRPolygonLabelPoint(OGRPolygon poPoly, OGRPoint poLabelPoint)
        {
            if (poPoly == null || poPoly.getExteriorRing() == null)
                return OGRErr.OGRERR_FAILURE;

            OGREnvelope oEnv = new OGREnvelope();
            poPoly.getEnvelope(oEnv);

            poLabelPoint.setX((oEnv.MaxX + oEnv.MinX) / 2.0);
            poLabelPoint.setY((oEnv.MaxY + oEnv.MinY) / 2.0);

            if (OGRIntersectPointPolygon(poLabelPoint, poPoly))
                return OGRErr.OGRERR_NONE;

            int numRings = poPoly.getNumInteriorRings() + 1;
            // The lines are spaced a fifth of the box height apart, starting one step below the
            // top. For MinY 0 and MaxY 10, k = 1..5 gives y = 8, 6, 4, 2, 0.
            double skip = (oEnv.MaxY - oEnv.MinY) / NUM_SCANLINES;
            double max_len = 0;
            List<double> xintersect = new List<double>();

            for (int k = 1; k <= NUM_SCANLINES; k++)
            {
                double y = oEnv.MaxY - k * skip;

                // A y that meets no vertex exactly: halfway between the nearest vertex below and
                // the nearest at or above.
                double lo_y = double.NegativeInfinity, hi_y = double.PositiveInfinity;
                for (int j = 0; j < numRings; j++)
                {
                    OGRLinearRing poRing = TABDefineFuntion.OGR_GET_RING(poPoly, j);
                    for (int i = 0; i < poRing.getNumPoints(); i++)
                    {
                        double dY = poRing.getY(i);
                        if (dY < y && dY > lo_y) lo_y = dY;
                        if (dY >= y && dY < hi_y) hi_y = dY;
                    }
                }
                // No vertex lies below MinY, so the last line, which sits on the bottom edge, is
                // skipped here.
                if (double.IsInfinity(lo_y) || double.IsInfinity(hi_y) || lo_y == hi_y)
                    continue;
                // Moving y halfway between vertex heights keeps the line off every vertex, so each
                // crossing is in the middle of an edge and the crossings pair up. For vertex
                // heights 3 and 7 around y = 6, y becomes 5.
                y = (hi_y + lo_y) / 2.0;

                xintersect.Clear();
                for (int j = 0; j < numRings; j++)
                {
                    OGRLinearRing poRing = TABDefineFuntion.OGR_GET_RING(poPoly, j);
                    int n = poRing.getNumPoints();
                    if (n == 0)
                        continue;

                    double x1 = poRing.getX(n - 1), y1 = poRing.getY(n - 1);
                    for (int i = 0; i < n; i++)
                    {
                        double x2 = poRing.getX(i), y2 = poRing.getY(i);
                        // The y1 != y2 check leaves out horizontal edges, whose slope would divide
                        // by zero.
                        if (TABDefineFuntion.EDGE_CHECK(y1, y, y2) == 1 && y1 != y2)
                        {
                            double slope = (x2 - x1) / (y2 - y1);
                            // This is the x where the edge meets the scan line. For the edge
                            // (0,0)-(4,8) at y = 5, the slope is 0.5 and x = 2.5.
                            xintersect.Add(x1 + (y - y1) * slope);
                        }
                        x1 = x2;
                        y1 = y2;
                    }
                }

                // Once sorted, each pair of crossings is an entry and an exit, bounding an inside
                // run; holes split the runs. For xs 1, 3, 6, 10 the runs are 1–3 and 6–10, so the
                // wider one gives x = 8.
                xintersect.Sort();
                for (int i = 0; i + 1 < xintersect.Count; i += 2)
                {
                    double len = Math.Abs(xintersect[i + 1] - xintersect[i]);
                    if (len > max_len)
                    {
                        max_len = len;
                        poLabelPoint.setX((xintersect[i] + xintersect[i + 1]) / 2.0);
                        poLabelPoint.setY(y);
                    }
                }
            }

            if (poLabelPoint.getX() < oEnv.MinX || poLabelPoint.getY() < oEnv.MinY ||
                poLabelPoint.getX() > oEnv.MaxX || poLabelPoint.getY() > oEnv.MaxY)
            {
                poLabelPoint.setX((oEnv.MaxX + oEnv.MinX) / 2.0);
                poLabelPoint.setY((oEnv.MaxY + oEnv.MinY) / 2.0);
                return OGRErr.OGRERR_FAILURE;
            }

            // A max_len of 0 means no run was found, and the point is still the box centre that
            // was tested outside above.
            return max_len > 0 ? OGRErr.OGRERR_NONE : OGRErr.OGRERR_FAILURE;
        }

        /// <summary>
        /// Inside the polygon: inside an odd number of its rings.
        /// </summary>
        private static bool OGRIntersectPointPolygon(OGRPoint poPoint, OGRPolygon poPoly)
        {
            bool status = false;
            // Each ring that contains the point flips status, so a point inside the exterior ring
            // and one hole ends up outside.
            for (int i = 0; i < poPoly.getNumInteriorRings() + 1; i++)
            {
                if (OGRPointInRing(poPoint, TABDefineFuntion.OGR_GET_RING(poPoly, i)))
                    status = !status;
            }
            return status;
        }

        internal static bool OGRPointInRing(OGRPoint poPoint, OGRLineString poRing)
        {
            bool status = false;
            int n = poRing.getNumPoints();
            double x = poPoint.getX(), y = poPoint.getY();

            // j trails i, so each step tests the edge from the previous vertex to the current one,
            // and the first step tests the closing edge from last to first. The half-open y test
            // counts a vertex on the line only once and never divides on a horizontal edge; a
            // crossing counts when the edge lies to the right of the point.
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                double xi = poRing.getX(i), yi = poRing.getY(i);
                double xj = poRing.getX(j), yj = poRing.getY(j);
                if (((yi <= y && y < yj) || (yj <= y && y < yi)) &&
                    (x < (xj - xi) * (y - yi) / (yj - yi) + xi))
                {
                    status = !status;
                }
            }
            return status;
        }
    }
}
