/*
 * Eight point shapes numbered 0 to 7, with Circle at zero. Diamond2 and Star2 are separate
 * members.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable()]
    public enum PointSymbolType
    {
        Circle = 0,
        Square = 1,
        Triangle = 2,
        Cross = 3,
        Diamond = 4,
        Diamond2 = 5,
        Star = 6,
        Star2 = 7,
    }
}
