/*
 * A point stores x, y and z as plain doubles; every constructor ends in the three-value one, and
 * the text and binary constructors start from (0, 0, 0) before loading. An empty point is held as
 * NaN x and y: LoadFromGeometry writes it, ToGeometry turns it back into an empty point, and
 * GetSimpleValidationError reports it.
 */
using System;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// A single point. Z is kept on the shape but not written to well-known text or binary.
	/// </summary>
	[Serializable]
	public class PointShape : BaseShape
	{
		private double x;
		private double y;
		private double z;

		public PointShape()
			: this(0, 0, 0)
		{
		}

		public PointShape(double x, double y)
			: this(x, y, 0)
		{
		}

		public PointShape(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// Only X and Y are taken from the vertex; z becomes 0.
		/// </summary>
		public PointShape(Vertex vertex)
			: this(vertex.X, vertex.Y, 0)
		{
		}

		public PointShape(PointShape point)
			: this(point.X, point.Y, point.Z)
		{
		}

		public PointShape(string wellKnownText)
			: this()
		{
			LoadFromWellKnownData(wellKnownText);
		}

		public PointShape(byte[] wellKnownBinary)
			: this()
		{
			LoadFromWellKnownData(wellKnownBinary);
		}

		public double X
		{
			get { return x; }
			set { x = value; }
		}

		public double Y
		{
			get { return y; }
			set { y = value; }
		}

		public double Z
		{
			get { return z; }
			set { z = value; }
		}

		protected override WellKnownType GetWellKnownTypeCore()
		{
			return WellKnownType.Point;
		}

		protected override BaseShape CloneDeepCore()
		{
			return new PointShape(x, y, z);
		}

		protected override PointShape GetCenterPointCore()
		{
			// The center drops z and keeps only x and y.
			return new PointShape(x, y);
		}

		internal override void LoadFromGeometry(Geometry geometry)
		{
			Point point = ShapeConverter.As<Point>(geometry);
			if (point.IsEmpty)
			{
				x = double.NaN;
				y = double.NaN;
				z = 0;
				return;
			}
			x = point.X;
			y = point.Y;
			// A missing Z arrives as NaN and is stored as 0.
			z = double.IsNaN(point.Z) ? 0 : point.Z;
		}

		internal override Geometry ToGeometry(GeometryFactory factory, RingOrder outerRingOrder)
		{
			return double.IsNaN(x) || double.IsNaN(y) ? factory.CreatePoint() : factory.CreatePoint(new Coordinate(x, y));
		}

		internal override void MapVertices(Func<Vertex, Vertex> map)
		{
			// Only x and y pass through the map; z is left unchanged.
			Vertex vertex = map(new Vertex(x, y));
			x = vertex.X;
			y = vertex.Y;
		}

		internal override string GetSimpleValidationError()
		{
			return double.IsNaN(x) || double.IsNaN(y) ? "The point has no coordinates." : null;
		}
	}
}
