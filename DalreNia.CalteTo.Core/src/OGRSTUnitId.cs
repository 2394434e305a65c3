/*
 * Style measurement units numbered 0 to 5, with ground units at zero.
 */
namespace DalreNia.CalteTo.Core
{
    internal enum OGRSTUnitId
    {
        OGRSTUGround = 0,
        OGRSTUPixel,
        OGRSTUPoints,
        OGRSTUMM,
        OGRSTUCM,
        OGRSTUInches
    }
}
