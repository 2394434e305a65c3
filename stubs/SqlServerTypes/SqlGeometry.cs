// Stand-in for Microsoft.SqlServer.Types' SqlGeometry, whose native spatial code fails on Linux: the
// members that 001's files call, each handing its work on to NetTopologySuite. Points are numbered
// from 1, as SQL Server numbers them.
using System;
using System.Data.SqlTypes;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Buffer;
using NetTopologySuite.Operation.Valid;

namespace Microsoft.SqlServer.Types
{
    public class SqlGeometry : INullable
    {
        private static readonly GeometryFactory factory = new GeometryFactory();
        private readonly Geometry geometry;
        private readonly int srid;

        private SqlGeometry(Geometry geometry, int srid)
        {
            this.geometry = geometry;
            this.srid = srid;
        }

        public static SqlGeometry Null
        {
            get { return new SqlGeometry(null, 0); }
        }

        public bool IsNull
        {
            get { return geometry == null; }
        }

        public static SqlGeometry STGeomFromWKB(SqlBytes wkbGeometry, int srid)
        {
            if (wkbGeometry == null || wkbGeometry.IsNull)
            {
                return Null;
            }
            return new SqlGeometry(new WKBReader().Read(wkbGeometry.Value), srid);
        }

        public static SqlGeometry Point(double x, double y, int srid)
        {
            return new SqlGeometry(factory.CreatePoint(new Coordinate(x, y)), srid);
        }

        public SqlBytes STAsBinary()
        {
            return IsNull ? SqlBytes.Null : new SqlBytes(new WKBWriter(ByteOrder.LittleEndian).Write(geometry));
        }

        public SqlChars STAsText()
        {
            return IsNull ? SqlChars.Null : new SqlChars(geometry.AsText());
        }

        public override string ToString()
        {
            return IsNull ? "Null" : geometry.AsText();
        }

        public SqlString STGeometryType()
        {
            return IsNull ? SqlString.Null : new SqlString(geometry.GeometryType);
        }

        /// <summary>
        /// True when this instance is of the named type or of a type beneath it (a MultiPolygon is
        /// also a GeometryCollection and every instance is a Geometry).
        /// </summary>
        public bool InstanceOf(string geometryType)
        {
            if (IsNull || geometryType == null)
            {
                return false;
            }
            switch (geometryType.ToUpperInvariant())
            {
                case "GEOMETRY": return true;
                case "POINT": return geometry is Point;
                case "CURVE":
                case "LINESTRING": return geometry is LineString;
                case "SURFACE":
                case "POLYGON": return geometry is Polygon;
                case "GEOMETRYCOLLECTION": return geometry is GeometryCollection;
                case "MULTIPOINT": return geometry is MultiPoint;
                case "MULTICURVE":
                case "MULTILINESTRING": return geometry is MultiLineString;
                case "MULTISURFACE":
                case "MULTIPOLYGON": return geometry is MultiPolygon;
                default: return false;
            }
        }

        public SqlDouble STX
        {
            get { return geometry is Point ? new SqlDouble(((Point)geometry).X) : SqlDouble.Null; }
        }

        public SqlDouble STY
        {
            get { return geometry is Point ? new SqlDouble(((Point)geometry).Y) : SqlDouble.Null; }
        }

        public SqlDouble STArea()
        {
            return IsNull ? SqlDouble.Null : new SqlDouble(geometry.Area);
        }

        public SqlDouble STDistance(SqlGeometry other)
        {
            // Works on any two instances, whatever their SRIDs; SQL Server gives null when the two
            // SRIDs differ.
            return IsNull || other.IsNull ? SqlDouble.Null : new SqlDouble(geometry.Distance(other.geometry));
        }

        public SqlInt32 STNumPoints()
        {
            return IsNull ? SqlInt32.Null : new SqlInt32(geometry.NumPoints);
        }

        public SqlInt32 STNumGeometries()
        {
            return IsNull ? SqlInt32.Null : new SqlInt32(geometry.NumGeometries);
        }

        public SqlGeometry STPointN(int n)
        {
            Coordinate[] coordinates = IsNull ? new Coordinate[0] : geometry.Coordinates;
            if (n < 1 || n > coordinates.Length)
            {
                return Null;
            }
            return new SqlGeometry(factory.CreatePoint(coordinates[n - 1].Copy()), srid);
        }

        public SqlGeometry STGeometryN(int n)
        {
            if (IsNull || n < 1 || n > geometry.NumGeometries)
            {
                return Null;
            }
            return new SqlGeometry(geometry.GetGeometryN(n - 1), srid);
        }

        public SqlGeometry STStartPoint()
        {
            return STPointN(1);
        }

        public SqlGeometry STEndPoint()
        {
            return IsNull ? Null : STPointN(geometry.NumPoints);
        }

