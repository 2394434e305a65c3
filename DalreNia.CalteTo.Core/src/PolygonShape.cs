/*
 * Holds an area as one outer ring and a collection of hole rings, and converts it to and from
 * NetTopologySuite polygons. LoadFromGeometry replaces the outer ring and refills the holes from a
 * geometry. ToGeometry builds a polygon whose holes are wound opposite to the outer ring. Cloning,
 * vertex mapping and validation each handle the outer ring first, then every inner ring.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// An area bounded by an outer ring, less the areas of its inner rings (holes).
	/// </summary>
	[Serializable]
	public class PolygonShape : AreaBaseShape
	{
		private RingShape outerRing;
		private Collection<RingShape> innerRings;

		public PolygonShape()
		{
			outerRing = new RingShape();
			innerRings = new Collection<RingShape>();
		}

		public PolygonShape(RingShape outerRing)
			: this(outerRing, new RingShape[0])
		{
		}

		public PolygonShape(RingShape outerRing, IEnumerable<RingShape> innerRings)
		{
			Validators.CheckParameterIsNotNull(outerRing, "outerRing");
			Validators.CheckParameterIsNotNull(innerRings, "innerRings");
			this.outerRing = outerRing;
			// The sequence is copied into a new collection, but the rings themselves are shared,
			// not cloned.
			this.innerRings = new Collection<RingShape>(innerRings.ToList());
		}

		public PolygonShape(string wellKnownText)
			: this()
		{
			// this() runs first, so both rings exist before the text is loaded.
			LoadFromWellKnownData(wellKnownText);
		}

		public PolygonShape(byte[] wellKnownBinary)
			: this()
		{
			LoadFromWellKnownData(wellKnownBinary);
		}

		public RingShape OuterRing
		{
			get { return outerRing; }
			set { outerRing = value; }
		}

		public Collection<RingShape> InnerRings
		{
			get { return innerRings; }
		}

		protected override WellKnownType GetWellKnownTypeCore()
		{
			return WellKnownType.Polygon;
		}

		protected override BaseShape CloneDeepCore()
		{
			return new PolygonShape((RingShape)outerRing.CloneDeep(), innerRings.Select(r => (RingShape)r.CloneDeep()));
		}

		internal override void LoadFromGeometry(Geometry geometry)
		{
			Polygon polygon = ShapeConverter.As<Polygon>(geometry);
			outerRing = new RingShape(ShapeConverter.ToVertices(polygon.ExteriorRing.Coordinates));
			// Clearing first makes a reload replace the holes rather than add to them.
			innerRings.Clear();
			foreach (LineString hole in polygon.InteriorRings)
			{
				innerRings.Add(new RingShape(ShapeConverter.ToVertices(hole.Coordinates)));
			}
		}

		internal override Geometry ToGeometry(GeometryFactory factory, RingOrder outerRingOrder)
		{
			// For example, a clockwise outer order gives the holes the opposite order.
			RingOrder innerRingOrder = ShapeConverter.Opposite(outerRingOrder);
			return factory.CreatePolygon(outerRing.ToLinearRing(outerRingOrder), innerRings.Select(r => r.ToLinearRing(innerRingOrder)).ToArray());
		}

		internal override void MapVertices(Func<Vertex, Vertex> map)
		{
			outerRing.MapVertices(map);
			foreach (RingShape innerRing in innerRings)
			{
				innerRing.MapVertices(map);
			}
		}

		internal override string GetSimpleValidationError()
		{
			if (outerRing == null)
			{
				return "The polygon has no outer ring.";
			}
			// Returns the outer ring's error if it has one, otherwise the first inner ring's
			// error, or null when no ring reports one.
			return outerRing.GetSimpleValidationError() ?? innerRings.Select(r => r.GetSimpleValidationError()).FirstOrDefault(e => e != null);
		}
	}
}
