namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A grid index pair: X is the row and Y is the column.
    /// </summary>
    internal class IsoIndexPoint
    {
        private int x;
        private int y;

        public IsoIndexPoint(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public int X
        {
            get { return x; }
        }

        public int Y
        {
            get { return y; }
        }
    }
}
