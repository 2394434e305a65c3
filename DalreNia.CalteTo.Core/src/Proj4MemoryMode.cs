/*
 * Proj4 memory handling: Default at zero, then Managed and Unmanaged.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable()]
    public enum Proj4MemoryMode
    {
        Default = 0,
        Managed = 1,
        Unmanaged = 2
    }
}
