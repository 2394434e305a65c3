namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Shared tables of the MapInfo port.
    /// </summary>
    internal static class TABGlobalStrClass
    {
        /// <summary>
        /// MapInfo datum codes with their ellipsoid codes and their Molodensky shifts to WGS 84, as
        /// MapInfo publishes them. The first entry is the one used for an unknown code; the list
        /// ends with the -1 entry. Ellipsoids: 0 GRS 80, 4 International 1924, 7 Clarke 1866,
        /// 9 Airy 1830, 27 WGS 72, 28 WGS 84.
        /// </summary>
        public static readonly MapInfoDatumInfo[] asDatumInfoList = new MapInfoDatumInfo[]
        {
            new MapInfoDatumInfo(104, 28, 0, 0, 0, 0, 0, 0, 0, 0),      // WGS 84
            new MapInfoDatumInfo(74, 0, 0, 0, 0, 0, 0, 0, 0, 0),        // North American 1983
            new MapInfoDatumInfo(62, 7, -8, 160, 176, 0, 0, 0, 0, 0),   // North American 1927
            new MapInfoDatumInfo(28, 4, -87, -98, -121, 0, 0, 0, 0, 0), // European 1950
            new MapInfoDatumInfo(79, 9, 375, -111, 431, 0, 0, 0, 0, 0), // Ordnance Survey GB 1936
            new MapInfoDatumInfo(103, 27, 0, 8, 10, 0, 0, 0, 0, 0),     // WGS 72
            new MapInfoDatumInfo(115, 0, 0, 0, 0, 0, 0, 0, 0, 0),       // EUREF 89
            new MapInfoDatumInfo(116, 0, 0, 0, 0, 0, 0, 0, 0, 0),       // GDA 94
            new MapInfoDatumInfo(-1, 0, 0, 0, 0, 0, 0, 0, 0, 0)
        };
    }
}
