/*
 * Rectangle–shape relations: apart (zero), containing, contained, or intersecting.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum RectangleShapeRelationship
	{
		RectangleApartFrom = 0,
		RectangleContaining = 1,
		RectangleContained = 2,
		RectangleIntersect = 3
	}
}
