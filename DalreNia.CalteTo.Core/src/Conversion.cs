/*
 * Converts distances and areas between units by passing through meters or square meters, maps a
 * feet or meter geography unit to its distance unit, and converts angles among degrees, radians
 * and gradians. Each unit conversion multiplies by the size of the source unit in the base and
 * divides by the size of the target unit.
 */
using System;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// Unit conversions: distances, areas and angles.
	/// </summary>
	internal static class Conversion
	{
		internal static double ConvertMeasureUnits(double amount, DistanceUnit fromUnit, DistanceUnit toUnit)
		{
			// For example, 3 feet to yards is 3 * 0.3048 / 0.9144 = 1.
			return amount * GetMeters(fromUnit) / GetMeters(toUnit);
		}

		internal static double ConvertMeasureUnits(double amount, AreaUnit fromUnit, AreaUnit toUnit)
		{
			// For example, 2 hectares to acres is 2 * 10000 / 4046.8564224, about 4.942.
			return amount * GetSquareMeters(fromUnit) / GetSquareMeters(toUnit);
		}

		/// <summary>
		/// The distance unit of coordinates in feet or meters. Decimal degrees have none.
		/// </summary>
		internal static DistanceUnit ConvertGeographyUnitToDistanceUnit(GeographyUnit geographyUnit)
		{
			switch (geographyUnit)
			{
				case GeographyUnit.Feet:
					return DistanceUnit.Feet;
				case GeographyUnit.Meter:
					return DistanceUnit.Meter;
				// Every other GeographyUnit value throws instead of returning a distance unit.
				default:
					throw new ArgumentOutOfRangeException("geographyUnit", ExceptionDescription.EnumerationOutOfRange);
			}
		}

		internal static double ConvertToRadian(double degree)
		{
			return degree * Math.PI / 180;
		}

		internal static double ConvertToDegree(double radian)
		{
			return radian * 180 / Math.PI;
		}

		internal static double ConvertToGradian(double degree)
		{
			// For example, 90 degrees gives 100 gradians.
			return degree * 400 / 360;
		}

		/// <summary>
		/// Gives the length of one unit in meters. A DistanceUnit value not listed here throws, so
		/// a new unit must be added here before any conversion can use it.
		/// </summary>
		private static double GetMeters(DistanceUnit unit)
		{
			switch (unit)
			{
				case DistanceUnit.Meter: return 1;
				case DistanceUnit.Feet: return 0.3048;
				case DistanceUnit.Kilometer: return 1000;
				case DistanceUnit.Mile: return 1609.344;
				case DistanceUnit.UsSurveyFeet: return 1200.0 / 3937.0;
				case DistanceUnit.Yard: return 0.9144;
				case DistanceUnit.NauticalMile: return 1852;
				case DistanceUnit.Inch: return 0.0254;
				case DistanceUnit.Link: return 0.201168;
				case DistanceUnit.Chain: return 20.1168;
				case DistanceUnit.Pole: return 5.0292;
				// Pole and Rod are the same length.
				case DistanceUnit.Rod: return 5.0292;
				case DistanceUnit.Furlong: return 201.168;
				case DistanceUnit.Vara: return 0.835905;
				case DistanceUnit.Arpent: return 34.1882;
				default:
					throw new ArgumentOutOfRangeException("unit", ExceptionDescription.EnumerationOutOfRange);
			}
		}

		private static double GetSquareMeters(AreaUnit unit)
		{
			switch (unit)
			{
				case AreaUnit.SquareMeters: return 1;
				case AreaUnit.Acres: return 4046.8564224;
				case AreaUnit.Hectares: return 10000;
				case AreaUnit.SquareFeet: return 0.09290304;
				case AreaUnit.SquareKilometers: return 1000000;
				case AreaUnit.SquareMiles: return 2589988.110336;
				// The square of the US survey foot length used in GetMeters.
				case AreaUnit.SquareUsSurveyFeet: return (1200.0 / 3937.0) * (1200.0 / 3937.0);
				case AreaUnit.SquareYards: return 0.83612736;
				default:
					throw new ArgumentOutOfRangeException("unit", ExceptionDescription.EnumerationOutOfRange);
			}
		}
	}
}
