/*
 * Two JPEG color modes: RAW is zero, the unassigned value, and RGB is one.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum JpegColorMode
	{
		RAW = 0,
		RGB = 1
	}
}
