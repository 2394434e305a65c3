using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The library's own tile matrix: tiles counted from the upper-left corner of the whole world
    /// in the matrix's unit (longitude -180..180 and latitude -90..90 in degrees, the spherical
    /// mercator square in meters or feet), with pixels of 1/96 inch, as the map's scales use.
    /// </summary>
    [Serializable]
    public class CalteToTileMatrix : TileMatrix
    {
        private const double dpi = 96;
        private const double mercatorHalfInMeters = 20037508.342789244;
        private const double metersPerFoot = 0.3048;

        /// <summary>
        /// Initializes a matrix of 256 by 256 pixel tiles in decimal degrees at the scale.
        /// </summary>
        public CalteToTileMatrix(double scale)
            : this(scale, 256, 256, GeographyUnit.DecimalDegree)
        { }

        /// <summary>
        /// Initializes a matrix of tiles of the given size in pixels, in the unit, at the scale.
        /// </summary>
        public CalteToTileMatrix(double scale, int tileWidth, int tileHeight, GeographyUnit boundingBoxUnit)
            : base(null, scale, tileWidth, tileHeight, boundingBoxUnit, MatrixReferenceCorner.UpperLeft)
        { }

        protected override double GetResolution()
        {
            return ExtentHelper.GetResolutionFromScale(Scale, BoundingBoxUnit, dpi);
        }

        protected override RectangleShape GetDefaultBoundingBox()
        {
            switch (BoundingBoxUnit)
            {
                case GeographyUnit.DecimalDegree:
                    return new RectangleShape(-180, 90, 180, -90);
                case GeographyUnit.Feet:
                    double half = mercatorHalfInMeters / metersPerFoot;
                    return new RectangleShape(-half, half, half, -half);
                default:
                    return new RectangleShape(-mercatorHalfInMeters, mercatorHalfInMeters, mercatorHalfInMeters, -mercatorHalfInMeters);
            }
        }
    }
}
