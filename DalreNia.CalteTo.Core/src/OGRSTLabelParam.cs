/*
 * Indexes of label style parameters, numbered 0 to 19 in declared order.
 */
namespace DalreNia.CalteTo.Core
{
    internal enum OGRSTLabelParam
    {
        OGRSTLabelFontName = 0,
        OGRSTLabelSize,/* Tab taille * 10 */
        OGRSTLabelTextString,
        OGRSTLabelAngle,
        OGRSTLabelFColor,
        OGRSTLabelBColor,
        OGRSTLabelPlacement,
        OGRSTLabelAnchor,
        OGRSTLabelDx,
        OGRSTLabelDy,
        OGRSTLabelPerp,
        OGRSTLabelBold,
        OGRSTLabelItalic,
        OGRSTLabelUnderline,
        OGRSTLabelPriority,
        OGRSTLabelStrikeout,
        OGRSTLabelStretch,
        OGRSTLabelAdjHor,
        OGRSTLabelAdjVert,
        OGRSTLabelHColor,
        /// <summary>
        /// Equals 20, the number of parameters above it, so new parameters must go before it to
        /// keep that count.
        /// </summary>
        OGRSTLabelLast
    }
}
