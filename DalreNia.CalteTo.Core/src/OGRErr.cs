namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Result codes of the OGR calls, with the numbers OGR gives them; OGRERR_NONE is success.
    /// </summary>
    internal enum OGRErr
    {
        OGRERR_NONE = 0,
        OGRERR_NOT_ENOUGH_MEMORY = 2,
        OGRERR_UNSUPPORTED_GEOMETRY_TYPE = 3,
        OGRERR_FAILURE = 6
    }
}
