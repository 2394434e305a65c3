namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// Values inside an iso grid cell from its four corner values: the midpoints of its sides and
	/// the corner values of its four quarter cells, each taken as the mean of the corners it lies
	/// between (the cell's center as the mean of all four).
	/// </summary>
	internal static class RectangleCalculator
	{
		internal static double GetCenterLeftValue(IsoValueRectangle rectangle)
		{
			return (rectangle.TopLeft + rectangle.LeftBottom) / 2;
		}

		internal static double GetCenterTopValue(IsoValueRectangle rectangle)
		{
			return (rectangle.TopLeft + rectangle.RightTop) / 2;
		}

		internal static double GetCenterRightValue(IsoValueRectangle rectangle)
		{
			return (rectangle.RightTop + rectangle.BottomRight) / 2;
		}

		internal static double GetCenterBottomValue(IsoValueRectangle rectangle)
		{
			return (rectangle.LeftBottom + rectangle.BottomRight) / 2;
		}

		internal static double GetCenterValue(IsoValueRectangle rectangle)
		{
			return (rectangle.TopLeft + rectangle.RightTop + rectangle.BottomRight + rectangle.LeftBottom) / 4;
		}

		internal static IsoValueRectangle GetTopLeftRectValue(IsoValueRectangle rectangle)
		{
			return new IsoValueRectangle
			{
				TopLeft = rectangle.TopLeft,
				RightTop = GetCenterTopValue(rectangle),
				BottomRight = GetCenterValue(rectangle),
				LeftBottom = GetCenterLeftValue(rectangle)
			};
		}

		internal static IsoValueRectangle GetRightTopRectValue(IsoValueRectangle rectangle)
		{
			return new IsoValueRectangle
			{
				TopLeft = GetCenterTopValue(rectangle),
				RightTop = rectangle.RightTop,
				BottomRight = GetCenterRightValue(rectangle),
				LeftBottom = GetCenterValue(rectangle)
			};
		}

		internal static IsoValueRectangle GetBottomRightRectValue(IsoValueRectangle rectangle)
		{
			return new IsoValueRectangle
			{
				TopLeft = GetCenterValue(rectangle),
				RightTop = GetCenterRightValue(rectangle),
				BottomRight = rectangle.BottomRight,
				LeftBottom = GetCenterBottomValue(rectangle)
			};
		}

		internal static IsoValueRectangle GetLeftBottomRectValue(IsoValueRectangle rectangle)
		{
			return new IsoValueRectangle
			{
				TopLeft = GetCenterLeftValue(rectangle),
				RightTop = GetCenterValue(rectangle),
				BottomRight = GetCenterBottomValue(rectangle),
				LeftBottom = rectangle.LeftBottom
			};
		}
	}
}
