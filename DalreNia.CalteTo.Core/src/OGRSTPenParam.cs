namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// OGRSTPenLast equals 8, one past the final parameter; add new parameters before it.
    /// </summary>
    internal enum OGRSTPenParam
    {
        OGRSTPenColor = 0,  /* MIF Value */
        OGRSTPenWidth,/* Tab Value */
        OGRSTPenPattern,
        OGRSTPenId,
        OGRSTPenPerOffset,
        OGRSTPenCap,/* MIF Value */
        OGRSTPenJoin,/* MIF Value */
        OGRSTPenPriority,/* MIF Value */
        OGRSTPenLast
    }
}
