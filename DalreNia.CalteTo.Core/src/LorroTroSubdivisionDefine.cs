namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// One subdivision record of a TRE section: where its records start in the RGN data, their
    /// shape type, its centre and half extents. Centre, extents and boundaries are in 24-bit
    /// units; the record deltas are stored at the sub-file's accuracy and shifted left by
    /// ShfitBits to reach 24 bits.
    /// </summary>
    internal class LorroTroSubdivisionDefine
    {
        /// <summary>
        /// Start of the subdivision's records, counted from the start of the RGN data.
        /// </summary>
        public int RGNDataOffset { get; set; }

        /// <summary>
        /// End of the subdivision's records: the next subdivision's start, or the RGN data length
        /// for the last one.
        /// </summary>
        public int NextRGNDataOffset { get; set; }

        public byte ShapeType { get; set; }
        public int LongitudeCenter { get; set; }
        public int LatitudeCenter { get; set; }

        /// <summary>
        /// Half the width, so that the west and east boundaries are the centre minus and plus it.
        /// </summary>
        public uint Width { get; set; }

        /// <summary>
        /// Half the height, so that the south and north boundaries are the centre minus and plus it.
        /// </summary>
        public uint Height { get; set; }

        public byte ShfitBits { get; set; }

        public int WBoundary
        {
            get { return (int)(LongitudeCenter - Width); }
        }

        public int EBoundary
        {
            get { return (int)(LongitudeCenter + Width); }
        }

        public int NBoundary
        {
            get { return (int)(LatitudeCenter + Height); }
        }

        public int SBoundary
        {
            get { return (int)(LatitudeCenter - Height); }
        }

        /// <summary>
        /// True only when the range shares no area with the subdivision; touching edges are in
        /// range.
        /// </summary>
        public bool IsOutOfRange(BoundaryRange range)
        {
            return WBoundary > range.EBoundary || EBoundary < range.WBoundary ||
                SBoundary > range.NBoundary || NBoundary < range.SBoundary;
        }
    }
}
