/*
 * Legend image placement: Default at zero, or justified left or right.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public enum LegendImageJustificationMode
    {
        Default = 0,
        JustifyImageLeft = 1,
        JustifyImageRight = 2
    }
}
