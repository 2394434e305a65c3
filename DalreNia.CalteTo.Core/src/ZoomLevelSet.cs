using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The twenty zoom levels of a feature layer, ZoomLevel01 the farthest out, each scale half of
    /// the one before. The default scales put the whole world, 360 degrees, across 256 pixels at
    /// zoom level 01. A map scale is matched to the zoom level of the nearest scale, as the tiled
    /// layers snap to their zoom levels.
    /// </summary>
    [Serializable]
    public class ZoomLevelSet
    {
        private const int zoomLevelCount = 20;

        [Obfuscation(Exclude = true)]
        private ZoomLevel[] zoomLevels;

        public ZoomLevelSet()
        {
            zoomLevels = new ZoomLevel[zoomLevelCount];
            double scale = ExtentHelper.GetScale(new RectangleShape(-180, 90, 180, -90), 256, GeographyUnit.DecimalDegree);
            for (int i = 0; i < zoomLevelCount; i++)
            {
                zoomLevels[i] = new ZoomLevel(scale);
                scale /= 2;
            }
        }

        public ZoomLevel ZoomLevel01
        {
            get { return zoomLevels[0]; }
        }

        public ZoomLevel ZoomLevel02
        {
            get { return zoomLevels[1]; }
        }

        public ZoomLevel ZoomLevel03
        {
            get { return zoomLevels[2]; }
        }

        public ZoomLevel ZoomLevel04
        {
            get { return zoomLevels[3]; }
        }

        public ZoomLevel ZoomLevel05
        {
            get { return zoomLevels[4]; }
        }

        public ZoomLevel ZoomLevel06
        {
            get { return zoomLevels[5]; }
        }

        public ZoomLevel ZoomLevel07
        {
            get { return zoomLevels[6]; }
        }

        public ZoomLevel ZoomLevel08
        {
            get { return zoomLevels[7]; }
        }

        public ZoomLevel ZoomLevel09
        {
            get { return zoomLevels[8]; }
        }

        public ZoomLevel ZoomLevel10
        {
            get { return zoomLevels[9]; }
        }

        public ZoomLevel ZoomLevel11
        {
            get { return zoomLevels[10]; }
        }

        public ZoomLevel ZoomLevel12
        {
            get { return zoomLevels[11]; }
        }

        public ZoomLevel ZoomLevel13
        {
            get { return zoomLevels[12]; }
        }

        public ZoomLevel ZoomLevel14
        {
            get { return zoomLevels[13]; }
        }

        public ZoomLevel ZoomLevel15
        {
            get { return zoomLevels[14]; }
        }

        public ZoomLevel ZoomLevel16
        {
            get { return zoomLevels[15]; }
        }

        public ZoomLevel ZoomLevel17
        {
            get { return zoomLevels[16]; }
        }

        public ZoomLevel ZoomLevel18
        {
            get { return zoomLevels[17]; }
        }

        public ZoomLevel ZoomLevel19
        {
            get { return zoomLevels[18]; }
        }

        public ZoomLevel ZoomLevel20
        {
            get { return zoomLevels[19]; }
        }

        /// <summary>
        /// Gets the zoom levels, ZoomLevel01 first.
        /// </summary>
        public Collection<ZoomLevel> GetZoomLevels()
        {
            return new Collection<ZoomLevel>(zoomLevels);
        }

        /// <summary>
        /// Gets the zoom level whose scale is nearest the scale of the extent shown across the
        /// screen width at 96 dpi.
        /// </summary>
        public ZoomLevel GetZoomLevel(RectangleShape worldExtent, double screenWidth, GeographyUnit mapUnit)
        {
            return GetZoomLevel(worldExtent, screenWidth, mapUnit, 96);
        }

        /// <summary>
        /// Gets the zoom level whose scale is nearest the scale of the extent shown across the
        /// screen width at the dpi.
        /// </summary>
        public ZoomLevel GetZoomLevel(RectangleShape worldExtent, double screenWidth, GeographyUnit mapUnit, double dpi)
        {
            return zoomLevels[GetZoomLevelIndex(worldExtent, screenWidth, mapUnit, dpi)];
        }

        /// <summary>
        /// Gets the zoom level whose styles draw at the extent: the zoom level of the extent's scale
        /// if it has styles, otherwise the nearest zoom level before it that has styles and applies
        /// them down to it through ApplyUntilZoomLevel; null when none does.
        /// </summary>
        public ZoomLevel GetZoomLevelForDrawing(RectangleShape worldExtent, double screenWidth, GeographyUnit mapUnit, double dpi)
        {
            int index = GetZoomLevelIndex(worldExtent, screenWidth, mapUnit, dpi);
            if (zoomLevels[index].HasStyles)
            {
                return zoomLevels[index];
            }

            for (int i = index - 1; i >= 0; i--)
            {
                // ApplyUntilZoomLevel counts the zoom levels from 1, the array from 0.
                if ((int)zoomLevels[i].ApplyUntilZoomLevel > index && zoomLevels[i].HasStyles)
                {
                    return zoomLevels[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the zoom level whose styles draw at the extent, at 96 dpi.
        /// </summary>
        public ZoomLevel GetZoomLevelForDrawing(RectangleShape worldExtent, double screenWidth, GeographyUnit mapUnit)
        {
            return GetZoomLevelForDrawing(worldExtent, screenWidth, mapUnit, 96);
        }

        private int GetZoomLevelIndex(RectangleShape worldExtent, double screenWidth, GeographyUnit mapUnit, double dpi)
        {
            double scale = ExtentHelper.GetStandardDPIScale(worldExtent, screenWidth, mapUnit, dpi);
            return ExtentHelper.GetSnappedZoomLevelIndex(scale, ExtentHelper.GetScales(this));
        }
    }
}
