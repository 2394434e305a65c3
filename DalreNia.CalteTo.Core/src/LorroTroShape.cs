using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// One point, line or area record read from a subdivision: its vertices as deltas in 24-bit
    /// units (the first from the subdivision centre, each next from the one before), the offset of
    /// its label in the label section, and the label once it is decoded.
    /// </summary>
    internal class LorroTroShape
    {
        public int LabelOffset { get; set; }
        public List<EachPoint> Points { get; set; }
        public string Text { get; set; }
    }
}
