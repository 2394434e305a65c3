/*
 * Style class ids; OGRSTCNone is zero, and the pen through vector ids follow it.
 */
namespace DalreNia.CalteTo.Core
{
    internal enum OGRSTClassId
    {
        /*
      * STYLE MANAGER CLASS:
      */
        OGRSTCNone,
        OGRSTCPen,
        OGRSTCBrush,
        OGRSTCSymbol,
        OGRSTCLabel,
        OGRSTCVector
    }
}
