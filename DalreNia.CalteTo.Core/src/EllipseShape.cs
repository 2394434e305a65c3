/*
 * Keeps an axis-aligned ellipse as a center and two radii, and builds a closed ring of evenly
 * spaced angles whenever it must act as a polygon: ToPolygon for callers and ToGeometry for
 * writing. Loading from a geometry keeps only that geometry's bounding box, so any shape read in
 * becomes the ellipse inscribed in that box. MapVertices transforms only the center and two axis
 * points and rebuilds the radii as distances, so even after a rotation the ellipse stays
 * axis-aligned.
 */
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// An axis-aligned ellipse (a circle when both radii match) around a center point. It is
	/// written, measured and compared as a polygon of 360 vertices.
	/// </summary>
	[Serializable]
	public class EllipseShape : AreaBaseShape
	{
		private const int defaultVertexCount = 360;

		private PointShape center;
		private double horizontalRadius;
		private double verticalRadius;

		public EllipseShape()
			: this(new PointShape(), 1, 1)
		{
		}

		public EllipseShape(PointShape center, double radius)
			: this(center, radius, radius)
		{
		}

		public EllipseShape(Feature centerPointFeature, double radius)
			: this((PointShape)centerPointFeature.GetShape(), radius, radius)
		{
		}

		public EllipseShape(PointShape center, double horizontalRadius, double verticalRadius)
		{
			Validators.CheckParameterIsNotNull(center, "center");
			// A new point is stored, so later changes to the caller's point do not move the
			// ellipse.
			this.center = new PointShape(center.X, center.Y);
			this.horizontalRadius = horizontalRadius;
			this.verticalRadius = verticalRadius;
		}

		public PolygonShape ToPolygon()
		{
			return ToPolygon(defaultVertexCount);
		}

		/// <summary>
		/// The ellipse as a polygon whose outline has the given number of vertices, from the
		/// rightmost point counterclockwise.
		/// </summary>
		public PolygonShape ToPolygon(int verticesCount)
		{
			Validators.CheckIfInputValueIsBiggerThan(verticesCount, "verticesCount", 3, RangeCheckingInclusion.IncludeValue);
			PolygonShape polygon = new PolygonShape(new RingShape(GetOutline(verticesCount)));
			polygon.Id = Id;
			polygon.Tag = Tag;
			return polygon;
		}

		private IEnumerable<Vertex> GetOutline(int verticesCount)
		{
			// One extra slot repeats the first vertex to close the ring, so 4 vertices give 5
			// entries.
			Vertex[] outline = new Vertex[verticesCount + 1];
			for (int i = 0; i < verticesCount; i++)
			{
				// With 4 vertices the angles are 0, 90, 180 and 270 degrees, which give the right,
				// top, left and bottom points in that order when y points up.
				double angle = 2 * Math.PI * i / verticesCount;
				outline[i] = new Vertex(center.X + horizontalRadius * Math.Cos(angle), center.Y + verticalRadius * Math.Sin(angle));
			}
			outline[verticesCount] = outline[0];
			return outline;
		}

		protected override WellKnownType GetWellKnownTypeCore()
		{
			return WellKnownType.Polygon;
		}

		protected override BaseShape CloneDeepCore()
		{
			return new EllipseShape(center, horizontalRadius, verticalRadius);
		}

		protected override PointShape GetCenterPointCore()
		{
			return new PointShape(center.X, center.Y);
		}

		/// <summary>
		/// Takes the ellipse that fits the bounding box of the shape in the data.
		/// </summary>
		internal override void LoadFromGeometry(Geometry geometry)
		{
			Envelope envelope = geometry.EnvelopeInternal;
			if (envelope.IsNull)
			{
				throw new ArgumentException(ExceptionDescription.WkbTypeError, "geometry");
			}
			// A box from (0,0) to (4,2) gives center (2,1), horizontal radius 2 and vertical
			// radius 1.
			center = new PointShape(envelope.Centre.X, envelope.Centre.Y);
			horizontalRadius = envelope.Width / 2;
			verticalRadius = envelope.Height / 2;
		}

		internal override Geometry ToGeometry(GeometryFactory factory, RingOrder outerRingOrder)
		{
			return factory.CreatePolygon(ShapeConverter.ToLinearRing(GetOutline(defaultVertexCount), outerRingOrder));
		}

		internal override void MapVertices(Func<Vertex, Vertex> map)
		{
			Vertex newCenter = map(new Vertex(center.X, center.Y));
			Vertex newEast = map(new Vertex(center.X + horizontalRadius, center.Y));
			Vertex newNorth = map(new Vertex(center.X, center.Y + verticalRadius));
			center = new PointShape(newCenter);
			// A map that doubles x turns the east offset (r,0) into (2r,0), so the horizontal
			// radius doubles.
			horizontalRadius = Math.Sqrt(Math.Pow(newEast.X - newCenter.X, 2) + Math.Pow(newEast.Y - newCenter.Y, 2));
			verticalRadius = Math.Sqrt(Math.Pow(newNorth.X - newCenter.X, 2) + Math.Pow(newNorth.Y - newCenter.Y, 2));
		}

		internal override string GetSimpleValidationError()
		{
			// Null means no error.
			return horizontalRadius > 0 && verticalRadius > 0 ? null : "An ellipse needs radii above zero.";
		}
	}
}
