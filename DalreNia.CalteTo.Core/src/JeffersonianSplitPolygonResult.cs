/*
 * Holds what a section split produces. The four named quarters stay null until a splitter assigns
 * them. The three lists gather every quarter, quarter-quarter and lot piece as FillResult or
 * SplitIntoQuaters adds them.
 */
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    internal partial class JeffersonianSplitPolygonResult
    {
        public Collection<PolygonShape> Lots { get; internal set; }
        public Collection<PolygonShape> QuarterQuarters { get; internal set; }
        public Collection<PolygonShape> Quarters { get; internal set; }
        public PolygonShape SoutheastQuarter { get; set; }
        public PolygonShape SouthwestQuarter { get; set; }
        public PolygonShape NortheastQuarter { get; set; }
        public PolygonShape NorthwestQuarter { get; set; }

        /// <summary>
        /// The three lists are created here so that the splitters can add to them without checking
        /// for null.
        /// </summary>
        public JeffersonianSplitPolygonResult()
        {
            this.Lots = new Collection<PolygonShape>();
            this.QuarterQuarters = new Collection<PolygonShape>();
            this.Quarters = new Collection<PolygonShape>();
        }
    }
}