        public SqlGeometry STCentroid()
        {
            // Gives NetTopologySuite's centroid for every kind of instance, so points and lines
            // get one too; SQL Server gives a centroid only for polygon instances and null for the
            // others.
            return IsNull ? Null : new SqlGeometry(geometry.Centroid, srid);
        }

        public SqlGeometry STConvexHull()
        {
            return IsNull ? Null : new SqlGeometry(geometry.ConvexHull(), srid);
        }

        public SqlGeometry STBuffer(double distance)
        {
            return IsNull ? Null : new SqlGeometry(geometry.Buffer(distance), srid);
        }

        /// <summary>
        /// Round buffer whose arcs stray from the true circle by at most tolerance (a fraction of
        /// the distance when relative is true).
        /// </summary>
        public SqlGeometry BufferWithTolerance(double distance, double tolerance, bool relative)
        {
            if (IsNull)
            {
                return Null;
            }
            double radius = Math.Abs(distance);
            double error = relative ? tolerance * radius : tolerance;
            int quadrantSegments = BufferParameters.DefaultQuadrantSegments;
            if (radius > 0 && error > 0 && error < radius)
            {
                quadrantSegments = Math.Max(1, (int)Math.Ceiling(Math.PI / (4 * Math.Acos(1 - error / radius))));
            }
            return new SqlGeometry(geometry.Buffer(distance, quadrantSegments), srid);
        }

        public SqlGeometry STUnion(SqlGeometry other)
        {
            return Combine(other, (a, b) => a.Union(b));
        }

        public SqlGeometry STIntersection(SqlGeometry other)
        {
            return Combine(other, (a, b) => a.Intersection(b));
        }

        public SqlGeometry STDifference(SqlGeometry other)
        {
            return Combine(other, (a, b) => a.Difference(b));
        }

        public SqlGeometry STSymDifference(SqlGeometry other)
        {
            return Combine(other, (a, b) => a.SymmetricDifference(b));
        }

        public SqlGeometry MakeValid()
        {
            return IsNull ? Null : new SqlGeometry(GeometryFixer.Fix(geometry), srid);
        }

        public SqlBoolean STIsValid()
        {
            return IsNull ? SqlBoolean.Null : new SqlBoolean(geometry.IsValid);
        }

        /// <summary>
        /// "Valid", or the reason NetTopologySuite gives for the instance being invalid.
        /// </summary>
        public string IsValidDetailed()
        {
            if (IsNull)
            {
                return null;
            }
            TopologyValidationError error = new IsValidOp(geometry).ValidationError;
            return error == null ? "Valid" : error.ToString();
        }

        public SqlBoolean STContains(SqlGeometry other)
        {
            return Test(other, (a, b) => a.Contains(b));
        }

        public SqlBoolean STCrosses(SqlGeometry other)
        {
            return Test(other, (a, b) => a.Crosses(b));
        }

        public SqlBoolean STDisjoint(SqlGeometry other)
        {
            return Test(other, (a, b) => a.Disjoint(b));
        }

        public SqlBoolean STEquals(SqlGeometry other)
        {
            return Test(other, (a, b) => a.EqualsTopologically(b));
        }

        public SqlBoolean STIntersects(SqlGeometry other)
        {
            return Test(other, (a, b) => a.Intersects(b));
        }

        public SqlBoolean STOverlaps(SqlGeometry other)
        {
            return Test(other, (a, b) => a.Overlaps(b));
        }

        public SqlBoolean STTouches(SqlGeometry other)
        {
            return Test(other, (a, b) => a.Touches(b));
        }

        public SqlBoolean STWithin(SqlGeometry other)
        {
            return Test(other, (a, b) => a.Within(b));
        }

        /// <summary>
        /// An empty result is GEOMETRYCOLLECTION EMPTY whatever the inputs, as SQL Server gives it.
        /// </summary>
        private SqlGeometry Combine(SqlGeometry other, Func<Geometry, Geometry, Geometry> operation)
        {
            // The two SRIDs are not compared, and the result takes this instance's SRID; SQL
            // Server returns null when the SRIDs of the two instances differ.
            if (IsNull || other == null || other.IsNull)
            {
                return Null;
            }
            Geometry result = operation(geometry, other.geometry);
            return new SqlGeometry(result.IsEmpty ? factory.CreateGeometryCollection() : result, srid);
        }

        private SqlBoolean Test(SqlGeometry other, Func<Geometry, Geometry, bool> predicate)
        {
            // Here too the SRIDs are not compared, so instances with different SRIDs still get a
            // true or false; SQL Server returns null for them.
            return IsNull || other == null || other.IsNull ? SqlBoolean.Null : new SqlBoolean(predicate(geometry, other.geometry));
        }
    }
}
