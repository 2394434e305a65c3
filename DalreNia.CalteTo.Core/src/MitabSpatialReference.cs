namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The spatial reference of a MapInfo dataset: its MapInfo coordinate system clause.
    /// </summary>
    internal class MitabSpatialReference : OGRSpatialReference
    {
        public MitabSpatialReference(string pszCoordSys)
        {
            CoordSys = pszCoordSys;
        }

        /// <summary>
        /// The clause without the leading "CoordSys" and without bounds, e.g. "Earth Projection 1, 104".
        /// </summary>
        public string CoordSys { get; private set; }
    }
}
