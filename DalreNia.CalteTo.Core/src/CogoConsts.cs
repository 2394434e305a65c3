/*
 * Shared constants for coordinate geometry: Earth radius, angle conversion factors and a default
 * backsight.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    static class CogoConsts
    {
        public static readonly double EarthRadius = 6371; // in KM
        /// <summary>
        /// Multiplying radians by this gives degrees, so Math.PI yields 180.
        /// </summary>
        public static readonly double DegreeFactor = 180 / Math.PI;
        public static readonly double RadiantFactor = Math.PI / 180;
        public static readonly double DefaultStartingBacksight = 180.0;
    }
}
