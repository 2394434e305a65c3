namespace DalreNia.CalteTo.Core
{
    internal enum OGRSTBrushParam
    {
        /// <summary>
        /// OGRSTBrushFColor sits at 0 and the rest count up by one.
        /// </summary>
        OGRSTBrushFColor = 0,/* MIF Value */
        OGRSTBrushBColor,/* MIF Value */
        OGRSTBrushId,/* Tab Value */
        OGRSTBrushAngle,/* MIF Value */
        OGRSTBrushSize,/* MIF Value */
        OGRSTBrushDx,    /* Tab Value */
        OGRSTBrushDy,/* Tab Value */
        OGRSTBrushPriority,/* MIF Value */
        /// <summary>
        /// OGRSTBrushLast equals 8, one past the final parameter; add new parameters before it.
        /// </summary>
        OGRSTBrushLast
    }
}
