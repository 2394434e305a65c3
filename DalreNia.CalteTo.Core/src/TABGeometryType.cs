namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The region codes of .MAP objects, under the name the region code uses; the numbers are those
    /// of TABGeomType.
    /// </summary>
    internal enum TABGeometryType
    {
        TAB_GEOM_NONE = 0x000,
        TAB_GEOM_REGION_C = 0x00D,
        TAB_GEOM_REGION = 0x00E,
        TAB_GEOM_V450_REGION_C = 0x02E,
        TAB_GEOM_V450_REGION = 0x02F,
        TAB_GEOM_V800_REGION_C = 0x03D,
        TAB_GEOM_V800_REGION = 0x03E
    }
}
