/*
 * Flags for fields, properties, or both: Fields | Properties equals 3.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable()]
    [Flags]
    public enum GeoObjectModelerMemberTypes
    {
        Fields = 1,
        Properties = 2
    }
}
