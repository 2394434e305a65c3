/*
 * Holds the pieces of a polygon split: four single quarter polygons named by compass corner, plus
 * collections of lots, quarters and quarter-quarters. The constructor creates the three
 * collections and they have no setters, so they are never null and code fills them with Add. The
 * four corner properties stay null until they are assigned.
 */
using System.Collections.ObjectModel;


namespace DalreNia.CalteTo.Core
{
    internal partial class JeffersonianSplitPolygonResult
    {
        private PolygonShape southeastQuarter;
        private PolygonShape northeastQuarter;
        private PolygonShape southwestQuarter;
        private PolygonShape northwestQuarter;
        private Collection<PolygonShape> lots;
        private Collection<PolygonShape> quarters;
        private Collection<PolygonShape> quarterQuarters;
        
        /// <summary>
        /// All three collections start empty, so callers can add to them or enumerate them without
        /// null checks.
        /// </summary>
        public JeffersonianSplitPolygonResult()
        {
            quarters = new Collection<PolygonShape>();
            quarterQuarters = new Collection<PolygonShape>();
            lots = new Collection<PolygonShape>();
        }

        /// <summary>
        /// This property and the three corner properties after it return null when no polygon has
        /// been assigned.
        /// </summary>
        public PolygonShape SoutheastQuarter
        {
            get
            {
                return southeastQuarter;
            }
            set
            {
                southeastQuarter = value;
            }
        }

        public PolygonShape NortheastQuarter
        {
            get
            {
                return northeastQuarter;
            }
            set
            {
                northeastQuarter = value;
            }
        }

        public PolygonShape SouthwestQuarter
        {
            get
            {
                return southwestQuarter;
            }
            set
            {
                southwestQuarter = value;
            }
        }

        public PolygonShape NorthwestQuarter
        {
            get
            {
                return northwestQuarter;
            }
            set
            {
                northwestQuarter = value;
            }
        }

        /// <summary>
        /// Lots, Quarters and QuarterQuarters are read-only references, so their contents are
        /// changed through the returned collections.
        /// </summary>
        public Collection<PolygonShape> Lots
        {
            get 
            {
                return lots;
            }
        }

        public Collection<PolygonShape> Quarters
        {
            get
            {
                return quarters;
            }
        }

        public Collection<PolygonShape> QuarterQuarters
        {
            get
            {
                return quarterQuarters;
            }
        }
    }
}
