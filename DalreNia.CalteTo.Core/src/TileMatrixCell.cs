using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// One cell of a tile matrix: its row, counted down from the matrix's top, its column, counted
    /// from the left, and the world extent it covers.
    /// </summary>
    [Serializable]
    public class TileMatrixCell
    {
        [Obfuscation(Exclude = true)]
        private long row;
        [Obfuscation(Exclude = true)]
        private long column;
        [Obfuscation(Exclude = true)]
        private RectangleShape boundingBox;

        /// <summary>
        /// Initializes a new instance of the <see cref="TileMatrixCell"/> class.
        /// </summary>
        public TileMatrixCell(long row, long column, RectangleShape boundingBox)
        {
            this.row = row;
            this.column = column;
            this.boundingBox = boundingBox;
        }

        /// <summary>
        /// Gets the row of the cell.
        /// </summary>
        public long Row
        {
            get { return row; }
        }

        /// <summary>
        /// Gets the column of the cell.
        /// </summary>
        public long Column
        {
            get { return column; }
        }

        /// <summary>
        /// Gets the world extent of the cell.
        /// </summary>
        public RectangleShape BoundingBox
        {
            get { return boundingBox; }
        }
    }
}
