/*
 * Whether the brush or the pen draws first; BrushFirst is zero.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable()]
    public enum PenBrushDrawingOrder
    {
        BrushFirst = 0,
        PenFirst = 1
    }
}
