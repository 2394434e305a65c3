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

            m_nCoordDataSize = m_nNumPoints * (IsCompressedType() ? 4 : 8);

            // 15 bytes that MapInfo leaves unused, 48 in version 800.
            poObjBlock.ReadBytes(IsV800() ? 48 : 15, null);

            m_nSymbolId = poObjBlock.ReadByte();
            poObjBlock.ReadByte();

            if (IsCompressedType())
            {
                m_nLabelX = poObjBlock.ReadInt16();
                m_nLabelY = poObjBlock.ReadInt16();

                m_nComprOrgX = poObjBlock.ReadInt32();
                m_nComprOrgY = poObjBlock.ReadInt32();

                m_nLabelX += m_nComprOrgX;
                m_nLabelY += m_nComprOrgY;

                m_nMinX = m_nComprOrgX + poObjBlock.ReadInt16();
                m_nMinY = m_nComprOrgY + poObjBlock.ReadInt16();
                m_nMaxX = m_nComprOrgX + poObjBlock.ReadInt16();
                m_nMaxY = m_nComprOrgY + poObjBlock.ReadInt16();
            }
            else
            {
                m_nLabelX = poObjBlock.ReadInt32();
                m_nLabelY = poObjBlock.ReadInt32();

                m_nMinX = poObjBlock.ReadInt32();
                m_nMinY = poObjBlock.ReadInt32();
                m_nMaxX = poObjBlock.ReadInt32();
                m_nMaxY = poObjBlock.ReadInt32();

                m_nComprOrgX = (int)(((long)m_nMinX + m_nMaxX) / 2);
                m_nComprOrgY = (int)(((long)m_nMinY + m_nMaxY) / 2);
            }

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }

        public override int WriteObj(TABMAPObjectBlock poObjBlock)
        {
            WriteObjTypeAndId(poObjBlock);

            poObjBlock.WriteInt32(m_nCoordBlockPtr);
            poObjBlock.WriteInt32(m_nNumPoints);
            poObjBlock.WriteZeros(IsV800() ? 48 : 15);

            poObjBlock.WriteByte(m_nSymbolId);
            poObjBlock.WriteByte(0);

            if (IsCompressedType())
            {
                poObjBlock.WriteInt16((short)(m_nLabelX - m_nComprOrgX));
                poObjBlock.WriteInt16((short)(m_nLabelY - m_nComprOrgY));
                poObjBlock.WriteInt32(m_nComprOrgX);
                poObjBlock.WriteInt32(m_nComprOrgY);

                poObjBlock.WriteInt16((short)(m_nMinX - m_nComprOrgX));
                poObjBlock.WriteInt16((short)(m_nMinY - m_nComprOrgY));
                poObjBlock.WriteInt16((short)(m_nMaxX - m_nComprOrgX));
                poObjBlock.WriteInt16((short)(m_nMaxY - m_nComprOrgY));
            }
            else
            {
                poObjBlock.WriteInt32(m_nLabelX);
                poObjBlock.WriteInt32(m_nLabelY);

                poObjBlock.WriteInt32(m_nMinX);
                poObjBlock.WriteInt32(m_nMinY);
                poObjBlock.WriteInt32(m_nMaxX);
                poObjBlock.WriteInt32(m_nMaxY);
            }

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }
    }
}
