namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents the extreme LatLongs of a BaseShape's extent.
    /// </summary>
    internal struct ExtremesLatLong
    {
        /// <summary>
        /// This is a mutable struct, so setting a property on a copy, such as one returned by a
        /// property or indexer, changes only that copy.
        /// </summary>
        private double maxLong;
        private double minLong;
        private double maxLat;
        private double minLat;

        /// <summary>
        /// Initializes a new instance of the struct.
        /// </summary>
        /// <param name="maxLat">The max lat.</param>
        /// <param name="minLat">The min lat.</param>
        /// <param name="maxLong">The max long.</param>
        /// <param name="minLong">The min long.</param>
        public ExtremesLatLong(double maxLat, double minLat, double maxLong, double minLong)
        {
            // The parameter order is max then min, latitude before longitude. The values are
            // stored as given, and nothing enforces that max is at least min.
            this.maxLat = maxLat;
            this.minLat = minLat;
            this.maxLong = maxLong;
            this.minLong = minLong;
        }

        /// <summary>
        /// Gets or sets the max long.
        /// </summary>
        /// <value>The max long.</value>
        public double MaxLong
        {
            get { return maxLong; }
            set { maxLong = value; }
        }

        /// <summary>
        /// Gets or sets the min long.
        /// </summary>
        /// <value>The min long.</value>
        public double MinLong
        {
            get { return minLong; }
            set { minLong = value; }
        }

        /// <summary>
        /// Gets or sets the max lat.
        /// </summary>
        /// <value>The max lat.</value>
        public double MaxLat
        {
            get { return maxLat; }
            set { maxLat = value; }
        }

        /// <summary>
        /// Gets or sets the min lat.
        /// </summary>
        /// <value>The min lat.</value>
        public double MinLat
        {
            get { return minLat; }
            set { minLat = value; }
        }
    }
}
