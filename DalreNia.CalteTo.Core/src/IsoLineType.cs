/*
 * Output as lines only, or with closed lines returned as polygons.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public enum IsoLineType
    {
        LinesOnly,
        ClosedLinesAsPolygons
    }
}
