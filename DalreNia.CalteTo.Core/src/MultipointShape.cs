/*
 * Holds a list of PointShape objects as a multipoint and converts it to and from a
 * NetTopologySuite MultiPoint. Each member point does its own loading, geometry output, vertex
 * mapping and validation, and this class runs them in list order. The Points property returns the
 * live collection, so edits made through it change this shape.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// A set of points.
	/// </summary>
	[Serializable]
	public class MultipointShape : BaseShape
	{
		private Collection<PointShape> points;

		public MultipointShape()
		{
			points = new Collection<PointShape>();
		}

		public MultipointShape(IEnumerable<PointShape> points)
			: this()
		{
			Validators.CheckParameterIsNotNull(points, "points");
			foreach (PointShape point in points)
			{
				// The points are added by reference, not copied, so the caller and this shape
				// share the same PointShape objects.
				this.points.Add(point);
			}
		}

		public MultipointShape(string wellKnownText)
			: this()
		{
			LoadFromWellKnownData(wellKnownText);
		}

		public MultipointShape(byte[] wellKnownBinary)
			: this()
		{
			LoadFromWellKnownData(wellKnownBinary);
		}

		public Collection<PointShape> Points
		{
			get { return points; }
		}

		protected override WellKnownType GetWellKnownTypeCore()
		{
			return WellKnownType.Multipoint;
		}

		protected override BaseShape CloneDeepCore()
		{
			// Deep-cloning each point keeps the copy independent of this shape.
			return new MultipointShape(points.Select(p => (PointShape)p.CloneDeep()));
		}

		internal override void LoadFromGeometry(Geometry geometry)
		{
			MultiPoint multipoint = ShapeConverter.As<MultiPoint>(geometry);
			// Loading replaces the existing points rather than appending to them.
			points.Clear();
			for (int i = 0; i < multipoint.NumGeometries; i++)
			{
				PointShape point = new PointShape();
				// Each member geometry is handed to a fresh PointShape to load itself.
				point.LoadFromGeometry(multipoint.GetGeometryN(i));
				points.Add(point);
			}
		}

		internal override Geometry ToGeometry(GeometryFactory factory, RingOrder outerRingOrder)
		{
			return factory.CreateMultiPoint(points.Select(p => (Point)p.ToGeometry(factory, outerRingOrder)).ToArray());
		}

		internal override void MapVertices(Func<Vertex, Vertex> map)
		{
			foreach (PointShape point in points)
			{
				point.MapVertices(map);
			}
		}

		internal override string GetSimpleValidationError()
		{
			if (points.Count == 0)
			{
				return "The multipoint has no points.";
			}
			// A non-empty multipoint reports the first point error in order, or null if all of
			// them pass.
			return points.Select(p => p.GetSimpleValidationError()).FirstOrDefault(e => e != null);
		}
	}
}
