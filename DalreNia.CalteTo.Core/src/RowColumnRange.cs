using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The rows and columns of a tile matrix that an extent covers, bounds included.
    /// </summary>
    [Serializable]
    public class RowColumnRange
    {
        [Obfuscation(Exclude = true)]
        private long minRowIndex;
        [Obfuscation(Exclude = true)]
        private long maxRowIndex;
        [Obfuscation(Exclude = true)]
        private long minColumnIndex;
        [Obfuscation(Exclude = true)]
        private long maxColumnIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="RowColumnRange"/> class.
        /// </summary>
        public RowColumnRange(long minRowIndex, long maxRowIndex, long minColumnIndex, long maxColumnIndex)
        {
            this.minRowIndex = minRowIndex;
            this.maxRowIndex = maxRowIndex;
            this.minColumnIndex = minColumnIndex;
            this.maxColumnIndex = maxColumnIndex;
        }

        /// <summary>
        /// Gets the first row.
        /// </summary>
        public long MinRowIndex
        {
            get { return minRowIndex; }
        }

        /// <summary>
        /// Gets the last row.
        /// </summary>
        public long MaxRowIndex
        {
            get { return maxRowIndex; }
        }

        /// <summary>
        /// Gets the first column.
        /// </summary>
        public long MinColumnIndex
        {
            get { return minColumnIndex; }
        }

        /// <summary>
        /// Gets the last column.
        /// </summary>
        public long MaxColumnIndex
        {
            get { return maxColumnIndex; }
        }
    }
}
