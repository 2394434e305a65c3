/*
 * Converts world points to float screen pixels for an extent that is stretched over the whole
 * screen size. The point overload only unpacks its coordinates, and the conversion is the inverse
 * of ToWorldCoordinate.
 */
using System;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// The mapping between world points and ScreenPointF pixels, y counting down from the top.
	/// </summary>
	internal static partial class ExtentHelper
	{
		internal static ScreenPointF ToScreenCoordinate(RectangleShape worldExtent, PointShape worldPoint, float screenWidth, float screenHeight)
		{
			Validators.CheckParameterIsNotNull(worldPoint, "worldPoint");
			return ToScreenCoordinate(worldExtent, worldPoint.X, worldPoint.Y, screenWidth, screenHeight);
		}

		internal static ScreenPointF ToScreenCoordinate(RectangleShape worldExtent, double worldX, double worldY, float screenWidth, float screenHeight)
		{
			Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");
			double x = (worldX - worldExtent.UpperLeftPoint.X) * screenWidth / worldExtent.Width;
			// Screen y grows downward, so it is measured from the top edge: with an extent top of
			// 10, a height of 10 and a screen height of 100, world y 5 gives pixel 50.
			double y = (worldExtent.UpperLeftPoint.Y - worldY) * screenHeight / worldExtent.Height;
			return new ScreenPointF((float)x, (float)y);
		}

		internal static PointShape ToWorldCoordinate(RectangleShape worldExtent, ScreenPointF screenPoint, float screenWidth, float screenHeight)
		{
			return ToWorldCoordinate(worldExtent, screenPoint.X, screenPoint.Y, screenWidth, screenHeight);
		}
	}
}
