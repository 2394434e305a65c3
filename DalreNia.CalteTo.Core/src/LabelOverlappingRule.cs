/*
 * Whether labels may overlap; NoOverlapping is zero, the unassigned value.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public enum LabelOverlappingRule
    {
        NoOverlapping = 0,
        AllowOverlapping = 1
    }
}
