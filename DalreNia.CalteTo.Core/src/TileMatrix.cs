using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A grid of equal tiles laid over a bounding box at one scale. Cells are counted from the
    /// matrix's reference corner: rows down from an upper corner (up from a lower one), columns
    /// right from a left corner (left from a right one). A cell is TileWidth by TileHeight pixels,
    /// each pixel the resolution of the scale in the bounding box's unit.
    /// </summary>
    [Serializable]
    public abstract class TileMatrix
    {
        // Cell edges are computed in floating point: an extent whose edge lies within this
        // fraction of a cell from a cell edge counts as on that edge.
        private const double edgeTolerance = 1e-9;

        [Obfuscation(Exclude = true)]
        private string id;
        [Obfuscation(Exclude = true)]
        private double scale;
        [Obfuscation(Exclude = true)]
        private int tileWidth;
        [Obfuscation(Exclude = true)]
        private int tileHeight;
        [Obfuscation(Exclude = true)]
        private GeographyUnit boundingBoxUnit;
        [Obfuscation(Exclude = true)]
        private RectangleShape boundingBox;
        [Obfuscation(Exclude = true)]
        private MatrixReferenceCorner referenceCorner;

        /// <summary>
        /// Initializes a new instance of the <see cref="TileMatrix"/> class.
        /// </summary>
        protected TileMatrix(string id, double scale, int tileWidth, int tileHeight, GeographyUnit boundingBoxUnit, MatrixReferenceCorner referenceCorner)
        {
            this.id = id;
            this.scale = scale;
            this.tileWidth = tileWidth;
            this.tileHeight = tileHeight;
            this.boundingBoxUnit = boundingBoxUnit;
            this.referenceCorner = referenceCorner;
        }

        /// <summary>
        /// Gets or sets the identifier of the matrix.
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Gets or sets the scale of the matrix; the cells' size follows it.
        /// </summary>
        public double Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        /// <summary>
        /// Gets or sets the width of a cell in pixels.
        /// </summary>
        public int TileWidth
        {
            get { return tileWidth; }
            set { tileWidth = value; }
        }

        /// <summary>
        /// Gets or sets the height of a cell in pixels.
        /// </summary>
        public int TileHeight
        {
            get { return tileHeight; }
            set { tileHeight = value; }
        }

        /// <summary>
        /// Gets or sets the unit of the bounding box and of the extents asked about.
        /// </summary>
        public GeographyUnit BoundingBoxUnit
        {
            get { return boundingBoxUnit; }
            set { boundingBoxUnit = value; }
        }

        /// <summary>
        /// Gets or sets the extent the matrix covers. Until one is set, it is the matrix's default
        /// extent for its unit.
        /// </summary>
        public RectangleShape BoundingBox
        {
            get { return boundingBox ?? GetDefaultBoundingBox(); }
            set { boundingBox = value; }
        }

        /// <summary>
        /// Gets the corner the rows and columns are counted from.
        /// </summary>
        public MatrixReferenceCorner ReferenceCorner
        {
            get { return referenceCorner; }
        }

        /// <summary>
        /// World units per pixel at the matrix's scale.
        /// </summary>
        protected abstract double GetResolution();

        /// <summary>
        /// The extent covered when no bounding box has been set.
        /// </summary>
        protected abstract RectangleShape GetDefaultBoundingBox();

        /// <summary>
        /// Gets the cell at the row and column (which may lie outside the bounding box).
        /// </summary>
        public TileMatrixCell GetCell(long row, long column)
        {
            double cellWidth = GetResolution() * tileWidth;
            double cellHeight = GetResolution() * tileHeight;
            RectangleShape box = BoundingBox;

            double left = IsCountedFromLeft() ? box.UpperLeftPoint.X + column * cellWidth : box.LowerRightPoint.X - (column + 1) * cellWidth;
            double top = IsCountedFromTop() ? box.UpperLeftPoint.Y - row * cellHeight : box.LowerRightPoint.Y + (row + 1) * cellHeight;
            return new TileMatrixCell(row, column, new RectangleShape(left, top, left + cellWidth, top - cellHeight));
        }

        /// <summary>
        /// Gets the rows and columns of the bounding box that the extent covers. When the extent
        /// lies outside the bounding box, a maximum comes out below its minimum.
        /// </summary>
        public RowColumnRange GetIntersectingRowColumnRange(RectangleShape extent)
        {
            Validators.CheckParameterIsNotNull(extent, "extent");

            double cellWidth = GetResolution() * tileWidth;
            double cellHeight = GetResolution() * tileHeight;
            RectangleShape box = BoundingBox;
            long columnCount = (long)Math.Ceiling(box.Width / cellWidth - edgeTolerance);
            long rowCount = (long)Math.Ceiling(box.Height / cellHeight - edgeTolerance);

            // Distances of the extent's edges from the counting corner, in cells.
            double near;
            double far;
            if (IsCountedFromLeft())
            {
                near = (extent.UpperLeftPoint.X - box.UpperLeftPoint.X) / cellWidth;
                far = (extent.LowerRightPoint.X - box.UpperLeftPoint.X) / cellWidth;
            }
            else
            {
                near = (box.LowerRightPoint.X - extent.LowerRightPoint.X) / cellWidth;
                far = (box.LowerRightPoint.X - extent.UpperLeftPoint.X) / cellWidth;
            }
            long minColumn = Math.Max(0, (long)Math.Floor(near + edgeTolerance));
            long maxColumn = Math.Min(columnCount - 1, (long)Math.Ceiling(far - edgeTolerance) - 1);

            if (IsCountedFromTop())
            {
                near = (box.UpperLeftPoint.Y - extent.UpperLeftPoint.Y) / cellHeight;
                far = (box.UpperLeftPoint.Y - extent.LowerRightPoint.Y) / cellHeight;
            }
            else
            {
                near = (extent.LowerRightPoint.Y - box.LowerRightPoint.Y) / cellHeight;
                far = (extent.UpperLeftPoint.Y - box.LowerRightPoint.Y) / cellHeight;
            }
            long minRow = Math.Max(0, (long)Math.Floor(near + edgeTolerance));
            long maxRow = Math.Min(rowCount - 1, (long)Math.Ceiling(far - edgeTolerance) - 1);

            return new RowColumnRange(minRow, maxRow, minColumn, maxColumn);
        }

        /// <summary>
        /// Gets the cells of the bounding box that the extent covers, row by row.
        /// </summary>
        public Collection<TileMatrixCell> GetIntersectingCells(RectangleShape extent)
        {
            RowColumnRange range = GetIntersectingRowColumnRange(extent);
            Collection<TileMatrixCell> cells = new Collection<TileMatrixCell>();
            for (long row = range.MinRowIndex; row <= range.MaxRowIndex; row++)
            {
                for (long column = range.MinColumnIndex; column <= range.MaxColumnIndex; column++)
                {
                    cells.Add(GetCell(row, column));
                }
            }
            return cells;
        }

        private bool IsCountedFromLeft()
        {
            return referenceCorner == MatrixReferenceCorner.UpperLeft || referenceCorner == MatrixReferenceCorner.LowerLeft;
        }

        private bool IsCountedFromTop()
        {
            return referenceCorner == MatrixReferenceCorner.UpperLeft || referenceCorner == MatrixReferenceCorner.UpperRight;
        }
    }
}
