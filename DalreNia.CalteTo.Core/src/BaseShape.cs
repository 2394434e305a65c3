using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Buffer;
using NetTopologySuite.Operation.Distance;
using NetTopologySuite.Operation.Valid;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// The root of every shape: its id and tag, well-known text and binary, bounding box and
	/// center, the spatial tests between shapes, distance, buffer and validation. The geometry
	/// work is handed on to NetTopologySuite through ShapeConverter. Lengths, areas and distances
	/// of shapes in decimal degrees are measured on a sphere of radius CogoConsts.EarthRadius.
	/// </summary>
	[Serializable]
	public abstract class BaseShape
	{
		private const int defaultQuadrantSegments = 8;

		private string id;
		private object tag;

		protected BaseShape()
		{
			id = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// A new Guid string unless set; features made from the shape take it as their id.
		/// </summary>
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		public WellKnownType GetWellKnownType()
		{
			return GetWellKnownTypeCore();
		}

		protected abstract WellKnownType GetWellKnownTypeCore();

		/// <summary>
		/// Well-known text with the outer rings clockwise and the inner rings counterclockwise.
		/// </summary>
		public string GetWellKnownText()
		{
			return GetWellKnownText(RingOrder.Clockwise);
		}

		/// <summary>
		/// Well-known text with the outer rings in the given order (inner rings the other way).
		/// RingOrder.Unknown keeps the vertices in the order they are stored.
		/// </summary>
		public string GetWellKnownText(RingOrder outerRingOrder)
		{
			Validators.CheckRingOrderIsValid(outerRingOrder, "outerRingOrder");
			return GetWellKnownTextCore(outerRingOrder);
		}

		protected virtual string GetWellKnownTextCore(RingOrder outerRingOrder)
		{
			return new WKTWriter().Write(ShapeConverter.ShapeToJtsShape(this, outerRingOrder));
		}

		/// <summary>
		/// Little-endian well-known binary with the outer rings clockwise.
		/// </summary>
		public byte[] GetWellKnownBinary()
		{
			return GetWellKnownBinary(RingOrder.Clockwise, WkbByteOrder.LittleEndian);
		}

		public byte[] GetWellKnownBinary(WkbByteOrder byteOrder)
		{
			return GetWellKnownBinary(RingOrder.Clockwise, byteOrder);
		}

		public byte[] GetWellKnownBinary(RingOrder outerRingOrder)
		{
			return GetWellKnownBinary(outerRingOrder, WkbByteOrder.LittleEndian);
		}

		public byte[] GetWellKnownBinary(RingOrder outerRingOrder, WkbByteOrder byteOrder)
		{
			Validators.CheckRingOrderIsValid(outerRingOrder, "outerRingOrder");
			Validators.CheckWkbByteOrderIsValid(byteOrder, "byteOrder");
			return GetWellKnownBinaryCore(outerRingOrder, byteOrder);
		}

		protected virtual byte[] GetWellKnownBinaryCore(RingOrder outerRingOrder, WkbByteOrder byteOrder)
		{
			return new WKBWriter((ByteOrder)byteOrder).Write(ShapeConverter.ShapeToJtsShape(this, outerRingOrder));
		}

		/// <summary>
		/// Replaces this shape's data with the shape in the text, which must be of this kind.
		/// </summary>
		public void LoadFromWellKnownData(string wellKnownText)
		{
			Validators.CheckParameterIsNotNullOrEmpty(wellKnownText, "wellKnownText");
			LoadFromGeometry(ShapeConverter.ReadWellKnownText(wellKnownText));
		}

		/// <summary>
		/// Replaces this shape's data with the shape in the binary, which must be of this kind.
		/// </summary>
		public void LoadFromWellKnownData(byte[] wellKnownBinary)
		{
			Validators.CheckParameterIsNotNull(wellKnownBinary, "wellKnownBinary");
			LoadFromGeometry(ShapeConverter.ReadWellKnownBinary(wellKnownBinary));
		}

		/// <summary>
		/// Makes the shape of the kind the text names: a PointShape, LineShape, PolygonShape,
		/// MultipointShape, MultilineShape, MultipolygonShape or GeometryCollectionShape.
		/// </summary>
		public static BaseShape CreateShapeFromWellKnownData(string wellKnownText)
		{
			Validators.CheckParameterIsNotNullOrEmpty(wellKnownText, "wellKnownText");
			return ShapeConverter.JtsShapeToShape(ShapeConverter.ReadWellKnownText(wellKnownText));
		}

		public static BaseShape CreateShapeFromWellKnownData(byte[] wellKnownBinary)
		{
			Validators.CheckParameterIsNotNull(wellKnownBinary, "wellKnownBinary");
			return ShapeConverter.JtsShapeToShape(ShapeConverter.ReadWellKnownBinary(wellKnownBinary));
		}

		internal abstract void LoadFromGeometry(Geometry geometry);

		internal abstract Geometry ToGeometry(GeometryFactory factory, RingOrder outerRingOrder);

		/// <summary>
		/// Moves every vertex of the shape through the given map, in place.
		/// </summary>
		internal abstract void MapVertices(Func<Vertex, Vertex> map);

		public RectangleShape GetBoundingBox()
		{
			return GetBoundingBoxCore();
		}

		protected virtual RectangleShape GetBoundingBoxCore()
		{
			Validators.CheckShapeIsValidForOperation(this);
			Envelope envelope = ToJtsShape().EnvelopeInternal;
			return new RectangleShape(envelope.MinX, envelope.MaxY, envelope.MaxX, envelope.MinY);
		}

		/// <summary>
		/// The centroid of the shape; a rectangle's and an ellipse's center.
		/// </summary>
		public PointShape GetCenterPoint()
		{
			return GetCenterPointCore();
		}

		protected virtual PointShape GetCenterPointCore()
		{
			Validators.CheckShapeIsValidForOperation(this);
			Point centroid = ToJtsShape().Centroid;
			return new PointShape(centroid.X, centroid.Y);
		}

		/// <summary>
		/// A copy that shares nothing with this shape, with the same id and tag.
		/// </summary>
		public BaseShape CloneDeep()
		{
			BaseShape clone = CloneDeepCore();
			clone.id = id;
			clone.tag = tag;
			return clone;
		}

		protected abstract BaseShape CloneDeepCore();

		public Feature GetFeature()
		{
			return new Feature(this);
		}

		/// <summary>
		/// Simple checks the make-up of the shape (enough vertices, closed rings); Advanced also
		/// checks its topology (self-intersection and the like) and tells why it fails.
		/// </summary>
		public ShapeValidationResult Validate(ShapeValidationMode validationMode)
		{
			Validators.CheckShapeValidationModeIsValid(validationMode, "validationMode");
			return ValidateCore(validationMode);
		}

		protected virtual ShapeValidationResult ValidateCore(ShapeValidationMode validationMode)
		{
			string reason = GetSimpleValidationError();
			if (reason == null && validationMode == ShapeValidationMode.Advanced)
			{
				TopologyValidationError error = new IsValidOp(ToJtsShape()).ValidationError;
				if (error != null)
				{
					reason = error.ToString();
				}
			}
			return new ShapeValidationResult(reason == null, reason ?? string.Empty);
		}

		/// <summary>
		/// Null when the shape is made up well enough to work with, else the reason it is not.
		/// </summary>
		internal abstract string GetSimpleValidationError();

		public bool Contains(BaseShape targetShape)
		{
			return Relate(targetShape, (a, b) => a.Contains(b));
		}

		public bool Intersects(BaseShape targetShape)
		{
			return Relate(targetShape, (a, b) => a.Intersects(b));
		}

		public bool Touches(BaseShape targetShape)
		{
			return Relate(targetShape, (a, b) => a.Touches(b));
		}

		public bool Crosses(BaseShape targetShape)
		{
			return Relate(targetShape, (a, b) => a.Crosses(b));
		}

		public bool IsWithin(BaseShape targetShape)
		{
			return Relate(targetShape, (a, b) => a.Within(b));
		}

		public bool Overlaps(BaseShape targetShape)
		{
			return Relate(targetShape, (a, b) => a.Overlaps(b));
		}

		public bool IsDisjointed(BaseShape targetShape)
		{
			return Relate(targetShape, (a, b) => a.Disjoint(b));
		}

		public bool IsTopologicallyEqual(BaseShape targetShape)
		{
			return Relate(targetShape, (a, b) => a.EqualsTopologically(b));
		}

		private bool Relate(BaseShape targetShape, Func<Geometry, Geometry, bool> predicate)
		{
			Validators.CheckParameterIsNotNull(targetShape, "targetShape");
			Validators.CheckShapeIsValidForOperation(this);
			Validators.CheckShapeIsValidForOperation(targetShape);
			return predicate(ToJtsShape(), targetShape.ToJtsShape());
		}

		/// <summary>
		/// The point of this shape nearest to the target.
		/// </summary>
		public PointShape GetClosestPointTo(BaseShape targetShape, GeographyUnit shapeUnit)
		{
			Coordinate[] nearest = GetNearestCoordinates(targetShape, shapeUnit);
			return new PointShape(nearest[0].X, nearest[0].Y);
		}

		/// <summary>
		/// The distance between the nearest points of the two shapes; for decimal degrees, the
		/// great-circle distance between those points.
		/// </summary>
		public double GetDistanceTo(BaseShape targetShape, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
		{
			Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");
			Coordinate[] nearest = GetNearestCoordinates(targetShape, shapeUnit);
			if (shapeUnit == GeographyUnit.DecimalDegree)
			{
				return DecimalDegreesHelper.GetDistanceFromDecimalDegrees(nearest[0].X, nearest[0].Y, nearest[1].X, nearest[1].Y, distanceUnit);
			}
			double distance = nearest[0].Distance(nearest[1]);
			return Conversion.ConvertMeasureUnits(distance, Conversion.ConvertGeographyUnitToDistanceUnit(shapeUnit), distanceUnit);
		}

		private Coordinate[] GetNearestCoordinates(BaseShape targetShape, GeographyUnit shapeUnit)
		{
			Validators.CheckParameterIsNotNull(targetShape, "targetShape");
			Validators.CheckGeographyUnitIsValid(shapeUnit, "shapeUnit");
			Validators.CheckShapeIsValidForOperation(this);
			Validators.CheckShapeIsValidForOperation(targetShape);
			return DistanceOp.NearestPoints(ToJtsShape(), targetShape.ToJtsShape());
		}

		public MultipolygonShape Buffer(double distance, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
		{
			return Buffer(distance, defaultQuadrantSegments, BufferCapType.Round, shapeUnit, distanceUnit);
		}

		public MultipolygonShape Buffer(double distance, int quadrantSegments, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
		{
			return Buffer(distance, quadrantSegments, BufferCapType.Round, shapeUnit, distanceUnit);
		}

		/// <summary>
		/// The area within the distance of the shape. For decimal degrees the distance is turned
		/// into a span of longitude at the latitude of the shape's center.
		/// </summary>
		public MultipolygonShape Buffer(double distance, int quadrantSegments, BufferCapType bufferCapType, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
		{
			Validators.CheckIfInputValueIsInRange(quadrantSegments, "quadrantSegments", 3, RangeCheckingInclusion.IncludeValue, 100, RangeCheckingInclusion.IncludeValue);
			Validators.CheckBufferCapStyleIsValid(bufferCapType, "bufferCapType");
			Validators.CheckGeographyUnitIsValid(shapeUnit, "shapeUnit");
			Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");
			Validators.CheckShapeIsValidForOperation(this);

			double shapeDistance;
			if (shapeUnit == GeographyUnit.DecimalDegree)
			{
				shapeDistance = DecimalDegreesHelper.GetLongitudeDifferenceFromDistance(distance, distanceUnit, GetCenterPoint().Y);
			}
			else
			{
				shapeDistance = Conversion.ConvertMeasureUnits(distance, distanceUnit, Conversion.ConvertGeographyUnitToDistanceUnit(shapeUnit));
			}
			EndCapStyle endCapStyle = bufferCapType == BufferCapType.Square ? EndCapStyle.Square : (bufferCapType == BufferCapType.Butt ? EndCapStyle.Flat : EndCapStyle.Round);
			return ShapeConverter.ToMultipolygon(ToJtsShape().Buffer(shapeDistance, quadrantSegments, endCapStyle)) ?? new MultipolygonShape();
		}

		/// <summary>
		/// Moves the shape by the offsets, in its own units.
		/// </summary>
		public void TranslateByOffset(double xOffset, double yOffset)
		{
			MapVertices(v => new Vertex(v.X + xOffset, v.Y + yOffset));
		}

		/// <summary>
		/// Turns the shape counterclockwise by the angle in degrees around the pivot.
		/// </summary>
		public void Rotate(PointShape pivotPoint, float degreeAngle)
		{
			Validators.CheckParameterIsNotNull(pivotPoint, "pivotPoint");
			RotateCore(pivotPoint, degreeAngle);
		}

		protected virtual void RotateCore(PointShape pivotPoint, float degreeAngle)
		{
			double radian = Conversion.ConvertToRadian(degreeAngle);
			double cos = Math.Cos(radian);
			double sin = Math.Sin(radian);
			double pivotX = pivotPoint.X;
			double pivotY = pivotPoint.Y;
			MapVertices(v => new Vertex(pivotX + (v.X - pivotX) * cos - (v.Y - pivotY) * sin, pivotY + (v.X - pivotX) * sin + (v.Y - pivotY) * cos));
		}

		public override string ToString()
		{
			return GetWellKnownText(RingOrder.Unknown);
		}

		internal Geometry ToJtsShape()
		{
			return ShapeConverter.ShapeToJtsShape(this, RingOrder.Unknown);
		}
	}
}
