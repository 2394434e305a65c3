/*
 * An axis-aligned rectangle is kept as two mutable corner points, and every other corner, size and
 * center value is worked out from them when asked. Queries such as intersection and center only
 * read the corners. ExpandToInclude, MapVertices and LoadFromGeometry change them. Conversion to
 * polygons, rings and geometries goes through GetCorners, so all written forms trace the same
 * five-vertex outline.
 */
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// An axis-aligned rectangle given by its upper-left and lower-right points, which callers
	/// may move in place. It is written to well-known text and binary as a polygon.
	/// </summary>
	[Serializable]
	public class RectangleShape : AreaBaseShape
	{
		private PointShape upperLeftPoint;
		private PointShape lowerRightPoint;

		/// <summary>
		/// The rectangle from (-1, 1) to (1, -1).
		/// </summary>
		public RectangleShape()
			: this(-1, 1, 1, -1)
		{
		}

		public RectangleShape(double upperLeftX, double upperLeftY, double lowerRightX, double lowerRightY)
		{
			upperLeftPoint = new PointShape(upperLeftX, upperLeftY);
			lowerRightPoint = new PointShape(lowerRightX, lowerRightY);
		}

		/// <summary>
		/// The coordinates are copied into new points, so moving the caller's points later does not
		/// move this rectangle.
		/// </summary>
		public RectangleShape(PointShape upperLeftPoint, PointShape lowerRightPoint)
		{
			Validators.CheckParameterIsNotNull(upperLeftPoint, "upperLeftPoint");
			Validators.CheckParameterIsNotNull(lowerRightPoint, "lowerRightPoint");
			this.upperLeftPoint = new PointShape(upperLeftPoint.X, upperLeftPoint.Y);
			this.lowerRightPoint = new PointShape(lowerRightPoint.X, lowerRightPoint.Y);
		}

		/// <summary>
		/// The bounding rectangle of the shape in the text.
		/// </summary>
		public RectangleShape(string wellKnownText)
			: this()
		{
			LoadFromWellKnownData(wellKnownText);
		}

		public RectangleShape(byte[] wellKnownBinary)
			: this()
		{
			LoadFromWellKnownData(wellKnownBinary);
		}

		public PointShape UpperLeftPoint
		{
			get { return upperLeftPoint; }
		}

		public PointShape LowerRightPoint
		{
			get { return lowerRightPoint; }
		}

		/// <summary>
		/// A new point is built on each call, so changing the returned point leaves the rectangle
		/// unchanged.
		/// </summary>
		public PointShape UpperRightPoint
		{
			get { return new PointShape(lowerRightPoint.X, upperLeftPoint.Y); }
		}

		public PointShape LowerLeftPoint
		{
			get { return new PointShape(upperLeftPoint.X, lowerRightPoint.Y); }
		}

		public double Width
		{
			// This comes out negative when the upper-left point lies right of the lower-right one,
			// a state GetSimpleValidationError reports.
			get { return lowerRightPoint.X - upperLeftPoint.X; }
		}

		public double Height
		{
			get { return upperLeftPoint.Y - lowerRightPoint.Y; }
		}

		/// <summary>
		/// Grows the rectangle, in place, to take in the other rectangle.
		/// </summary>
		public void ExpandToInclude(RectangleShape targetShape)
		{
			Validators.CheckParameterIsNotNull(targetShape, "targetShape");
			// Each side moves outward only. Example: (0, 10)-(10, 0) with (5, 15)-(20, 5) becomes
			// (0, 15)-(20, 0).
			upperLeftPoint.X = Math.Min(upperLeftPoint.X, targetShape.upperLeftPoint.X);
			upperLeftPoint.Y = Math.Max(upperLeftPoint.Y, targetShape.upperLeftPoint.Y);
			lowerRightPoint.X = Math.Max(lowerRightPoint.X, targetShape.lowerRightPoint.X);
			lowerRightPoint.Y = Math.Min(lowerRightPoint.Y, targetShape.lowerRightPoint.Y);
		}

		public void ExpandToInclude(Feature targetFeature)
		{
			Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
			// Only the feature's bounding box is used, so the result covers the whole box, not
			// just the shape inside it.
			ExpandToInclude(targetFeature.GetBoundingBox());
		}

		/// <summary>
		/// The rectangle both rectangles cover, or null when they do not meet.
		/// </summary>
		public RectangleShape GetIntersection(RectangleShape targetShape)
		{
			Validators.CheckParameterIsNotNull(targetShape, "targetShape");
			double left = Math.Max(upperLeftPoint.X, targetShape.upperLeftPoint.X);
			double top = Math.Min(upperLeftPoint.Y, targetShape.upperLeftPoint.Y);
			double right = Math.Min(lowerRightPoint.X, targetShape.lowerRightPoint.X);
			double bottom = Math.Max(lowerRightPoint.Y, targetShape.lowerRightPoint.Y);
			// Rectangles that only touch give left == right or bottom == top, and they yield a
			// zero-width or zero-height rectangle rather than null. Example: (0, 10)-(10, 0) and
			// (5, 15)-(20, 5) give (5, 10)-(10, 5).
			if (left > right || bottom > top)
			{
				return null;
			}
			return new RectangleShape(left, top, right, bottom);
		}

		public PolygonShape ToPolygon()
		{
			PolygonShape polygon = new PolygonShape(new RingShape(GetCorners()));
			// Id and Tag are carried over so the polygon stands for the same feature.
			polygon.Id = Id;
			polygon.Tag = Tag;
			return polygon;
		}

		private IEnumerable<Vertex> GetCorners()
		{
			double left = upperLeftPoint.X;
			double top = upperLeftPoint.Y;
			double right = lowerRightPoint.X;
			double bottom = lowerRightPoint.Y;
			// The fifth vertex repeats the first so the ring is closed.
			return new Vertex[] { new Vertex(left, top), new Vertex(right, top), new Vertex(right, bottom), new Vertex(left, bottom), new Vertex(left, top) };
		}

		protected override WellKnownType GetWellKnownTypeCore()
		{
			return WellKnownType.Polygon;
		}

		protected override BaseShape CloneDeepCore()
		{
			return new RectangleShape(upperLeftPoint.X, upperLeftPoint.Y, lowerRightPoint.X, lowerRightPoint.Y);
		}

		protected override RectangleShape GetBoundingBoxCore()
		{
			// A clone is returned, so callers that expand or map the box do not move this
			// rectangle.
			return (RectangleShape)CloneDeep();
		}

		protected override PointShape GetCenterPointCore()
		{
			return new PointShape((upperLeftPoint.X + lowerRightPoint.X) / 2, (upperLeftPoint.Y + lowerRightPoint.Y) / 2);
		}

		internal override void LoadFromGeometry(Geometry geometry)
		{
			Envelope envelope = geometry.EnvelopeInternal;
			// An empty geometry has a null envelope and no box, so it is refused.
			if (envelope.IsNull)
			{
				throw new ArgumentException(ExceptionDescription.WkbTypeError, "geometry");
			}
			upperLeftPoint = new PointShape(envelope.MinX, envelope.MaxY);
			lowerRightPoint = new PointShape(envelope.MaxX, envelope.MinY);
		}

		internal override Geometry ToGeometry(GeometryFactory factory, RingOrder outerRingOrder)
		{
			return factory.CreatePolygon(ShapeConverter.ToLinearRing(GetCorners(), outerRingOrder));
		}

		internal override void MapVertices(Func<Vertex, Vertex> map)
		{
			Vertex upperLeft = map(new Vertex(upperLeftPoint.X, upperLeftPoint.Y));
			Vertex lowerRight = map(new Vertex(lowerRightPoint.X, lowerRightPoint.Y));
			// Only the two stored corners are mapped, and min and max then sort them again.
			// Example: a map of (x, y) to (x, -y) turns (0, 10)-(10, 0) into upper-left (0, 0) and
			// lower-right (10, -10).
			upperLeftPoint.X = Math.Min(upperLeft.X, lowerRight.X);
			upperLeftPoint.Y = Math.Max(upperLeft.Y, lowerRight.Y);
			lowerRightPoint.X = Math.Max(upperLeft.X, lowerRight.X);
			lowerRightPoint.Y = Math.Min(upperLeft.Y, lowerRight.Y);
		}

		internal override string GetSimpleValidationError()
		{
			// Equal coordinates pass, so a rectangle of zero width or height counts as valid.
			if (upperLeftPoint.X > lowerRightPoint.X || upperLeftPoint.Y < lowerRightPoint.Y)
			{
				return "The upper-left point must lie above and left of the lower-right point.";
			}
			return null;
		}
	}
}
