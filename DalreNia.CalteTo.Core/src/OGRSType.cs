namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Implicit values 0 to 3; the string type is the default.
    /// </summary>
    internal enum OGRSType
    {
        OGRSTypeString,
        OGRSTypeDouble,/* MIF value */
        OGRSTypeInteger,/* MIF value */
        OGRSTypeBoolean
    }
}
