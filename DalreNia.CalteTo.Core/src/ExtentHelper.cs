using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// Map scale and the mapping between a world extent and the pixels of a screen or image.
	/// Scales are the ratio of world distance to screen distance, with screen inches from the dpi
	/// (96 unless given) and a degree taken as 111319.49 meters (a degree of the equator).
	/// </summary>
	internal static partial class ExtentHelper
	{
		private const double standardDpi = 96;
		private const double inchesPerMeter = 1 / 0.0254000508;
		private const double inchesPerFoot = 12;
		private const double metersPerDegree = 111319.490793;

		internal static double GetScale(RectangleShape worldExtent, double screenWidth, GeographyUnit worldExtentUnit)
		{
			return GetStandardDPIScale(worldExtent, screenWidth, worldExtentUnit, standardDpi);
		}

		/// <summary>
		/// The scale of the extent shown across the screen width at the given dpi.
		/// </summary>
		internal static double GetStandardDPIScale(RectangleShape worldExtent, double screenWidth, GeographyUnit worldExtentUnit, double dpi)
		{
			Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");
			Validators.CheckValueIsBiggerThanZero(screenWidth, "screenWidth");
			return worldExtent.Width / screenWidth * GetInchesPerUnit(worldExtentUnit) * dpi;
		}

		/// <summary>
		/// The index of the zoom level scale nearest the scale.
		/// </summary>
		internal static int GetSnappedZoomLevelIndex(double scale, Collection<double> zoomLevelScales)
		{
			Validators.CheckParameterIsNotNull(zoomLevelScales, "zoomLevelScales");
			int index = 0;
			double smallestDifference = double.MaxValue;
			for (int i = 0; i < zoomLevelScales.Count; i++)
			{
				double difference = Math.Abs(zoomLevelScales[i] - scale);
				if (difference < smallestDifference)
				{
					smallestDifference = difference;
					index = i;
				}
			}
			return index;
		}

		/// <summary>
		/// The extent grown about its center on one axis so that its width to height ratio is the
		/// screen's.
		/// </summary>
		internal static RectangleShape GetDrawingExtent(RectangleShape worldExtent, float screenWidth, float screenHeight)
		{
			Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");
			PointShape center = worldExtent.GetCenterPoint();
			double width = worldExtent.Width;
			double height = worldExtent.Height;
			if (width / height > screenWidth / screenHeight)
			{
				height = width * screenHeight / screenWidth;
			}
			else
			{
				width = height * screenWidth / screenHeight;
			}
			return new RectangleShape(center.X - width / 2, center.Y + height / 2, center.X + width / 2, center.Y - height / 2);
		}

		/// <summary>
		/// The world point at the screen position, y counting down from the top.
		/// </summary>
		internal static PointShape ToWorldCoordinate(RectangleShape worldExtent, double screenX, double screenY, double screenWidth, double screenHeight)
		{
			Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");
			double x = worldExtent.UpperLeftPoint.X + screenX * worldExtent.Width / screenWidth;
			double y = worldExtent.UpperLeftPoint.Y - screenY * worldExtent.Height / screenHeight;
			return new PointShape(x, y);
		}

		/// <summary>
		/// The pixels of a screen showing worldExtent that the target extent covers.
		/// </summary>
		internal static Rectangle ToScreenCoordinate(RectangleShape worldExtent, RectangleShape targetExtent, int screenWidth, int screenHeight)
		{
			Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");
			Validators.CheckParameterIsNotNull(targetExtent, "targetExtent");
			double xRatio = screenWidth / worldExtent.Width;
			double yRatio = screenHeight / worldExtent.Height;
			int left = (int)Math.Round((targetExtent.UpperLeftPoint.X - worldExtent.UpperLeftPoint.X) * xRatio);
			int top = (int)Math.Round((worldExtent.UpperLeftPoint.Y - targetExtent.UpperLeftPoint.Y) * yRatio);
			int width = (int)Math.Round(targetExtent.Width * xRatio);
			int height = (int)Math.Round(targetExtent.Height * yRatio);
			return new Rectangle(left, top, width, height);
		}

		/// <summary>
		/// A new bitmap of the destination's size holding the source rectangle of the bitmap,
		/// stretched to fill it.
		/// </summary>
		internal static Bitmap GetStretchedBitmap(Bitmap sourceBitmap, Rectangle destinationRectangle, RectangleF sourceRectangle)
		{
			Validators.CheckParameterIsNotNull(sourceBitmap, "sourceBitmap");
			Bitmap result = new Bitmap(Math.Max(1, destinationRectangle.Width), Math.Max(1, destinationRectangle.Height));
			using (Graphics graphics = Graphics.FromImage(result))
			{
				graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
				graphics.PixelOffsetMode = PixelOffsetMode.Half;
				graphics.DrawImage(sourceBitmap, destinationRectangle, sourceRectangle, GraphicsUnit.Pixel);
			}
			return result;
		}

		private static double GetInchesPerUnit(GeographyUnit unit)
		{
			switch (unit)
			{
				case GeographyUnit.Meter:
					return inchesPerMeter;
				case GeographyUnit.Feet:
					return inchesPerFoot;
				case GeographyUnit.DecimalDegree:
					return metersPerDegree * inchesPerMeter;
				default:
					throw new ArgumentOutOfRangeException("unit", ExceptionDescription.EnumerationOutOfRange);
			}
		}
	}
}
