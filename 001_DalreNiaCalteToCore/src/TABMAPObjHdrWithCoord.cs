namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The header of an object whose coordinates (or text) sit in the coordinate blocks: where
    /// they start and how many bytes they take.
    /// </summary>
    internal class TABMAPObjHdrWithCoord : TABMAPObjHdr
    {
        public int m_nCoordBlockPtr;
        public int m_nCoordDataSize;

        // Compressed coordinates of the object are relative to this origin.
        public int m_nComprOrgX;
        public int m_nComprOrgY;
    }
}
