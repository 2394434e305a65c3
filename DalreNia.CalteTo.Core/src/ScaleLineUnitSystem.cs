/*
 * Unit pairings for a scale line: Default at zero, then three named pairings of metric, nautical
 * and imperial.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable()]
    public enum ScaleLineUnitSystem
    {
        Default = 0,
        MetricAndNauticalMile = 1,
        NauticalMileAndImperial = 2,
        ImperialAndMetric = 3
    }
}
