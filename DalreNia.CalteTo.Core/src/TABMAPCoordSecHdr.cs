namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The header of one part (section) of a polyline or region in the coordinate blocks: its
    /// vertex count, its number of holes, its MBR and where its vertices start, as a byte offset
    /// from the start of the object data and as a vertex index. It is a struct so that arrays of
    /// headers can be filled in place.
    /// </summary>
    internal struct TABMAPCoordSecHdr
    {
        public int numVertices;
        public int numHoles;
        public int nXMin;
        public int nYMin;
        public int nXMax;
        public int nYMax;
        public int nDataOffset;
        public int nVertexOffset;
    }
}
