namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The .MAP geometry codes of rectangles, as plain ints so that they compare and assign
    /// directly with a feature's MapInfo type (the values are those of TABGeomType).
    /// </summary>
    internal static class MapInfoType
    {
        public const int TAB_GEOM_NONE = 0x000;
        public const int TAB_GEOM_RECT_C = 0x013;
        public const int TAB_GEOM_RECT = 0x014;
        public const int TAB_GEOM_ROUNDRECT_C = 0x016;
        public const int TAB_GEOM_ROUNDRECT = 0x017;
    }
}
