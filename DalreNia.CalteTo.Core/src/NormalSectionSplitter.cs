/*
 * Splits an ordinary section into four quarters with plain midpoint cuts. It ignores the split
 * mode and the section flag, so its result never holds lots or quarter-quarters.
 */
namespace DalreNia.CalteTo.Core
{
    internal class NormalSectionSplitter : SectionSplitter
    {
        protected override JeffersonianSplitPolygonResult SplitCore(Feature section, GeographyUnit unit, int cornerPointTolerancePercentage, JeffersonianSplitMode splitMode, bool isSection)
        {
            JeffersonianSplitPolygonResult result = SectionSplitter.SplitIntoQuaters(section, unit, cornerPointTolerancePercentage);
            return result;
        }
    }
}
