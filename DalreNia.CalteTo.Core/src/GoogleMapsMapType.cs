/*
 * Five Google Maps map styles, numbered 0 to 4 in declared order, so reordering changes their
 * values.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public enum GoogleMapsMapType
    {
        RoadMap,
        Mobile,
        Satellite,
        Terrain,
        Hybrid
    }
}
