using System;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// This is our own math calls, which sit on top of the normal system calls, and set pj_erno when necessary.  Most
	/// of the calls will simply return the result of System.Math.  It is also worth noting that we want to set pj_erno
	/// when we don't receive "NaN", so for instance (0,0) will return NaN for the atan2 function, but will not be
	/// seen as indicating an error.
	/// </summary>
	internal class MyMath
	{
		#region Constants

		internal const double PI = 3.1415926535897932384626433832795;

		#endregion

		#region Methods

		/// <summary>
		/// Pass-through to Math.Floor with no error reporting, kept so callers can route every math
		/// call through this class.
		/// </summary>
		internal static double Floor(double d)
		{
			return Math.Floor(d);
		}

		/// <summary>
		/// Computed directly as the square root of the sum of squares, so very large x or y can
		/// overflow to infinity where a scaled form would not, and no error code is set.
		/// </summary>
		internal static double Hypot(double x, double y)
		{
			return Math.Sqrt(x * x + y * y);
		}

		/// <summary>
		/// Error codes are only ever written, never cleared, so callers must reset pj_Error before
		/// a sequence of calls and check it afterwards.
		/// </summary>
		internal static double Cos(double d, ref int pj_Error)
		{
			if (double.IsNaN(d) || double.IsPositiveInfinity(d) || double.IsNegativeInfinity(d))
			{
				pj_Error = 33; /* I/O error */
			}
			return Math.Cos(d);
		}

		internal static double Sin(double d, ref int pj_Error)
		{
			if (double.IsNaN(d) || double.IsPositiveInfinity(d) || double.IsNegativeInfinity(d))
			{
				pj_Error = 33; /* I/O error */
			}
			return Math.Sin(d);
		}

		/// <summary>
		/// Infinity is not flagged here, only NaN and the exact extreme finite values, so an
		/// infinite input returns an infinite result with no error code.
		/// </summary>
		internal static double Sinh(double d, ref int pj_Error)
		{
			if (double.IsNaN(d))
			{
				pj_Error = 33;  //* I/O error */
			}
			// A later check overwrites an earlier one, so 34 wins over 33 when both could apply.
			if (double.MaxValue == d || double.MinValue == d)
			{
				pj_Error = 34; // * Arg too large */
			}
			return Math.Sinh(d);
		}

		internal static double Cosh(double d, ref int pj_Error)
		{
			if (double.IsNaN(d))
			{
				pj_Error = 33;  //* I/O error */
			}
			if (double.MaxValue == d || double.MinValue == d)
			{
				pj_Error = 34; // * Arg too large */
			}
			return Math.Cosh(d);
		}

		internal static double Asin(double d, ref int pj_Error)
		{
			if (double.IsNaN(d) || double.IsPositiveInfinity(d) || double.IsNegativeInfinity(d) || double.MaxValue == d || double.MinValue == d)
			{
				pj_Error = 33;/* I/O error */
			}
			return Math.Asin(d);
		}

		internal static double Acos(double d, ref int pj_Error)
		{
			if (double.IsNaN(d) || double.IsPositiveInfinity(d) || double.IsNegativeInfinity(d) || double.MaxValue == d || double.MinValue == d)
			{
				pj_Error = 33;/* I/O error */
			}
			return Math.Acos(d);
		}

		/// <summary>
		/// Atan2(0, 0) returns 0 rather than NaN and is deliberately not treated as an error; only
		/// a NaN argument sets code 33.
		/// </summary>
		internal static double Atan2(double y, double x, ref int pj_Error)
		{
			if (double.IsNaN(y) || double.IsNaN(x))
			{
				pj_Error = 33;/* I/O error */
			}
			return Math.Atan2(y, x);
		}

		internal static double Atan(double d, ref int pj_Error)
		{
			if (double.IsNaN(d))
			{
				pj_Error = 33;/* I/O error */
			}
			return Math.Atan(d);
		}

		internal static double Tan(double d, ref int pj_Error)
		{
			if (double.IsNaN(d) || double.PositiveInfinity == d || double.NegativeInfinity == d)
			{
				pj_Error = 33;/* I/O error */
			}
			return Math.Tan(d);
		}

		internal static double Abs(double d, ref int pj_Error)
		{
			if (double.IsNaN(d))
			{
				pj_Error = 33;/* I/O error */
			}
			return Math.Abs(d);
		}

		/// <summary>
		/// Each branch returns Math.Pow unchanged; the branches only decide which error code, if
		/// any, is recorded.
		/// </summary>
		internal static double Pow(double x, double y, ref int pj_Error)
		{
			if (double.IsNaN(x) || double.IsNaN(y))
			{
				pj_Error = 33;/* I/O error */
				return Math.Pow(x, y);
			}
			else if (y == double.PositiveInfinity || y == double.NegativeInfinity)
			{
				//y is infinite
				if (x == 1.0 || x == -1.0)
					pj_Error = 33;
				return Math.Pow(x, y);
			}
			else if (x < 0 && (int)y != y)  //x must be positive if y is not an integer
			{
				pj_Error = 33;
				return Math.Pow(x, y);
			}
			else
			{
				double r = Math.Pow(x, y);
				// A finite input that overflows, e.g. Pow(10, 400), is reported as 34 while the
				// infinite value is still returned.
				if (r == double.PositiveInfinity || r == double.NegativeInfinity)
				{
					pj_Error = 34;
				}
				return r;
			}
		}

		internal static double Sqrt(double d, ref int pj_Error)
		{
			if (double.IsNaN(d))
			{
				pj_Error = 33;
			}
			return Math.Sqrt(d);
		}

		/// <summary>
		/// Exp overflows just above 709.78 and underflows just below -708.40; outside that band
		/// code 34 is set but the infinity or zero result is still returned.
		/// </summary>
		internal static double Exp(double d, ref int pj_Error)
		{
			if (709.7827 <= d || -708.3964 >= d || double.MaxValue == d)
			{
				pj_Error = 34;
				return Math.Exp(d);
			}
			else
			{
				if (double.IsNaN(d))
				{
					pj_Error = 33;
				}
				return Math.Exp(d);
			}
		}

		/// <summary>
		/// Zero is not flagged, so Log(0) returns negative infinity with no error code; only
		/// negative and NaN inputs set 33.
		/// </summary>
		internal static double Log(double d, ref int pj_Error)
		{
			if (0.0 > d || double.IsNaN(d))
			{
				pj_Error = 33;
			}
			return Math.Log(d);
		}

		#endregion
	}
}
