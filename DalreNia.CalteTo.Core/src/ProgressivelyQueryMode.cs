/*
 * Starts a progressive query (zero) or continues one (one).
 */
namespace DalreNia.CalteTo.Core
{
	internal enum ProgressivelyQueryMode
	{
		Start = 0,
		Continue = 1
	}
}
