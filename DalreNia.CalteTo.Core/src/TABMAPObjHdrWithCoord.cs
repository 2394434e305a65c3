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

        /// <summary>
        /// Reads the label point that comes before the origin and MBR (ReadComprOrgAndMBR); a
        /// compressed label is a 16 bit offset from the origin.
        /// </summary>
        protected void ReadLabelComprOrgAndMBR(TABMAPObjectBlock poObjBlock, out int nLabelX, out int nLabelY)
        {
            if (IsCompressedType())
            {
                nLabelX = poObjBlock.ReadInt16();
                nLabelY = poObjBlock.ReadInt16();
                ReadComprOrgAndMBR(poObjBlock);
                nLabelX += m_nComprOrgX;
                nLabelY += m_nComprOrgY;
            }
            else
            {
                nLabelX = poObjBlock.ReadInt32();
                nLabelY = poObjBlock.ReadInt32();
                ReadComprOrgAndMBR(poObjBlock);
            }
        }

        /// <summary>
        /// Reads the MBR: in a compressed object the origin comes first and the MBR is 16 bit
        /// offsets from it; otherwise the MBR is 32 bit values and its centre is the origin.
        /// </summary>
        protected void ReadComprOrgAndMBR(TABMAPObjectBlock poObjBlock)
        {
            if (IsCompressedType())
            {
                m_nComprOrgX = poObjBlock.ReadInt32();
                m_nComprOrgY = poObjBlock.ReadInt32();

                m_nMinX = m_nComprOrgX + poObjBlock.ReadInt16();
                m_nMinY = m_nComprOrgY + poObjBlock.ReadInt16();
                m_nMaxX = m_nComprOrgX + poObjBlock.ReadInt16();
                m_nMaxY = m_nComprOrgY + poObjBlock.ReadInt16();
            }
            else
            {
                m_nMinX = poObjBlock.ReadInt32();
                m_nMinY = poObjBlock.ReadInt32();
                m_nMaxX = poObjBlock.ReadInt32();
                m_nMaxY = poObjBlock.ReadInt32();

                m_nComprOrgX = (int)(((long)m_nMinX + m_nMaxX) / 2);
                m_nComprOrgY = (int)(((long)m_nMinY + m_nMaxY) / 2);
            }
        }

        protected void WriteLabelComprOrgAndMBR(TABMAPObjectBlock poObjBlock, int nLabelX, int nLabelY)
        {
            if (IsCompressedType())
            {
                poObjBlock.WriteInt16((short)(nLabelX - m_nComprOrgX));
                poObjBlock.WriteInt16((short)(nLabelY - m_nComprOrgY));
            }
            else
            {
                poObjBlock.WriteInt32(nLabelX);
                poObjBlock.WriteInt32(nLabelY);
            }
            WriteComprOrgAndMBR(poObjBlock);
        }

        protected void WriteComprOrgAndMBR(TABMAPObjectBlock poObjBlock)
        {
            if (IsCompressedType())
            {
                poObjBlock.WriteInt32(m_nComprOrgX);
                poObjBlock.WriteInt32(m_nComprOrgY);

                poObjBlock.WriteInt16((short)(m_nMinX - m_nComprOrgX));
                poObjBlock.WriteInt16((short)(m_nMinY - m_nComprOrgY));
                poObjBlock.WriteInt16((short)(m_nMaxX - m_nComprOrgX));
                poObjBlock.WriteInt16((short)(m_nMaxY - m_nComprOrgY));
            }
            else
            {
                poObjBlock.WriteInt32(m_nMinX);
                poObjBlock.WriteInt32(m_nMinY);
                poObjBlock.WriteInt32(m_nMaxX);
                poObjBlock.WriteInt32(m_nMaxY);
            }
        }
    }
}
