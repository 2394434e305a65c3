using System;

namespace DalreNia.CalteTo.Core
{
    internal static class BingMapsTileSystem
    {
        private const double EarthRadius = 6378137;
        private const double MinLatitude = -85.05112878;
        private const double MaxLatitude = 85.05112878;
        private const double MinLongitude = -180;
        private const double MaxLongitude = 180;

        private static double Clip(double n, double minValue, double maxValue)
        {
            return Math.Min(Math.Max(n, minValue), maxValue);
        }

        //Determines the map width and height (in pixels) at a specified level of detail
        public static uint MapSize(int levelOfDetail)
        {
            // Level 1 gives 512 pixels, each level doubling it; levels of 24 or more overflow the
            // 32-bit shift.
            return (uint)256 << levelOfDetail;
        }

        //Converts a pixel from pixel XY coordinates at a specified level of detail into latitude/longitude WGS-84 coordinates (in degrees).
        public static void PixelXYToLatLong(int pixelX, int pixelY, int levelOfDetail,
                    out double latitude, out double longitude)
        {
            double mapSize = MapSize(levelOfDetail);
            // Clipping keeps the pixel on the map, then x and y become offsets from the centre in
            // the range -0.5 to 0.5, with y growing northward.
            double x = (Clip(pixelX, 0, mapSize - 1) / mapSize) - 0.5;
            double y = 0.5 - (Clip(pixelY, 0, mapSize - 1) / mapSize);

            // Inverse Mercator: y = 0.5 gives about 85.05 degrees and y = 0 gives 0.
            latitude = 90 - 360 * Math.Atan(Math.Exp(-y * 2 * Math.PI)) / Math.PI;
            longitude = 360 * x;
        }
    }
}
