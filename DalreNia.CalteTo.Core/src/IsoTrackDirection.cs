/*
 * Left, Top, Right and Bottom run 0 to 3 clockwise, then Death is 4.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum IsoTrackDirection
	{
		Left = 0,
		Top,
		Right,
		Bottom,
		Death,
	}
}
