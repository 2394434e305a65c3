namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A query box in the stored 24-bit units of a LorroTro file.
    /// </summary>
    internal class BoundaryRange
    {
        public int WBoundary { get; set; }
        public int EBoundary { get; set; }
        public int NBoundary { get; set; }
        public int SBoundary { get; set; }
    }
}
