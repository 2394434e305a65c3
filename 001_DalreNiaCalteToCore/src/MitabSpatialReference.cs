namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The spatial reference of a MapInfo dataset: its MapInfo coordinate system clause and the
    /// projection information parsed from it.
    /// </summary>
    internal class MitabSpatialReference : OGRSpatialReference1
    {
        public MitabSpatialReference(string pszCoordSys, TABProjInfo sProjInfo)
        {
            CoordSys = pszCoordSys;
            ProjInfo = sProjInfo;
        }

        /// <summary>
        /// The clause without the leading "CoordSys" and without bounds, e.g. "Earth Projection 1, 104".
        /// </summary>
        public string CoordSys { get; private set; }

        public TABProjInfo ProjInfo { get; private set; }
    }
}
