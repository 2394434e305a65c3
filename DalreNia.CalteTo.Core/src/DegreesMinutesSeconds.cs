using System;
using System.Globalization;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// An angle in degrees, minutes and seconds. A negative angle carries its sign on its first
	/// part that is not zero.
	/// </summary>
	[Serializable]
	public class DegreesMinutesSeconds
	{
		private int degrees;
		private int minutes;
		private double seconds;

		public DegreesMinutesSeconds(int degrees, int minutes, double seconds)
		{
			this.degrees = degrees;
			this.minutes = minutes;
			this.seconds = seconds;
		}

		/// <summary>
		/// For example 12°30'15.5".
		/// </summary>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}°{1}'{2:0.##}\"", degrees, minutes, seconds);
		}
	}
}
