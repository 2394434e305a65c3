/*
 * Printing length units. Values aren't ordered by size: Meter, 2, sits between Inch and
 * Centimeter.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable()]
    public enum PrintingUnit
    {
        Millimeter = 0,
        Inch = 1,
        Meter = 2,
        Centimeter = 3,
        Point = 4,
    }
}
