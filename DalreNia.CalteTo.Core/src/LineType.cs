/*
 * Tells meridian lines (0) from parallel lines (1).
 */
using System.Threading.Tasks;

namespace DalreNia.CalteTo.Core
{
	internal enum LineType
	{
		Meridian = 0,
		Parallel = 1
	}
}
