/*
 * Vector style parameter indexes 0 to 6; OGRSTVectorLast, 7, equals their count.
 */
namespace DalreNia.CalteTo.Core
{
    internal enum OGRSTVectorParam
    {
        OGRSTVectorId,
        OGRSTVectorNoCompress,
        OGRSTVectorSprain,
        OGRSTVectorNoSlope,
        OGRSTVectorMirroring,
        OGRSTVectorCentering,
        OGRSTVectorPriority,
        OGRSTVectorLast
    }
}
