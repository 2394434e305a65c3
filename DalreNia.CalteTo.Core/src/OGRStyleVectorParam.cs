namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Parameters of the VECTOR style tool, in the order of its parameter table;
    /// OGRSTVectorMax is their count.
    /// </summary>
    internal enum OGRStyleVectorParam
    {
        OGRSTVectorId,
        OGRSTNodeColor,
        OGRSTNodeSize,
        OGRSTNodeSymbol,
        OGRSTLineColor,
        OGRSTLabel,
        OGRSTLineWidth,
        OGRSTVectorMax
    }
}
