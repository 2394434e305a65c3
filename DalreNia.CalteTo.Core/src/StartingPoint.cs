/*
 * Start from the FirstPoint (zero) or the LastPoint.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable()]
    public enum StartingPoint
    {
        FirstPoint = 0,
        LastPoint = 1,
    }
}
