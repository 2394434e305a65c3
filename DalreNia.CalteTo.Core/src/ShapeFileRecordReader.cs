using System;
using System.Collections.Generic;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Reads shape file record contents (the bytes after the 8-byte record header, starting with
    /// the shape type) into well-known binary. Z and M values are not carried over.
    /// </summary>
    internal static class ShapeFileRecordReader
    {
        private const int boxEnd = 36;

        internal static int ReadBigEndianInt32(byte[] bytes, int offset)
        {
            return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
        }

        internal static ShapeFileType GetShapeType(byte[] content)
        {
            return content.Length < 4 ? ShapeFileType.Null : (ShapeFileType)BitConverter.ToInt32(content, 0);
        }

        internal static bool IsPointType(ShapeFileType type)
        {
            return type == ShapeFileType.Point || type == ShapeFileType.PointZ || type == ShapeFileType.PointM;
        }

        internal static bool IsMultipointType(ShapeFileType type)
        {
            return type == ShapeFileType.Multipoint || type == ShapeFileType.MultipointZ || type == ShapeFileType.MultipointM;
        }

        internal static bool IsPolylineType(ShapeFileType type)
        {
            return type == ShapeFileType.Polyline || type == ShapeFileType.PolylineZ || type == ShapeFileType.PolylineM;
        }

        internal static bool IsPolygonType(ShapeFileType type)
        {
            return type == ShapeFileType.Polygon || type == ShapeFileType.PolygonZ || type == ShapeFileType.PolygonM;
        }

        /// <summary>
        /// The record's box: the point itself for point records, the stored box otherwise, null
        /// for a Null record.
        /// </summary>
        internal static RectangleShape GetBoundingBox(byte[] content)
        {
            ShapeFileType type = GetShapeType(content);
            if (type == ShapeFileType.Null)
            {
                return null;
            }
            if (IsPointType(type))
            {
                double x = BitConverter.ToDouble(content, 4);
                double y = BitConverter.ToDouble(content, 12);
                return new RectangleShape(x, y, x, y);
            }
            return new RectangleShape(BitConverter.ToDouble(content, 4), BitConverter.ToDouble(content, 28), BitConverter.ToDouble(content, 20), BitConverter.ToDouble(content, 12));
        }

        /// <summary>
        /// The points of each part: one part for point and multipoint records, the parts of line,
        /// polygon and multipatch records.
        /// </summary>
        internal static List<double[]> ReadParts(byte[] content)
        {
            ShapeFileType type = GetShapeType(content);
            List<double[]> parts = new List<double[]>();
            if (type == ShapeFileType.Null)
            {
                return parts;
            }
            if (IsPointType(type))
            {
                parts.Add(new double[] { BitConverter.ToDouble(content, 4), BitConverter.ToDouble(content, 12) });
                return parts;
            }
            if (IsMultipointType(type))
            {
                int count = BitConverter.ToInt32(content, boxEnd);
                parts.Add(ReadPoints(content, boxEnd + 4, 0, count));
                return parts;
            }

            int partCount = BitConverter.ToInt32(content, boxEnd);
            int pointCount = BitConverter.ToInt32(content, boxEnd + 4);
            int partsStart = boxEnd + 8;
            int pointsStart = partsStart + 4 * partCount;
            if (type == ShapeFileType.Multipatch)
            {
                pointsStart += 4 * partCount;
            }
            for (int i = 0; i < partCount; i++)
            {
                int first = BitConverter.ToInt32(content, partsStart + 4 * i);
                int end = i + 1 < partCount ? BitConverter.ToInt32(content, partsStart + 4 * (i + 1)) : pointCount;
                parts.Add(ReadPoints(content, pointsStart, first, end - first));
            }
            return parts;
        }

        /// <summary>
        /// Point records give a point, multipoint records a multipoint, one-part lines a line and
        /// several parts a multiline. Polygon rings that run clockwise are outer rings and the
        /// others holes, each put in the smallest outer ring around it; one outer ring gives a
        /// polygon, several a multipolygon. Multipatch parts are read as lines. A Null record
        /// gives an empty array.
        /// </summary>
        internal static byte[] ToWellKnownBinary(byte[] content)
        {
            ShapeFileType type = GetShapeType(content);
            if (type == ShapeFileType.Null)
            {
                return new byte[0];
            }

            List<double[]> parts = ReadParts(content);
            using (MemoryStream memory = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(memory))
            {
                if (IsPointType(type))
                {
                    WritePoint(writer, parts[0], 0);
                }
                else if (IsMultipointType(type))
                {
                    WriteGeometryHeader(writer, WellKnownType.Multipoint);
                    writer.Write(parts[0].Length / 2);
                    for (int i = 0; i < parts[0].Length; i += 2)
                    {
                        WritePoint(writer, parts[0], i);
                    }
                }
                else if (IsPolygonType(type))
                {
                    List<List<double[]>> polygons = GroupRings(parts);
                    if (polygons.Count == 1)
                    {
                        WritePolygon(writer, polygons[0]);
                    }
                    else
                    {
                        WriteGeometryHeader(writer, WellKnownType.Multipolygon);
                        writer.Write(polygons.Count);
                        foreach (List<double[]> polygon in polygons)
                        {
                            WritePolygon(writer, polygon);
                        }
                    }
                }
                else if (parts.Count == 1)
                {
                    WriteLine(writer, parts[0]);
                }
                else
                {
                    WriteGeometryHeader(writer, WellKnownType.Multiline);
                    writer.Write(parts.Count);
                    foreach (double[] part in parts)
                    {
                        WriteLine(writer, part);
                    }
                }
                writer.Flush();
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Twice the signed area of a ring; negative when it runs clockwise.
        /// </summary>
        internal static double GetSignedArea(double[] ring)
        {
            double area = 0;
            int count = ring.Length / 2;
            for (int i = 0; i < count; i++)
            {
                int j = (i + 1) % count;
                area += ring[2 * i] * ring[2 * j + 1] - ring[2 * j] * ring[2 * i + 1];
            }
            return area;
        }

        /// <summary>
        /// Whether the point lies inside the ring, by counting the ring's edges crossed by a ray
        /// to the right of it.
        /// </summary>
        internal static bool IsInRing(double x, double y, double[] ring)
        {
            bool inside = false;
            int count = ring.Length / 2;
            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                double xi = ring[2 * i], yi = ring[2 * i + 1], xj = ring[2 * j], yj = ring[2 * j + 1];
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// Whether some vertex of the hole lies inside the outer ring.
        /// </summary>
        internal static bool IsHoleInRing(double[] hole, double[] outer)
        {
            for (int i = 0; i < hole.Length; i += 2)
            {
                if (IsInRing(hole[i], hole[i + 1], outer))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each list holds an outer ring followed by its holes. Without any clockwise ring every
        /// ring is taken as an outer ring, and a hole that no outer ring holds becomes one.
        /// </summary>
        internal static List<List<double[]>> GroupRings(List<double[]> rings)
        {
            List<List<double[]>> polygons = new List<List<double[]>>();
            List<double[]> holes = new List<double[]>();
            foreach (double[] ring in rings)
            {
                if (GetSignedArea(ring) < 0)
                {
                    polygons.Add(new List<double[]> { ring });
                }
                else
                {
                    holes.Add(ring);
                }
            }

            foreach (double[] hole in holes)
            {
                List<double[]> owner = null;
                double ownerArea = double.MaxValue;
                foreach (List<double[]> polygon in polygons)
                {
                    double area = Math.Abs(GetSignedArea(polygon[0]));
                    if (area < ownerArea && IsHoleInRing(hole, polygon[0]))
                    {
                        owner = polygon;
                        ownerArea = area;
                    }
                }

                if (owner == null)
                {
                    polygons.Add(new List<double[]> { hole });
                }
                else
                {
                    owner.Add(hole);
                }
            }
            return polygons;
        }

        private static double[] ReadPoints(byte[] content, int pointsStart, int first, int count)
        {
            double[] points = new double[count * 2];
            for (int i = 0; i < count * 2; i++)
            {
                points[i] = BitConverter.ToDouble(content, pointsStart + 8 * (first * 2 + i));
            }
            return points;
        }

        private static void WriteGeometryHeader(BinaryWriter writer, WellKnownType type)
        {
            writer.Write((byte)WkbByteOrder.LittleEndian);
            writer.Write((int)type);
        }

        private static void WritePoint(BinaryWriter writer, double[] points, int index)
        {
            WriteGeometryHeader(writer, WellKnownType.Point);
            writer.Write(points[index]);
            writer.Write(points[index + 1]);
        }

        private static void WriteLine(BinaryWriter writer, double[] points)
        {
            WriteGeometryHeader(writer, WellKnownType.Line);
            WriteCoordinates(writer, points);
        }

        private static void WritePolygon(BinaryWriter writer, List<double[]> rings)
        {
            WriteGeometryHeader(writer, WellKnownType.Polygon);
            writer.Write(rings.Count);
            foreach (double[] ring in rings)
            {
                WriteCoordinates(writer, ring);
            }
        }

        private static void WriteCoordinates(BinaryWriter writer, double[] points)
        {
            writer.Write(points.Length / 2);
            foreach (double value in points)
            {
                writer.Write(value);
            }
        }
    }
}
