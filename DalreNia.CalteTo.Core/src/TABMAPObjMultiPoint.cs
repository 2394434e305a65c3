/*
 * Reads and writes the multipoint object header, while the points stay in the coordinate blocks,
 * found through m_nCoordBlockPtr and sized by m_nCoordDataSize. The version 800 types differ here
 * only in a longer unused run, chosen by IsV800.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A multipoint object: the points are in the coordinate blocks, the object holds their count,
    /// the symbol, the label point and the MBR.
    /// </summary>
    internal class TABMAPObjMultiPoint : TABMAPObjHdrWithCoord
    {
        public int m_nNumPoints;
        public byte m_nSymbolId;
        public int m_nLabelX;
        public int m_nLabelY;

        public TABMAPObjMultiPoint()
        {
        }

        private bool IsV800()
        {
            return m_nType == TAB_GEOM_V800_MULTIPOINT || m_nType == TAB_GEOM_V800_MULTIPOINT_C;
        }

        public override int ReadObj(TABMAPObjectBlock poObjBlock)
        {
            m_nCoordBlockPtr = poObjBlock.ReadInt32();
            m_nNumPoints = poObjBlock.ReadInt32();

            // Not stored in the object: 10 points take 40 bytes when compressed and 80 otherwise.
            m_nCoordDataSize = m_nNumPoints * (IsCompressedType() ? 4 : 8);

            // 15 bytes that MapInfo leaves unused, 48 in version 800.
            poObjBlock.ReadBytes(IsV800() ? 48 : 15, null);

            // The symbol id is followed by a byte that is skipped.
            m_nSymbolId = poObjBlock.ReadByte();
            poObjBlock.ReadByte();

            // The label point comes first, then the origin and MBR; a compressed label is turned
            // from an offset into an absolute value.
            ReadLabelComprOrgAndMBR(poObjBlock, out m_nLabelX, out m_nLabelY);

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }

        public override int WriteObj(TABMAPObjectBlock poObjBlock)
        {
            WriteObjTypeAndId(poObjBlock);

            poObjBlock.WriteInt32(m_nCoordBlockPtr);
            poObjBlock.WriteInt32(m_nNumPoints);
            // Writes zeros where ReadObj skips bytes, so both sides cover the same number of
            // bytes.
            poObjBlock.WriteZeros(IsV800() ? 48 : 15);

            poObjBlock.WriteByte(m_nSymbolId);
            poObjBlock.WriteByte(0);

            WriteLabelComprOrgAndMBR(poObjBlock, m_nLabelX, m_nLabelY);

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }
    }
}
