/*
 * Legend content sizing: Default (zero), Resizable or Fixed.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public enum LegendContentResizeMode
    {
        Default = 0,
        Resizable = 1,
        Fixed = 2
    }
}
