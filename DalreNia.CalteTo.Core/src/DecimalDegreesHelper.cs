using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// Distances on the earth for coordinates in decimal degrees, on a sphere of radius
	/// CogoConsts.EarthRadius, and degrees-minutes-seconds conversions.
	/// </summary>
	internal static class DecimalDegreesHelper
	{
		private static double EarthRadiusInMeters
		{
			get { return CogoConsts.EarthRadius * 1000; }
		}

		/// <summary>
		/// The great-circle (haversine) distance between two longitude, latitude positions.
		/// </summary>
		internal static double GetDistanceFromDecimalDegrees(double fromLongitude, double fromLatitude, double toLongitude, double toLatitude, DistanceUnit returningUnit)
		{
			double fromLatitudeRadian = Conversion.ConvertToRadian(fromLatitude);
			double toLatitudeRadian = Conversion.ConvertToRadian(toLatitude);
			double latitudeDifference = toLatitudeRadian - fromLatitudeRadian;
			double longitudeDifference = Conversion.ConvertToRadian(toLongitude - fromLongitude);
			double a = Math.Pow(Math.Sin(latitudeDifference / 2), 2) + Math.Cos(fromLatitudeRadian) * Math.Cos(toLatitudeRadian) * Math.Pow(Math.Sin(longitudeDifference / 2), 2);
			double meters = 2 * EarthRadiusInMeters * Math.Asin(Math.Min(1, Math.Sqrt(a)));
			return Conversion.ConvertMeasureUnits(meters, DistanceUnit.Meter, returningUnit);
		}

		internal static double GetDistanceFromDecimalDegrees(PointShape fromPoint, PointShape toPoint, DistanceUnit returningUnit)
		{
			Validators.CheckParameterIsNotNull(fromPoint, "fromPoint");
			Validators.CheckParameterIsNotNull(toPoint, "toPoint");
			return GetDistanceFromDecimalDegrees(fromPoint.X, fromPoint.Y, toPoint.X, toPoint.Y, returningUnit);
		}

		/// <summary>
		/// The degrees of latitude that span the distance along a meridian.
		/// </summary>
		internal static double GetLatitudeDifferenceFromDistance(double distance, DistanceUnit distanceUnit)
		{
			double meters = Conversion.ConvertMeasureUnits(distance, distanceUnit, DistanceUnit.Meter);
			return Conversion.ConvertToDegree(meters / EarthRadiusInMeters);
		}

		/// <summary>
		/// The degrees of longitude that span the distance along the parallel of the latitude.
		/// </summary>
		internal static double GetLongitudeDifferenceFromDistance(double distance, DistanceUnit distanceUnit, double latitude)
		{
			return GetLatitudeDifferenceFromDistance(distance, distanceUnit) / Math.Cos(Conversion.ConvertToRadian(latitude));
		}

		internal static double GetDecimalDegreeFromDegreesMinutesSeconds(int degrees, int minutes, double seconds)
		{
			double value = Math.Abs(degrees) + minutes / 60.0 + seconds / 3600.0;
			return degrees < 0 ? -value : value;
		}

		internal static DegreesMinutesSeconds GetDegreesMinutesSecondsFromDecimalDegree(double decimalDegree)
		{
			double value = Math.Abs(decimalDegree);
			int degrees = (int)Math.Floor(value);
			double minutesValue = (value - degrees) * 60;
			int minutes = (int)Math.Floor(minutesValue);
			double seconds = Math.Round((minutesValue - minutes) * 60, 6);
			if (seconds >= 60)
			{
				seconds -= 60;
				minutes++;
			}
			if (minutes >= 60)
			{
				minutes -= 60;
				degrees++;
			}
			if (decimalDegree < 0)
			{
				// The sign goes on the first part that is not zero.
				if (degrees != 0)
				{
					degrees = -degrees;
				}
				else if (minutes != 0)
				{
					minutes = -minutes;
				}
				else
				{
					seconds = -seconds;
				}
			}
			return new DegreesMinutesSeconds(degrees, minutes, seconds);
		}

		/// <summary>
		/// The area in square meters that a ring of longitude, latitude positions encloses on the
		/// sphere, by the spherical excess summed edge by edge.
		/// </summary>
		internal static double GetSphericalRingArea(IList<Coordinate> ring)
		{
			double sum = 0;
			for (int i = 1; i < ring.Count; i++)
			{
				double longitudeDifference = Conversion.ConvertToRadian(ring[i].X - ring[i - 1].X);
				sum += longitudeDifference * (2 + Math.Sin(Conversion.ConvertToRadian(ring[i - 1].Y)) + Math.Sin(Conversion.ConvertToRadian(ring[i].Y)));
			}
			return Math.Abs(sum * EarthRadiusInMeters * EarthRadiusInMeters / 2);
		}
	}
}
