using System;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// Snapping an extent to the scales of a zoom level set, for the tiled layers.
	/// </summary>
	internal static partial class ExtentHelper
	{
		/// <summary>
		/// The index, from 0, of the default zoom level set's zoom level nearest the scale of the
		/// extent shown across the screen width at the dpi: 0 at zoom level 01, where the world fits
		/// one 256-pixel tile, and n where it takes 2^n tiles across.
		/// </summary>
		internal static int GetCurrentZoomLevelNumber(double screenWidth, RectangleShape worldExtent, GeographyUnit mapUnit, double dpi)
		{
			double scale = GetStandardDPIScale(worldExtent, screenWidth, mapUnit, dpi);
			return GetSnappedZoomLevelIndex(scale, GetScales(new ZoomLevelSet()));
		}

		/// <summary>
		/// The extent about the same center, with the screen's width to height ratio, whose scale
		/// across the screen width is the scale of the zoom level nearest the extent's scale.
		/// </summary>
		internal static RectangleShape SnapToZoomLevel(RectangleShape worldExtent, GeographyUnit worldExtentUnit, float screenWidth, float screenHeight, ZoomLevelSet zoomLevelSet)
		{
			Validators.CheckParameterIsNotNull(zoomLevelSet, "zoomLevelSet");
			RectangleShape drawingExtent = GetDrawingExtent(worldExtent, screenWidth, screenHeight);
			Collection<double> scales = GetScales(zoomLevelSet);
			double snappedScale = scales[GetSnappedZoomLevelIndex(GetScale(drawingExtent, screenWidth, worldExtentUnit), scales)];

			double unitsPerPixel = snappedScale / (GetInchesPerUnit(worldExtentUnit) * standardDpi);
			double width = unitsPerPixel * screenWidth;
			double height = unitsPerPixel * screenHeight;
			PointShape center = drawingExtent.GetCenterPoint();
			return new RectangleShape(center.X - width / 2, center.Y + height / 2, center.X + width / 2, center.Y - height / 2);
		}

		internal static Collection<double> GetScales(ZoomLevelSet zoomLevelSet)
		{
			Collection<double> scales = new Collection<double>();
			foreach (ZoomLevel zoomLevel in zoomLevelSet.GetZoomLevels())
			{
				scales.Add(zoomLevel.Scale);
			}
			return scales;
		}
	}
}
