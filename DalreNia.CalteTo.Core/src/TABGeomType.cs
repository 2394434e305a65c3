namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The geometry codes of .MAP objects, with the same numbers as the TAB_GEOM_ constants of
    /// GlobalVariable (TAB_GEOM_POLYLINE is TAB_GEOM_PLINE there). A _C code is the compressed
    /// form of the code that follows it.
    /// </summary>
    internal enum TABGeomType
    {
        TAB_GEOM_NONE = 0x000,
        TAB_GEOM_SYMBOL_C = 0x001,
        TAB_GEOM_SYMBOL = 0x002,
        TAB_GEOM_LINE_C = 0x004,
        TAB_GEOM_LINE = 0x005,
        TAB_GEOM_POLYLINE_C = 0x007,
        TAB_GEOM_POLYLINE = 0x008,
        TAB_GEOM_ARC_C = 0x00A,
        TAB_GEOM_ARC = 0x00B,
        TAB_GEOM_REGION_C = 0x00D,
        TAB_GEOM_REGION = 0x00E,
        TAB_GEOM_TEXT_C = 0x010,
        TAB_GEOM_TEXT = 0x011,
        TAB_GEOM_RECT_C = 0x013,
        TAB_GEOM_RECT = 0x014,
        TAB_GEOM_ROUNDRECT_C = 0x016,
        TAB_GEOM_ROUNDRECT = 0x017,
        TAB_GEOM_ELLIPSE_C = 0x019,
        TAB_GEOM_ELLIPSE = 0x01A,
        TAB_GEOM_MULTIPLINE_C = 0x025,
        TAB_GEOM_MULTIPLINE = 0x026,
        TAB_GEOM_FONTSYMBOL_C = 0x028,
        TAB_GEOM_FONTSYMBOL = 0x029,
        TAB_GEOM_CUSTOMSYMBOL_C = 0x02B,
        TAB_GEOM_CUSTOMSYMBOL = 0x02C,
        TAB_GEOM_V450_REGION_C = 0x02E,
        TAB_GEOM_V450_REGION = 0x02F,
        TAB_GEOM_V450_MULTIPLINE_C = 0x031,
        TAB_GEOM_V450_MULTIPLINE = 0x032,
        TAB_GEOM_MULTIPOINT_C = 0x034,
        TAB_GEOM_MULTIPOINT = 0x035,
        TAB_GEOM_COLLECTION_C = 0x037,
        TAB_GEOM_COLLECTION = 0x038,
        TAB_GEOM_V800_REGION_C = 0x03D,
        TAB_GEOM_V800_REGION = 0x03E,
        TAB_GEOM_V800_MULTIPLINE_C = 0x040,
        TAB_GEOM_V800_MULTIPLINE = 0x041,
        TAB_GEOM_V800_MULTIPOINT_C = 0x043,
        TAB_GEOM_V800_MULTIPOINT = 0x044,
        TAB_GEOM_V800_COLLECTION_C = 0x046,
        TAB_GEOM_V800_COLLECTION = 0x047
    }
}
