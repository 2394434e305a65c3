namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The shape type of a LorroTro subdivision's records, as LorroTroRGNWriter records it for each
    /// subdivision (1 points, 2 lines, 3 areas; 0 for an empty subdivision).
    /// </summary>
    internal enum Types
    {
        Point = 1,
        Polyline = 2,
        Polygon = 3
    }
}
