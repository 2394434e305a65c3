using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The pair of units a scale bar measures in: feet and miles, meters and kilometers, or meters
    /// and nautical miles. Imperial is 0, so an unset scale bar measures in feet and miles.
    /// </summary>
    [Serializable]
    public enum UnitSystem
    {
        Imperial = 0,
        Metric = 1,
        NauticalMile = 2
    }
}
