/*
 * Reads and writes the fixed header of a collection object; the data of its three parts lie in the
 * coordinate blocks, starting at m_nCoordBlockPtr. ReadObj and WriteObj handle the same fields in
 * the same order and must stay in step. The version taken from the geometry type picks 16 or 32
 * bit section counts. It also decides whether 2 bytes per section are taken off the region and
 * polyline sizes on read and added back on write.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A collection object: a region, a polyline and a multipoint part whose data follow each
    /// other in the coordinate blocks. Before version 800 MapInfo counts 2 more bytes per section
    /// header in the region and polyline sizes than it stores; the sizes kept here are the real
    /// ones.
    /// </summary>
    internal class TABMAPObjCollection : TABMAPObjHdrWithCoord
    {
        public int m_nNumMultiPoints;
        public int m_nRegionDataSize;
        public int m_nPolylineDataSize;
        /// <summary>
        /// Not stored in the file; ReadObj derives it from the point count.
        /// </summary>
        public int m_nMPointDataSize;
        public int m_nNumRegSections;
        public int m_nNumPLineSections;
        public byte m_nMultiPointSymbolId;
        public byte m_nRegionPenId;
        public byte m_nRegionBrushId;
        public byte m_nPolylinePenId;

        public TABMAPObjCollection()
        {
        }

        public override int ReadObj(TABMAPObjectBlock poObjBlock)
        {
            int nVersion = TAB_GEOM_GET_VERSION(m_nType);

            // Zeroes the MBR first; ReadComprOrgAndMBR at the end overwrites it.
            SetMBR(0, 0, 0, 0);

            m_nCoordBlockPtr = poObjBlock.ReadInt32();
            m_nNumMultiPoints = poObjBlock.ReadInt32();
            m_nRegionDataSize = poObjBlock.ReadInt32();
            m_nPolylineDataSize = poObjBlock.ReadInt32();

            // Before version 800 the two section counts are 16 bit each; from version 800 on they
            // are 32 bit.
            if (nVersion < 800)
            {
                m_nNumRegSections = poObjBlock.ReadInt16();
                m_nNumPLineSections = poObjBlock.ReadInt16();
            }
            else
            {
                m_nNumRegSections = poObjBlock.ReadInt32();
                m_nNumPLineSections = poObjBlock.ReadInt32();
            }

            // Each point takes 4 bytes when compressed (two 16 bit offsets) and 8 otherwise, so 10
            // points give 40 or 80 bytes.
            m_nMPointDataSize = m_nNumMultiPoints * (IsCompressedType() ? 4 : 8);

            if (nVersion < 800)
            {
                // For example, a region size of 100 with 3 sections becomes 94; a size of 0 means
                // no region and is not adjusted.
                if (m_nRegionDataSize > 0)
                    m_nRegionDataSize -= 2 * m_nNumRegSections;
                if (m_nPolylineDataSize > 0)
                    m_nPolylineDataSize -= 2 * m_nNumPLineSections;
            }

            // Each style id except the last is followed by one byte that is read and dropped.
            m_nMultiPointSymbolId = poObjBlock.ReadByte();
            poObjBlock.ReadByte();
            m_nRegionPenId = poObjBlock.ReadByte();
            poObjBlock.ReadByte();
            m_nRegionBrushId = poObjBlock.ReadByte();
            poObjBlock.ReadByte();
            m_nPolylinePenId = poObjBlock.ReadByte();

            // The origin and MBR come last, in the compressed or plain layout of the type.
            ReadComprOrgAndMBR(poObjBlock);

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }

        public override int WriteObj(TABMAPObjectBlock poObjBlock)
        {
            int nVersion = TAB_GEOM_GET_VERSION(m_nType);

            WriteObjTypeAndId(poObjBlock);

            // Local copies are adjusted so the in-memory sizes stay the real ones after a write;
            // 94 bytes with 3 sections is written as 100, which undoes the read.
            int nRegionDataSizeMI = m_nRegionDataSize;
            int nPolylineDataSizeMI = m_nPolylineDataSize;
            if (nVersion < 800)
            {
                if (m_nRegionDataSize > 0)
                    nRegionDataSizeMI += 2 * m_nNumRegSections;
                if (m_nPolylineDataSize > 0)
                    nPolylineDataSizeMI += 2 * m_nNumPLineSections;
            }

            poObjBlock.WriteInt32(m_nCoordBlockPtr);
            poObjBlock.WriteInt32(m_nNumMultiPoints);
            poObjBlock.WriteInt32(nRegionDataSizeMI);
            poObjBlock.WriteInt32(nPolylineDataSizeMI);

            if (nVersion < 800)
            {
                poObjBlock.WriteInt16((short)m_nNumRegSections);
                poObjBlock.WriteInt16((short)m_nNumPLineSections);
            }
            else
            {
                poObjBlock.WriteInt32(m_nNumRegSections);
                poObjBlock.WriteInt32(m_nNumPLineSections);
            }

            // The zero bytes fill the gaps that ReadObj skips, keeping the two layouts aligned.
            poObjBlock.WriteByte(m_nMultiPointSymbolId);
            poObjBlock.WriteByte(0);
            poObjBlock.WriteByte(m_nRegionPenId);
            poObjBlock.WriteByte(0);
            poObjBlock.WriteByte(m_nRegionBrushId);
            poObjBlock.WriteByte(0);
            poObjBlock.WriteByte(m_nPolylinePenId);

            WriteComprOrgAndMBR(poObjBlock);

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }
    }
}
