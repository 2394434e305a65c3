using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Union;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// The shapes that enclose an area (rings, polygons, rectangles, ellipses, multipolygons):
	/// area and perimeter in the units offered, and the overlay operations, whose results are
	/// multipolygons, or null when nothing is left.
	/// </summary>
	[Serializable]
	public abstract class AreaBaseShape : BaseShape
	{
		protected AreaBaseShape()
		{
		}

		/// <summary>
		/// The enclosed area; holes are left out. Decimal degrees are measured on the sphere.
		/// </summary>
		public double GetArea(GeographyUnit shapeUnit, AreaUnit returningUnit)
		{
			Validators.CheckGeographyUnitIsValid(shapeUnit, "shapeUnit");
			Validators.CheckAreaUnitIsValid(returningUnit, "returningUnit");
			Validators.CheckShapeIsValidForOperation(this);

			Geometry geometry = ToJtsShape();
			double squareMeters;
			if (shapeUnit == GeographyUnit.DecimalDegree)
			{
				squareMeters = 0;
				for (int i = 0; i < geometry.NumGeometries; i++)
				{
					Polygon polygon = (Polygon)geometry.GetGeometryN(i);
					squareMeters += DecimalDegreesHelper.GetSphericalRingArea(polygon.ExteriorRing.Coordinates);
					foreach (LineString hole in polygon.InteriorRings)
					{
						squareMeters -= DecimalDegreesHelper.GetSphericalRingArea(hole.Coordinates);
					}
				}
			}
			else
			{
				double metersPerUnit = Conversion.ConvertMeasureUnits(1, Conversion.ConvertGeographyUnitToDistanceUnit(shapeUnit), DistanceUnit.Meter);
				squareMeters = geometry.Area * metersPerUnit * metersPerUnit;
			}
			return Conversion.ConvertMeasureUnits(squareMeters, AreaUnit.SquareMeters, returningUnit);
		}

		/// <summary>
		/// The length of all the rings' edges, inner rings included.
		/// </summary>
		public double GetPerimeter(GeographyUnit shapeUnit, DistanceUnit returningUnit)
		{
			Validators.CheckGeographyUnitIsValid(shapeUnit, "shapeUnit");
			Validators.CheckDistanceUnitIsValid(returningUnit, "returningUnit");
			Validators.CheckShapeIsValidForOperation(this);

			Geometry boundary = ToJtsShape().Boundary;
			double perimeter = 0;
			for (int i = 0; i < boundary.NumGeometries; i++)
			{
				perimeter += LineBaseShape.GetLength(boundary.GetGeometryN(i).Coordinates, shapeUnit, returningUnit);
			}
			return perimeter;
		}

		/// <summary>
		/// The common area of the two shapes, or null when they share none.
		/// </summary>
		public MultipolygonShape GetIntersection(AreaBaseShape targetShape)
		{
			return Overlay(targetShape, (a, b) => a.Intersection(b));
		}

		/// <summary>
		/// This shape's area less the target's, or null when nothing is left.
		/// </summary>
		public MultipolygonShape GetDifference(AreaBaseShape targetShape)
		{
			return Overlay(targetShape, (a, b) => a.Difference(b));
		}

		public MultipolygonShape Union(AreaBaseShape targetShape)
		{
			return Overlay(targetShape, (a, b) => a.Union(b));
		}

		/// <summary>
		/// The area covered by any of the shapes.
		/// </summary>
		public static MultipolygonShape Union(IEnumerable<AreaBaseShape> areaShapes)
		{
			Validators.CheckParameterIsNotNull(areaShapes, "areaShapes");
			List<Geometry> geometries = new List<Geometry>();
			foreach (AreaBaseShape shape in areaShapes)
			{
				Validators.CheckShapeIsValidForOperation(shape);
				geometries.Add(shape.ToJtsShape());
			}
			return ShapeConverter.ToMultipolygon(UnaryUnionOp.Union(geometries));
		}

		/// <summary>
		/// The area covered by the shapes of any of the features that have areas.
		/// </summary>
		public static MultipolygonShape Union(IEnumerable<Feature> areaFeatures)
		{
			Validators.CheckParameterIsNotNull(areaFeatures, "areaFeatures");
			return Union(areaFeatures.Select(f => f.GetShape()).OfType<AreaBaseShape>());
		}

		/// <summary>
		/// Grows the shape about its center by the percentage (50 makes it half again as large).
		/// </summary>
		public void ScaleUp(double percentage)
		{
			Validators.CheckIfInputValueIsBiggerThan(percentage, "percentage", 0, RangeCheckingInclusion.IncludeValue);
			double factor = 1 + percentage / 100;
			PointShape center = GetCenterPoint();
			double centerX = center.X;
			double centerY = center.Y;
			MapVertices(v => new Vertex(centerX + (v.X - centerX) * factor, centerY + (v.Y - centerY) * factor));
		}

		private MultipolygonShape Overlay(AreaBaseShape targetShape, Func<Geometry, Geometry, Geometry> operation)
		{
			Validators.CheckParameterIsNotNull(targetShape, "targetShape");
			Validators.CheckShapeIsValidForOperation(this);
			Validators.CheckShapeIsValidForOperation(targetShape);
			return ShapeConverter.ToMultipolygon(operation(MakeValid(ToJtsShape()), MakeValid(targetShape.ToJtsShape())));
		}

		/// <summary>
		/// A ring that doubles back on itself (a zero-width spike, as the cutting helpers of the
		/// section splitter make) passes the simple check but breaks the overlay; such a shape is
		/// taken as the area it encloses.
		/// </summary>
		private static Geometry MakeValid(Geometry geometry)
		{
			return geometry.IsValid ? geometry : NetTopologySuite.Geometries.Utilities.GeometryFixer.Fix(geometry);
		}
	}
}
