namespace DalreNia.CalteTo.Core
{
#if !REMOVE_PROJECTION_CODE

    internal class TransverseMercator
    {
        private double _Northing;
        private double _Easting;

        public TransverseMercator(double easting, double northing)
        {
            Northing = northing;
            Easting = easting;
        }

        public double Northing
        {
            get { return _Northing; }
            set { _Northing = value; }
        }

        public double Easting
        {
            get { return _Easting; }
            set { _Easting = value; }
        }

        public override string ToString()
        {
            string result = string.Format("TransverseMercator: Easting {0} Northing: {1}", Easting, Northing);
            return result;
        }
    }
#endif
}
