using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A tile matrix as a WMTS server describes it: its scale denominator (pixels of 0.28 mm), tile
    /// size, the point of its reference corner and how many tiles it has across and down.
    /// </summary>
    [Serializable]
    public class WmtsTileMatrix : TileMatrix
    {
        // The WMTS standard pixel is 0.28 mm; a degree is 2 pi 6378137 / 360 meters, as the
        // standard takes it.
        private const double pixelSizeInMeters = 0.00028;
        private const double metersPerDegree = 2 * Math.PI * 6378137 / 360;
        private const double metersPerFoot = 0.3048;

        [Obfuscation(Exclude = true)]
        private PointShape referencePoint;
        [Obfuscation(Exclude = true)]
        private long matrixHeight;
        [Obfuscation(Exclude = true)]
        private long matrixWidth;

        /// <summary>
        /// Initializes a new instance of the <see cref="WmtsTileMatrix"/> class.
        /// </summary>
        /// <param name="id">The matrix's identifier.</param>
        /// <param name="scale">The scale denominator.</param>
        /// <param name="tileWidth">The width of a tile in pixels.</param>
        /// <param name="tileHeight">The height of a tile in pixels.</param>
        /// <param name="boundingBoxUnit">The unit of the matrix's coordinates.</param>
        /// <param name="referencePoint">The point of the reference corner.</param>
        /// <param name="referenceCorner">The corner the tiles are counted from.</param>
        /// <param name="matrixHeight">The number of tiles down.</param>
        /// <param name="matrixWidth">The number of tiles across.</param>
        public WmtsTileMatrix(string id, double scale, int tileWidth, int tileHeight, GeographyUnit boundingBoxUnit, PointShape referencePoint, MatrixReferenceCorner referenceCorner, long matrixHeight, long matrixWidth)
            : base(id, scale, tileWidth, tileHeight, boundingBoxUnit, referenceCorner)
        {
            this.referencePoint = referencePoint;
            this.matrixHeight = matrixHeight;
            this.matrixWidth = matrixWidth;
        }

        protected override double GetResolution()
        {
            switch (BoundingBoxUnit)
            {
                case GeographyUnit.DecimalDegree:
                    return Scale * pixelSizeInMeters / metersPerDegree;
                case GeographyUnit.Feet:
                    return Scale * pixelSizeInMeters / metersPerFoot;
                default:
                    return Scale * pixelSizeInMeters;
            }
        }

        /// <summary>
        /// The extent of all the matrix's tiles, laid from the reference point.
        /// </summary>
        protected override RectangleShape GetDefaultBoundingBox()
        {
            double width = matrixWidth * TileWidth * GetResolution();
            double height = matrixHeight * TileHeight * GetResolution();
            double left = referencePoint.X;
            double top = referencePoint.Y;
            if (ReferenceCorner == MatrixReferenceCorner.UpperRight || ReferenceCorner == MatrixReferenceCorner.LowerRight)
            {
                left -= width;
            }
            if (ReferenceCorner == MatrixReferenceCorner.LowerLeft || ReferenceCorner == MatrixReferenceCorner.LowerRight)
            {
                top += height;
            }
            return new RectangleShape(left, top, left + width, top - height);
        }
    }
}
