/*
 * Lot handling options numbered 0 to 3, with Default at zero.
 */
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	public enum JeffersonianSplitMode
	{
		Default = 0,
		IncludeLotsExceptForQuarters = 1,
		ExcludeLots = 2,
		IncludeLots = 3
	}
}
