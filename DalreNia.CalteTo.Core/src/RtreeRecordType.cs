/*
 * R-tree record kinds: Rectangle at zero, Point at one.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum RtreeRecordType
	{
		Rectangle,
		Point
	}
}
