namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// An entry of an inner node of the spatial index stored at the end of a LorroTro file: the
    /// box of a child node, in map units, and the child's place in the node list.
    /// </summary>
    internal class LorroTroREntry
    {
        private double west;
        private double south;
        private double east;
        private double north;

        public int ChildIndex { get; private set; }

        public LorroTroREntry(int childIndex, double west, double south, double east, double north)
        {
            this.ChildIndex = childIndex;
            this.west = west;
            this.south = south;
            this.east = east;
            this.north = north;
        }

        /// <summary>
        /// True when the box shares nothing with the entry's box; boxes that only touch are in
        /// range.
        /// </summary>
        public bool IsOutOfRange(RectangleShape box)
        {
            return west > box.LowerRightPoint.X || east < box.UpperLeftPoint.X ||
                south > box.UpperLeftPoint.Y || north < box.LowerRightPoint.Y;
        }
    }
}
