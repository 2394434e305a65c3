using System;

namespace DalreNia.CalteTo.Core
{
	internal static partial class Validators
	{
		private const double FieldModelFirstYear = 1900.0;
		private const double FieldModelLastYear = 2015.0;

		/// <summary>
		/// The magnetic declination layers take sample dates inside the years of their built-in
		/// field model (IGRF-11): 1900.0 to 2015.0 as decimal years, that is 1 January 1900 to
		/// 1 January 2015, the day counted as the model counts it (the time of day aside).
		/// </summary>
		internal static void CheckDateTimeBeyondFileSupportLife(DateTime dateTime)
		{
			int daysInYear = DateTime.IsLeapYear(dateTime.Year) ? 366 : 365;
			double year = dateTime.Year + (dateTime.DayOfYear - 1) / (double)daysInYear;
			if (year < FieldModelFirstYear || year > FieldModelLastYear)
			{
				throw new ArgumentOutOfRangeException("dateTime", ExceptionDescription.DateTimeBeyondFileSupportLife);
			}
		}
	}
}
