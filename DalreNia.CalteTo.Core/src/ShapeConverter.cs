/*
 * Converts between the library's shapes and NetTopologySuite geometries, and reads well-known text
 * and binary into geometries. Shapes go one way through their own ToGeometry with the shared
 * factory and an outer-ring order. Geometries come back through JtsShapeToShape, or through
 * ToMultipolygon and ToMultiline, which flatten collections first. ToLinearRing closes a vertex
 * list and turns it to the requested orientation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// Turns shapes into NetTopologySuite geometries and back, and reads well-known text and
	/// binary through NetTopologySuite.
	/// </summary>
	internal static class ShapeConverter
	{
		/// <summary>
		/// One factory is shared by every conversion and by the WKT reader; the WKB reader is built
		/// without it.
		/// </summary>
		private static readonly GeometryFactory factory = new GeometryFactory();

		internal static GeometryFactory Factory
		{
			get { return factory; }
		}

		internal static Geometry ShapeToJtsShape(BaseShape shape)
		{
			return ShapeToJtsShape(shape, RingOrder.Unknown);
		}

		internal static Geometry ShapeToJtsShape(BaseShape shape, RingOrder outerRingOrder)
		{
			return shape.ToGeometry(factory, outerRingOrder);
		}

		internal static Geometry ShapeToJtsShape(byte[] wellKnownBinary)
		{
			return ReadWellKnownBinary(wellKnownBinary);
		}

		internal static BaseShape JtsShapeToShape(Geometry geometry)
		{
			BaseShape shape;
			// LinearRing derives from LineString, so it becomes a LineShape; a plain
			// GeometryCollection and any other type fall through to GeometryCollectionShape.
			if (geometry is Point)
			{
				shape = new PointShape();
			}
			else if (geometry is LineString)
			{
				shape = new LineShape();
			}
			else if (geometry is Polygon)
			{
				shape = new PolygonShape();
			}
			else if (geometry is MultiPoint)
			{
				shape = new MultipointShape();
			}
			else if (geometry is MultiLineString)
			{
				shape = new MultilineShape();
			}
			else if (geometry is MultiPolygon)
			{
				shape = new MultipolygonShape();
			}
			else
			{
				shape = new GeometryCollectionShape();
			}
			shape.LoadFromGeometry(geometry);
			return shape;
		}

		/// <summary>
		/// The geometry as the kind a shape loads from, or ArgumentException when it is another.
		/// </summary>
		internal static T As<T>(Geometry geometry) where T : Geometry
		{
			// The as-cast also yields null for a null geometry, so null throws the same
			// ArgumentException as a wrong type.
			T result = geometry as T;
			if (result == null)
			{
				throw new ArgumentException(ExceptionDescription.WkbTypeError, "geometry");
			}
			return result;
		}

		internal static Geometry ReadWellKnownText(string wellKnownText)
		{
			try
			{
				return new WKTReader(factory).Read(wellKnownText);
			}
			catch (ParseException)
			{
				// Only parse errors are rewrapped as ArgumentException; other exceptions from the
				// reader pass through unchanged.
				throw new ArgumentException(ExceptionDescription.WktFormatIsWrong, "wellKnownText");
			}
		}

		internal static Geometry ReadWellKnownBinary(byte[] wellKnownBinary)
		{
			try
			{
				return new WKBReader().Read(wellKnownBinary);
			}
			catch (Exception ex) when (ex is ParseException || ex is System.IO.IOException || ex is ArgumentException)
			{
				throw new ArgumentException(ExceptionDescription.WkbIsInvalid, "wellKnownBinary");
			}
		}

		/// <summary>
		/// The polygons of the geometry as a MultipolygonShape, or null when it has none.
		/// Points and lines in it are dropped.
		/// </summary>
		internal static MultipolygonShape ToMultipolygon(Geometry geometry)
		{
			MultipolygonShape result = new MultipolygonShape();
			// Flatten unpacks nested collections so polygons inside them are found; empty polygons
			// are skipped.
			foreach (Polygon polygon in Flatten(geometry).OfType<Polygon>())
			{
				if (!polygon.IsEmpty)
				{
					PolygonShape polygonShape = new PolygonShape();
					polygonShape.LoadFromGeometry(polygon);
					result.Polygons.Add(polygonShape);
				}
			}
			// Returns null when no polygon is found, whereas ToMultiline returns an empty shape.
			return result.Polygons.Count == 0 ? null : result;
		}

		/// <summary>
		/// The lines of the geometry as a MultilineShape (empty when it has none).
		/// </summary>
		internal static MultilineShape ToMultiline(Geometry geometry)
		{
			MultilineShape result = new MultilineShape();
			// Polygons are not LineStrings, so their boundaries are not collected; a LinearRing
			// is.
			foreach (LineString line in Flatten(geometry).OfType<LineString>())
			{
				if (!line.IsEmpty)
				{
					result.Lines.Add(new LineShape(ToVertices(line.Coordinates)));
				}
			}
			return result;
		}

		internal static IEnumerable<Geometry> Flatten(Geometry geometry)
		{
			// Multi-geometries derive from GeometryCollection, so they are unpacked too,
			// depth-first in their stored order.
			if (geometry is GeometryCollection)
			{
				for (int i = 0; i < geometry.NumGeometries; i++)
				{
					foreach (Geometry item in Flatten(geometry.GetGeometryN(i)))
					{
						yield return item;
					}
				}
			}
			else
			{
				yield return geometry;
			}
		}

		internal static IEnumerable<Vertex> ToVertices(IEnumerable<Coordinate> coordinates)
		{
			// Only X and Y are kept, and the vertices are built lazily as the sequence is
			// enumerated.
			return coordinates.Select(c => new Vertex(c.X, c.Y));
		}

		internal static Coordinate[] ToCoordinates(IEnumerable<Vertex> vertices)
		{
			return vertices.Select(v => new Coordinate(v.X, v.Y)).ToArray();
		}

		/// <summary>
		/// A linear ring of the vertices, turned to run clockwise or counterclockwise as asked
		/// (Unknown keeps the order). An open ring is closed.
		/// </summary>
		internal static LinearRing ToLinearRing(IEnumerable<Vertex> vertices, RingOrder ringOrder)
		{
			Coordinate[] coordinates = ToCoordinates(vertices);
			if (coordinates.Length == 0)
			{
				return factory.CreateLinearRing();
			}
			// Closes an open ring, e.g. (0,0),(1,0),(1,1) gains a fourth coordinate (0,0), copied
			// as its own object.
			if (!coordinates[0].Equals2D(coordinates[coordinates.Length - 1]))
			{
				coordinates = coordinates.Concat(new[] { coordinates[0].Copy() }).ToArray();
			}
			// A ring with fewer than four coordinates keeps its order, because it is too short to
			// have an orientation.
			if (ringOrder != RingOrder.Unknown && coordinates.Length >= 4)
			{
				bool isCounterclockwise = Orientation.IsCCW(coordinates);
				// Reverses on a mismatch, e.g. a counterclockwise ring asked to be Clockwise gives
				// true != false.
				if (isCounterclockwise != (ringOrder == RingOrder.Counterclockwise))
				{
					Array.Reverse(coordinates);
				}
			}
			return factory.CreateLinearRing(coordinates);
		}

		internal static RingOrder Opposite(RingOrder ringOrder)
		{
			// Unknown, and any other value, maps to Unknown.
			switch (ringOrder)
			{
				case RingOrder.Clockwise:
					return RingOrder.Counterclockwise;
				case RingOrder.Counterclockwise:
					return RingOrder.Clockwise;
				default:
					return RingOrder.Unknown;
			}
		}
	}
}
