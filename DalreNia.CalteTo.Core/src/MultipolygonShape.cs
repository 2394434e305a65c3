/*
 * Holds a list of PolygonShape objects as a multipolygon and converts it to and from a
 * NetTopologySuite MultiPolygon. Each polygon loads, outputs, maps and validates itself, and this
 * class calls them in list order. The Polygons property exposes the live collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// A set of polygons.
	/// </summary>
	[Serializable]
	public class MultipolygonShape : AreaBaseShape
	{
		private Collection<PolygonShape> polygons;

		public MultipolygonShape()
		{
			polygons = new Collection<PolygonShape>();
		}

		public MultipolygonShape(IEnumerable<PolygonShape> polygons)
			: this()
		{
			Validators.CheckParameterIsNotNull(polygons, "polygons");
			foreach (PolygonShape polygon in polygons)
			{
				// The polygons are stored by reference, so later changes to a passed-in
				// PolygonShape also appear here.
				this.polygons.Add(polygon);
			}
		}

		public MultipolygonShape(string wellKnownText)
			: this()
		{
			LoadFromWellKnownData(wellKnownText);
		}

		public MultipolygonShape(byte[] wellKnownBinary)
			: this()
		{
			LoadFromWellKnownData(wellKnownBinary);
		}

		public Collection<PolygonShape> Polygons
		{
			get { return polygons; }
		}

		protected override WellKnownType GetWellKnownTypeCore()
		{
			return WellKnownType.Multipolygon;
		}

		protected override BaseShape CloneDeepCore()
		{
			return new MultipolygonShape(polygons.Select(p => (PolygonShape)p.CloneDeep()));
		}

		internal override void LoadFromGeometry(Geometry geometry)
		{
			MultiPolygon multipolygon = ShapeConverter.As<MultiPolygon>(geometry);
			// Clearing first makes a load replace the polygons instead of adding to them.
			polygons.Clear();
			for (int i = 0; i < multipolygon.NumGeometries; i++)
			{
				PolygonShape polygon = new PolygonShape();
				polygon.LoadFromGeometry(multipolygon.GetGeometryN(i));
				polygons.Add(polygon);
			}
		}

		internal override Geometry ToGeometry(GeometryFactory factory, RingOrder outerRingOrder)
		{
			// The same outerRingOrder goes to every polygon, so all members orient their outer
			// rings alike.
			return factory.CreateMultiPolygon(polygons.Select(p => (Polygon)p.ToGeometry(factory, outerRingOrder)).ToArray());
		}

		internal override void MapVertices(Func<Vertex, Vertex> map)
		{
			foreach (PolygonShape polygon in polygons)
			{
				polygon.MapVertices(map);
			}
		}

		internal override string GetSimpleValidationError()
		{
			if (polygons.Count == 0)
			{
				return "The multipolygon has no polygons.";
			}
			// A non-empty multipolygon gives the first polygon error found in order, or null when
			// every polygon passes.
			return polygons.Select(p => p.GetSimpleValidationError()).FirstOrDefault(e => e != null);
		}
	}
}
