/*
 * Converts between the library's features and shapes and GeoJSON text. Writing wraps a Feature in
 * a GeoJsonFeature and hands it to the shared GeoJsonSerializer. Reading parses text into a
 * GeoJsonObject, and ToShape then tests its concrete class and rebuilds the matching shape,
 * reusing itself for geometry collections and ToPolygon for each polygon of a multipolygon. Both
 * directions get the serializer through GetSerializer, which makes sure the shared instance
 * carries a strategy. Polygons are written from a counterclockwise copy rather than from the
 * caller's own rings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// Writes features as GeoJSON and reads them back, through GeoJsonSerializer and the GeoJSON
	/// object classes. Rings are written with the outer ring counterclockwise, as GeoJSON asks.
	/// </summary>
	internal static class GeoJsonHelper
	{
		/// <summary>
		/// Eight entries: seven geometry kinds plus Feature. The keys are the GeoJsonObjectType
		/// constants, matched case-sensitively by the default string comparer.
		/// </summary>
		private static readonly Dictionary<string, Type> knownTypeStrings = new Dictionary<string, Type>
		{
			{ GeoJsonObjectType.Point, typeof(GeoJsonPointShape) },
			{ GeoJsonObjectType.LineString, typeof(GeoJsonLineStringShape) },
			{ GeoJsonObjectType.Polygon, typeof(GeoJsonPolygonShape) },
			{ GeoJsonObjectType.MultiPoint, typeof(GeoJsonMultiPointShape) },
			{ GeoJsonObjectType.MultiLineString, typeof(GeoJsonMultiLineStringShape) },
			{ GeoJsonObjectType.MultiPolygon, typeof(GeoJsonMultiPolygonShape) },
			{ GeoJsonObjectType.GeometryCollection, typeof(GeoJsonGeometryCollectionShape) },
			{ GeoJsonObjectType.Feature, typeof(GeoJsonFeature) }
		};

		/// <summary>
		/// The GeoJSON "type" words and the classes that hold each kind.
		/// </summary>
		internal static Dictionary<string, Type> KnownTypeStrings
		{
			get { return knownTypeStrings; }
		}

		internal static string GetGeoJson(Feature feature)
		{
			Validators.CheckParameterIsNotNull(feature, "feature");
			GeoJsonSerializer serializer = GetSerializer();
			return serializer.ObjectToJson(new GeoJsonFeature(feature));
		}

		/// <summary>
		/// A Feature from a GeoJSON Feature, or a shape from a GeoJSON geometry.
		/// </summary>
		internal static object FromGeoJson(string geoJson)
		{
			Validators.CheckParameterIsNotNullOrEmpty(geoJson, "geoJson");
			// The text is read as UTF-8 into the common base type, and the result is then tested
			// against the concrete classes below.
			GeoJsonObject geoJsonObject = GetSerializer().JsonToObject<GeoJsonObject>(geoJson, Encoding.UTF8);
			GeoJsonFeature geoJsonFeature = geoJsonObject as GeoJsonFeature;
			if (geoJsonFeature != null)
			{
				// A feature with no properties gets an empty column set, so the Feature is never
				// built with null values.
				Dictionary<string, string> columnValues = geoJsonFeature.Properties ?? new Dictionary<string, string>();
				return new Feature(ToShape(geoJsonFeature.Geometry), columnValues);
			}
			return ToShape(geoJsonObject);
		}

		internal static GeoJsonObject ToGeoJsonObject(BaseShape shape)
		{
			Validators.CheckParameterIsNotNull(shape, "shape");
			switch (shape.GetWellKnownType())
			{
				case WellKnownType.Point:
					return new GeoJsonPointShape((PointShape)shape);
				case WellKnownType.Line:
					return new GeoJsonLineStringShape((LineShape)shape);
				case WellKnownType.Polygon:
					// A shape that reports Polygon but is not a PolygonShape is rebuilt from its
					// well-known binary before it is written.
					return new GeoJsonPolygonShape(AsPolygon(shape));
				case WellKnownType.Multipoint:
					return new GeoJsonMultiPointShape((MultipointShape)shape);
				case WellKnownType.Multiline:
					return new GeoJsonMultiLineStringShape((MultilineShape)shape);
				case WellKnownType.Multipolygon:
					return new GeoJsonMultiPolygonShape((MultipolygonShape)shape);
				case WellKnownType.GeometryCollection:
					return new GeoJsonGeometryCollectionShape((GeometryCollectionShape)shape);
				default:
					throw new ArgumentException(ExceptionDescription.ShapeTypeNotImplement, "shape");
			}
		}

		internal static BaseShape ToShape(GeoJsonObject geoJsonObject)
		{
			Validators.CheckParameterIsNotNull(geoJsonObject, "geoJsonObject");
			if (geoJsonObject is GeoJsonPointShape)
			{
				double[] xy = ((GeoJsonPointShape)geoJsonObject).XY;
				// Only the first two numbers of a position are read, x then y; any further
				// coordinate, such as an elevation, is dropped.
				return new PointShape(xy[0], xy[1]);
			}
			if (geoJsonObject is GeoJsonLineStringShape)
			{
				return new LineShape(ToVertices(((GeoJsonLineStringShape)geoJsonObject).Vertices));
			}
			if (geoJsonObject is GeoJsonPolygonShape)
			{
				return ToPolygon(((GeoJsonPolygonShape)geoJsonObject).Rings);
			}
			if (geoJsonObject is GeoJsonMultiPointShape)
			{
				return new MultipointShape(((GeoJsonMultiPointShape)geoJsonObject).Points.Select(xy => new PointShape(xy[0], xy[1])));
			}
			if (geoJsonObject is GeoJsonMultiLineStringShape)
			{
				return new MultilineShape(((GeoJsonMultiLineStringShape)geoJsonObject).Lines.Select(l => new LineShape(ToVertices(l))));
			}
			if (geoJsonObject is GeoJsonMultiPolygonShape)
			{
				// Each polygon arrives as a list of rings, with the outer ring first and the holes
				// after it.
				return new MultipolygonShape(((GeoJsonMultiPolygonShape)geoJsonObject).Polygons.Select(ToPolygon));
			}
			if (geoJsonObject is GeoJsonGeometryCollectionShape)
			{
				return new GeometryCollectionShape(((GeoJsonGeometryCollectionShape)geoJsonObject).Shapes.Select(ToShape));
			}
			throw new ArgumentException(ExceptionDescription.ShapeTypeNotImplement, "geoJsonObject");
		}

		internal static Collection<double[]> ToPositions(IEnumerable<Vertex> vertices)
		{
			return new Collection<double[]>(vertices.Select(v => new double[] { v.X, v.Y }).ToList());
		}

		internal static Collection<Collection<double[]>> ToPositions(PolygonShape polygon)
		{
			// The polygon is rebuilt from well-known binary written in counterclockwise ring
			// order. This gives a counterclockwise outer ring whatever the input's orientation,
			// and it leaves the caller's polygon untouched.
			PolygonShape oriented = new PolygonShape(polygon.GetWellKnownBinary(RingOrder.Counterclockwise));
			Collection<Collection<double[]>> rings = new Collection<Collection<double[]>>();
			rings.Add(ToPositions(oriented.OuterRing.Vertices));
			foreach (RingShape innerRing in oriented.InnerRings)
			{
				rings.Add(ToPositions(innerRing.Vertices));
			}
			return rings;
		}

		private static PolygonShape AsPolygon(BaseShape shape)
		{
			PolygonShape polygon = shape as PolygonShape;
			return polygon ?? new PolygonShape(shape.GetWellKnownBinary());
		}

		private static IEnumerable<Vertex> ToVertices(IEnumerable<double[]> positions)
		{
			// The Select is lazy, so the vertices are only created when the shape constructor
			// enumerates them.
			return positions.Select(xy => new Vertex(xy[0], xy[1]));
		}

		private static PolygonShape ToPolygon(Collection<Collection<double[]>> rings)
		{
			// rings[0] is taken as the outer ring and every later ring as a hole. An empty ring
			// list makes the Collection indexer throw ArgumentOutOfRangeException.
			return new PolygonShape(new RingShape(ToVertices(rings[0])), rings.Skip(1).Select(r => new RingShape(ToVertices(r))));
		}

		private static GeoJsonSerializer GetSerializer()
		{
			GeoJsonSerializer serializer = GeoJsonSerializer.Instance;
			// The shared instance is given a GeoJsonSerializeStrategy only while it has none;
			// later calls keep whatever strategy it already holds.
			if (serializer.Strategy == null)
			{
				serializer.Strategy = new GeoJsonSerializeStrategy();
			}
			return serializer;
		}
	}
}
