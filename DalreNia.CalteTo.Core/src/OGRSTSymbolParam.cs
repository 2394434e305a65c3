/*
 * Indexes of symbol style parameters, numbered 0 to 10 in declared order.
 */
namespace DalreNia.CalteTo.Core
{
    internal enum OGRSTSymbolParam
    {
        OGRSTSymbolId = 0,
        OGRSTSymbolAngle,/* Tab Value */
        OGRSTSymbolColor,
        OGRSTSymbolSize,
        OGRSTSymbolDx,
        OGRSTSymbolDy,
        OGRSTSymbolStep,
        OGRSTSymbolPerp,
        OGRSTSymbolOffset,
        OGRSTSymbolPriority,
        OGRSTSymbolFontName,
        OGRSTSymbolLast,
        /// <summary>
        /// Alias with the same value, 11, as OGRSTSymbolLast, which is the parameter count.
        /// </summary>
        OGRSTSymbolMaxParam = OGRSTSymbolLast
    }
}
