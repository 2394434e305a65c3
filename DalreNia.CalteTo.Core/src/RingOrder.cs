/*
 * Ring winding direction; Unknown is zero, so an unassigned value reads as Unknown.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public enum RingOrder
    {
        Unknown = 0,
        Clockwise = 1,
        Counterclockwise = 2,
    }
}
