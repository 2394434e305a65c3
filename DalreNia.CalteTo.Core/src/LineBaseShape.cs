using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// The shapes made of lines (lines and multilines): length in the units offered, and the part
	/// of the lines that lies inside an area.
	/// </summary>
	[Serializable]
	public abstract class LineBaseShape : BaseShape
	{
		protected LineBaseShape()
		{
		}

		/// <summary>
		/// The length of all the lines; for decimal degrees, the sum of the great-circle distances
		/// between their vertices.
		/// </summary>
		public double GetLength(GeographyUnit shapeUnit, DistanceUnit returningUnit)
		{
			Validators.CheckGeographyUnitIsValid(shapeUnit, "shapeUnit");
			Validators.CheckDistanceUnitIsValid(returningUnit, "returningUnit");
			Validators.CheckShapeIsValidForOperation(this);

			Geometry geometry = ToJtsShape();
			double length = 0;
			for (int i = 0; i < geometry.NumGeometries; i++)
			{
				length += GetLength(geometry.GetGeometryN(i).Coordinates, shapeUnit, returningUnit);
			}
			return length;
		}

		internal static double GetLength(IList<Coordinate> coordinates, GeographyUnit shapeUnit, DistanceUnit returningUnit)
		{
			double length = 0;
			for (int i = 1; i < coordinates.Count; i++)
			{
				if (shapeUnit == GeographyUnit.DecimalDegree)
				{
					length += DecimalDegreesHelper.GetDistanceFromDecimalDegrees(coordinates[i - 1].X, coordinates[i - 1].Y, coordinates[i].X, coordinates[i].Y, returningUnit);
				}
				else
				{
					length += coordinates[i - 1].Distance(coordinates[i]);
				}
			}
			if (shapeUnit != GeographyUnit.DecimalDegree)
			{
				length = Conversion.ConvertMeasureUnits(length, Conversion.ConvertGeographyUnitToDistanceUnit(shapeUnit), returningUnit);
			}
			return length;
		}

		/// <summary>
		/// The parts of the lines inside the area, or an empty MultilineShape when none are.
		/// </summary>
		public MultilineShape GetIntersection(AreaBaseShape targetShape)
		{
			Validators.CheckParameterIsNotNull(targetShape, "targetShape");
			Validators.CheckShapeIsValidForOperation(this);
			Validators.CheckShapeIsValidForOperation(targetShape);
			return ShapeConverter.ToMultiline(ToJtsShape().Intersection(targetShape.ToJtsShape()));
		}
	}
}
