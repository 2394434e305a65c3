/*
 * Whether a range check includes the value (zero) or excludes it.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum RangeCheckingInclusion
	{
		IncludeValue = 0,
		ExcludeValue = 1
	}
}
