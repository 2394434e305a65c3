namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The kind of shapes a TinyGeo file holds, stored as one byte in its header.
    /// </summary>
    public enum TinyGeoFileType
    {
        Point = 1,
        Polyline = 2,
        Polygon = 3
    }
}
