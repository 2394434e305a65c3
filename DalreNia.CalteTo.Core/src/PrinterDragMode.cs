/*
 * Printer element either Fixed (zero) or Draggable (one).
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable()]
    public enum PrinterDragMode
    {
        Fixed = 0,
        Draggable = 1
    }
}
