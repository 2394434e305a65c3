namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// Rectangle arithmetic for callers that hold two extents.
	/// </summary>
	internal static class RectangleShapeExtension
	{
		/// <summary>
		/// The rectangle both extents cover, or null when they do not meet.
		/// </summary>
		internal static RectangleShape Intersection(RectangleShape rectangle, RectangleShape targetRectangle)
		{
			Validators.CheckParameterIsNotNull(rectangle, "rectangle");
			return rectangle.GetIntersection(targetRectangle);
		}
	}
}
