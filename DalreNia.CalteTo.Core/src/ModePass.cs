/*
 * By-value (1) or by-reference (2) passing; no member is zero.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum ModePass
	{
		ByValue = 1,
		ByRef = 2
	}
}
