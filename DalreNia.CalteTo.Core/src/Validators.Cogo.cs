using System;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// The checks of the survey tools (section splitting).
	/// </summary>
	internal static partial class Validators
	{
		/// <summary>
		/// The corner point tolerance is a percentage of a line's length: 0 up to, but not including, 100.
		/// </summary>
		internal static void CheckCornerPointTolerencePercentageIsInTheRange(int cornerPointTolerancePercentage, string parameterName)
		{
			if (cornerPointTolerancePercentage < 0 || cornerPointTolerancePercentage >= 100)
			{
				throw new ArgumentOutOfRangeException(parameterName, CogoValidators.theValueShouldBeGreaterThanZero);
			}
		}
	}
}
