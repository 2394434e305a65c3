/*
 * Includes or excludes default values. Numbering starts at 1, so zero matches neither member.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public enum GeoObjectModelerDefaultValueMode
    {
        IncludeDefaultValues = 1,
        ExcludeDefaultValues = 2
    }
}
