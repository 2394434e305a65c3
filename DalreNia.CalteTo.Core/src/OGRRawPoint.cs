namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a raw point with x and y coordinates.
    /// </summary>
    class OGRRawPoint
    {
        public double x;            //coordinate x
        public double y;            //coordinate y

        //Constructors
        public OGRRawPoint()
        {
            // A new point always starts at the origin, (0, 0).
            x = 0.0;
            y = 0.0;
        }
    }
}
