/*
 * WKB geometry codes: standard types 0 to 7, then 100 and 101. The uint base type allows values
 * above int range, such as 0x80000001.
 */
namespace DalreNia.CalteTo.Core
{
    internal enum OGRwkbGeometryType : uint
    {
        wkbUnknown = 0,
        wkbPoint,
        wkbLineString,
        wkbPolygon,
        wkbMultiPoint,
        wkbMultiLineString,
        wkbMultiPolygon,
        wkbGeometryCollection,
        /* non standard WKB types recognised by OGR */
        wkbNone = 100,
        wkbLinearRing,
        /// <summary>
        /// Sets the high bit on point's code 1; later members count up from it, so wkbPolygon25D is
        /// 0x80000003.
        /// </summary>
        wkbPoint25D = 0x80000001,
        wkbLineString25D,
        wkbPolygon25D,
        wkbMultiPoint25D,
        wkbMultiLineString25D,
        wkbMultiPolygon25D,
        wkbGeometryCollection25D
    }
}
