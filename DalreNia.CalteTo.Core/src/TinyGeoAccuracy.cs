namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The grid a TinyGeo file snaps its coordinates to, from Level01, the coarsest (13 bits over
    /// the extent), to Level12, the finest (24 bits). Each level halves the cell of the one before.
    /// </summary>
    public enum TinyGeoAccuracy
    {
        Level01,
        Level02,
        Level03,
        Level04,
        Level05,
        Level06,
        Level07,
        Level08,
        Level09,
        Level10,
        Level11,
        Level12
    }
}
