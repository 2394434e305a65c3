namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// MapInfo distance unit codes, as the .MAP header and the CoordSys clause store them.
    /// </summary>
    internal enum TABUnits
    {
        TABU_METER = 7
    }
}
