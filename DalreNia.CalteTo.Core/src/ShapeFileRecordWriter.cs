/*
 * Turns a shape into the bytes of one shape file record content: a 32-bit shape type code, then
 * either a single point or a bounding box, part and point counts, part start indexes, XY pairs and
 * optional Z and M blocks. ToRecordContent converts the shape to a NetTopologySuite geometry.
 * GetParts splits it into coordinate arrays that match the target type and orients polygon rings.
 * WritePoint or WriteParts then writes the arrays through BinaryWriter, which is little-endian.
 * The WriteBigEndian helpers serve the big-endian fields, and ShxFile also calls them for its
 * index entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Writes shapes as shape file record contents of a given shape type. Polygon outer rings are
    /// written clockwise and holes counterclockwise, as the format requires; Z values are taken
    /// from the shape where it has them and M values are written as 0.
    /// </summary>
    internal static class ShapeFileRecordWriter
    {
        /// <summary>
        /// Writes the four bytes of value most significant first, whereas BinaryWriter.Write(int)
        /// writes least significant first; e.g. 50 goes out as 00 00 00 32.
        /// </summary>
        internal static void WriteBigEndian(BinaryWriter writer, int value)
        {
            byte[] bytes = new byte[4];
            WriteBigEndian(bytes, 0, value);
            writer.Write(bytes);
        }

        /// <summary>
        /// The caller's array needs four bytes of room from offset. Each shift is followed by a
        /// cast that keeps only the low byte, so a negative value comes out in two's complement.
        /// </summary>
        internal static void WriteBigEndian(byte[] bytes, int offset, int value)
        {
            bytes[offset] = (byte)(value >> 24);
            bytes[offset + 1] = (byte)(value >> 16);
            bytes[offset + 2] = (byte)(value >> 8);
            bytes[offset + 3] = (byte)value;
        }

        /// <summary>
        /// The record content of the shape; a null shape gives a Null record. A shape of a kind
        /// the shape type cannot hold throws.
        /// </summary>
        internal static byte[] ToRecordContent(BaseShape shape, ShapeFileType shapeType)
        {
            // ToArray is taken inside the using blocks, before the writer and the memory stream
            // are disposed.
            using (MemoryStream memory = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(memory))
            {
                if (shape == null)
                {
                    // A null shape gives just the 4-byte code 0, whatever shapeType was asked for.
                    writer.Write((int)ShapeFileType.Null);
                }
                else
                {
                    Geometry geometry = ShapeConverter.ShapeToJtsShape(shape);
                    // GetParts throws before the type code is written, so a shape that does not
                    // fit shapeType produces no bytes at all.
                    List<Coordinate[]> parts = GetParts(geometry, shapeType);
                    writer.Write((int)shapeType);
                    if (ShapeFileRecordReader.IsPointType(shapeType))
                    {
                        // GetParts only lets a point type through with exactly one coordinate, so
                        // parts[0][0] always exists here.
                        WritePoint(writer, parts[0][0], shapeType);
                    }
                    else
                    {
                        WriteParts(writer, parts, shapeType);
                    }
                }
                // Flush pushes any buffered bytes into the memory stream before ToArray copies it.
                writer.Flush();
                return memory.ToArray();
            }
        }

        private static bool HasZ(ShapeFileType shapeType)
        {
            return shapeType == ShapeFileType.PointZ || shapeType == ShapeFileType.MultipointZ || shapeType == ShapeFileType.PolylineZ || shapeType == ShapeFileType.PolygonZ;
        }

        /// <summary>
        /// Every Z type also carries M fields; Multipatch and the plain 2D types have neither.
        /// </summary>
        private static bool HasM(ShapeFileType shapeType)
        {
            return HasZ(shapeType) || shapeType == ShapeFileType.PointM || shapeType == ShapeFileType.MultipointM || shapeType == ShapeFileType.PolylineM || shapeType == ShapeFileType.PolygonM;
        }

        /// <summary>
        /// Point types accept a Point or MultiPoint holding exactly one point. Multipoint types put
        /// every point in one part. Polyline types use one part per line string. Polygon types add
        /// each polygon's shell and then its holes. Any other pairing, including Null and
        /// Multipatch, leaves parts empty and throws. An empty member, such as an empty LineString
        /// inside a MultiLineString, throws too.
        /// </summary>
        private static List<Coordinate[]> GetParts(Geometry geometry, ShapeFileType shapeType)
        {
            List<Coordinate[]> parts = new List<Coordinate[]>();
            if (ShapeFileRecordReader.IsPointType(shapeType))
            {
                if (geometry.NumPoints == 1 && (geometry is Point || geometry is MultiPoint))
                {
                    parts.Add(geometry.Coordinates);
                }
            }
            else if (ShapeFileRecordReader.IsMultipointType(shapeType))
            {
                if (geometry is Point || geometry is MultiPoint)
                {
                    parts.Add(geometry.Coordinates);
                }
            }
            else if (ShapeFileRecordReader.IsPolylineType(shapeType))
            {
                if (geometry is LineString || geometry is MultiLineString)
                {
                    for (int i = 0; i < geometry.NumGeometries; i++)
                    {
                        parts.Add(geometry.GetGeometryN(i).Coordinates);
                    }
                }
            }
            else if (ShapeFileRecordReader.IsPolygonType(shapeType))
            {
                if (geometry is Polygon || geometry is MultiPolygon)
                {
                    for (int i = 0; i < geometry.NumGeometries; i++)
                    {
                        // Every member of a MultiPolygon is a Polygon, and a Polygon's only member
                        // is itself, so this cast holds for both accepted kinds.
                        Polygon polygon = (Polygon)geometry.GetGeometryN(i);
                        parts.Add(Orient(polygon.Shell.Coordinates, true));
                        foreach (LinearRing hole in polygon.Holes)
                        {
                            parts.Add(Orient(hole.Coordinates, false));
                        }
                    }
                }
            }

            if (parts.Count == 0 || parts.Exists(part => part.Length == 0))
            {
                throw new ArgumentException(ExceptionDescription.GeometrytypeIsWrong, "shape");
            }
            return parts;
        }

        /// <summary>
        /// Sums the cross products of consecutive vertices (the shoelace formula), which gives
        /// twice the signed area: positive when counterclockwise with Y up. The ring is closed, so
        /// pairing each vertex with the next covers every edge. For (0,0),(1,0),(1,1),(0,1),(0,0)
        /// the terms are 0+1+1+0 = 2, which is counterclockwise, so a request for clockwise
        /// reverses it. An area of exactly 0 counts as counterclockwise.
        /// </summary>
        private static Coordinate[] Orient(Coordinate[] ring, bool clockwise)
        {
            double area = 0;
            for (int i = 0; i + 1 < ring.Length; i++)
            {
                area += ring[i].X * ring[i + 1].Y - ring[i + 1].X * ring[i].Y;
            }
            if ((area < 0) != clockwise)
            {
                // Reverses a copy, leaving the passed array as it was.
                Coordinate[] reversed = (Coordinate[])ring.Clone();
                Array.Reverse(reversed);
                return reversed;
            }
            return ring;
        }

        /// <summary>
        /// A coordinate without Z has Z set to NaN; it is written as 0.
        /// </summary>
        private static double GetZ(Coordinate coordinate)
        {
            return double.IsNaN(coordinate.Z) ? 0 : coordinate.Z;
        }

        /// <summary>
        /// X and Y, then Z for Z types, then an M of 0 for Z and M types, each as an 8-byte
        /// little-endian double.
        /// </summary>
        private static void WritePoint(BinaryWriter writer, Coordinate coordinate, ShapeFileType shapeType)
        {
            writer.Write(coordinate.X);
            writer.Write(coordinate.Y);
            if (HasZ(shapeType))
            {
                writer.Write(GetZ(coordinate));
            }
            if (HasM(shapeType))
            {
                writer.Write(0d);
            }
        }

        private static void WriteParts(BinaryWriter writer, List<Coordinate[]> parts, ShapeFileType shapeType)
        {
            List<Coordinate> points = new List<Coordinate>();
            foreach (Coordinate[] part in parts)
            {
                points.AddRange(part);
            }

            // The box covers the points of every part; a new Envelope is null until the first
            // ExpandToInclude.
            Envelope envelope = new Envelope();
            // GetParts leaves at least one point, so both start values are always replaced. The Z
            // range is computed for every type but written only when HasZ.
            double minZ = double.MaxValue;
            double maxZ = double.MinValue;
            foreach (Coordinate point in points)
            {
                envelope.ExpandToInclude(point);
                minZ = Math.Min(minZ, GetZ(point));
                maxZ = Math.Max(maxZ, GetZ(point));
            }
            writer.Write(envelope.MinX);
            writer.Write(envelope.MinY);
            writer.Write(envelope.MaxX);
            writer.Write(envelope.MaxY);

            // Multipoint records have no part count and no part index array, only the point count.
            if (!ShapeFileRecordReader.IsMultipointType(shapeType))
            {
                writer.Write(parts.Count);
            }
            writer.Write(points.Count);
            if (!ShapeFileRecordReader.IsMultipointType(shapeType))
            {
                // Each part's start index within the flattened point list; a shell of 5 points and
                // a hole of 4 give starts 0 and 5 and a point count of 9.
                int start = 0;
                foreach (Coordinate[] part in parts)
                {
                    writer.Write(start);
                    start += part.Length;
                }
            }
            foreach (Coordinate point in points)
            {
                writer.Write(point.X);
                writer.Write(point.Y);
            }

            if (HasZ(shapeType))
            {
                writer.Write(minZ);
                writer.Write(maxZ);
                foreach (Coordinate point in points)
                {
                    writer.Write(GetZ(point));
                }
            }
            // M range and all M values are written as 0.
            if (HasM(shapeType))
            {
                writer.Write(0d);
                writer.Write(0d);
                foreach (Coordinate point in points)
                {
                    writer.Write(0d);
                }
            }
        }
    }
}
