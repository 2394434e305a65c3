/*
 * Four info selectors numbered 0 to 3: parts, points, X vertex, Y vertex.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum InfoEnum
	{
		INFO_NUMPARTS,
		INFO_NUMPOINTS,
		INFO_XVERTEX,
		INFO_YVERTEX
	}
}
