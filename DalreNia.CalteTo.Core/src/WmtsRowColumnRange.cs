/*
 * Holds a fixed set of tile row and column bounds tagged with an Id; the bounds are stored as
 * doubles and only the constructor sets them.
 */
namespace DalreNia.CalteTo.Core
{
    class WmtsRowColumnRange
    {
        private double minTileRow;
        private double maxTileRow;
        private double minTileColumn;
        private double maxTileColumn;
        private string id;

        public double MinTileRow
        {
            get { return minTileRow; }
        }

        public double MaxTileRow
        {
            get { return maxTileRow; }
        }

        public double MinTileColumn
        {
            get { return minTileColumn; }
        }

        public double MaxTileColumn
        {
            get { return maxTileColumn; }
        }

        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Arguments go id, then the row bounds, then the column bounds, each min before max;
        /// nothing checks that min is not above max.
        /// </summary>
        public WmtsRowColumnRange(string id, double minTileRow, double maxTileRow, double minTileColumn, double maxTileColumn)
        {
            this.id = id;
            this.minTileRow = minTileRow;
            this.maxTileRow = maxTileRow;
            this.minTileColumn = minTileColumn;
            this.maxTileColumn = maxTileColumn;
        }
    }
}
