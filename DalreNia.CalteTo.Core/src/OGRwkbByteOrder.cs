/*
 * WKB byte order: XDR (big-endian) is 0 and NDR (little-endian) is 1.
 */
namespace DalreNia.CalteTo.Core
{
    internal enum OGRwkbByteOrder
    {
        wkbXDR = 0,
        wkbNDR = 1
    }
}
