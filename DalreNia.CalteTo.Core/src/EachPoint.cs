namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Holds one vertex as integer longitude and latitude deltas.
    /// </summary>
    internal class EachPoint
    {
        /// <summary>
        /// Delta about the Longitude 
        /// </summary>
        public int XDelta { get; set; }
        /// <summary>
        /// Delta about the Latitude
        /// </summary>
        public int YDelta { get; set; }

        /// <summary>
        /// to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "XDelta = " + XDelta + ", YDelta = " + YDelta;
        }

        /// <summary>
        /// The constructor of EachPoint
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public EachPoint(int x, int y)
        {
            XDelta = x;
            YDelta = y;
        }

        public EachPoint()
        {
        }
    }
}
