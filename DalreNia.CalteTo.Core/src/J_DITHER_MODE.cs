/*
 * Dither modes 0 to 2; JDITHER_NONE is zero, so unassigned means none.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum J_DITHER_MODE
	{
		JDITHER_NONE,
		JDITHER_ORDERED,
		JDITHER_FS
	}
}
