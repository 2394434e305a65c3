using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// A ring of vertices enclosing an area, the last vertex repeating the first (an open ring is
	/// closed when written). It is written to well-known text and binary as a polygon without
	/// holes.
	/// </summary>
	[Serializable]
	public class RingShape : AreaBaseShape
	{
		private Collection<Vertex> vertices;

		public RingShape()
		{
			vertices = new Collection<Vertex>();
		}

		public RingShape(IEnumerable<Vertex> points)
			: this()
		{
			Validators.CheckParameterIsNotNull(points, "points");
			foreach (Vertex vertex in points)
			{
				vertices.Add(vertex);
			}
		}

		public RingShape(string wellKnownText)
			: this()
		{
			LoadFromWellKnownData(wellKnownText);
		}

		public RingShape(byte[] wellKnownBinary)
			: this()
		{
			LoadFromWellKnownData(wellKnownBinary);
		}

		public Collection<Vertex> Vertices
		{
			get { return vertices; }
		}

		protected override WellKnownType GetWellKnownTypeCore()
		{
			return WellKnownType.Polygon;
		}

		protected override BaseShape CloneDeepCore()
		{
			return new RingShape(vertices);
		}

		internal override void LoadFromGeometry(Geometry geometry)
		{
			Polygon polygon = ShapeConverter.As<Polygon>(geometry);
			vertices.Clear();
			foreach (Vertex vertex in ShapeConverter.ToVertices(polygon.ExteriorRing.Coordinates))
			{
				vertices.Add(vertex);
			}
		}

		internal override Geometry ToGeometry(GeometryFactory factory, RingOrder outerRingOrder)
		{
			return factory.CreatePolygon(ToLinearRing(outerRingOrder));
		}

		internal LinearRing ToLinearRing(RingOrder ringOrder)
		{
			return ShapeConverter.ToLinearRing(vertices, ringOrder);
		}

		internal override void MapVertices(Func<Vertex, Vertex> map)
		{
			for (int i = 0; i < vertices.Count; i++)
			{
				vertices[i] = map(vertices[i]);
			}
		}

		internal override string GetSimpleValidationError()
		{
			// An open ring is closed when it is written, so three vertices make a ring.
			int closedCount = vertices.Count > 0 && vertices[0] != vertices[vertices.Count - 1] ? vertices.Count + 1 : vertices.Count;
			return closedCount < 4 ? "A ring needs at least 3 distinct vertices." : null;
		}
	}
}
