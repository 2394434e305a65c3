/*
 * Holds shape lists, a center and edge coordinates, and tests the edges against a range.
 */
using System;
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    internal class LorroTroSubdivision
    {
        public List<LorroTroShape> Points { get; set; }
        public List<LorroTroShape> Polylines { get; set; }
        public List<LorroTroShape> Polygons { get; set; }
        public Int32 LongitudeCenter { get; set; }
        public Int32 LatitudeCenter { get; set; }
        public Int32 EBoundary { get; set; }
        public Int32 WBoundary { get; set; }
        public Int32 NBoundary { get; set; }
        public Int32 SBoundary { get; set; }

        /// <summary>
        /// Returns true only when the boxes are fully apart. Equal edges count as overlapping, so
        /// EBoundary 100 against a range WBoundary of 100 stays in range.
        /// </summary>
        public bool IsOutOfRange(BoundaryRange range)
        {
            if (WBoundary > range.EBoundary || EBoundary < range.WBoundary ||
                SBoundary > range.NBoundary || NBoundary < range.SBoundary)
            {
                return true;
            }

            return false;
        }
    }
}
