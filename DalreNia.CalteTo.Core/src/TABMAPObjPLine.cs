/*
 * Reads and writes the .MAP record of a polyline, multi-polyline or region, which sits in the
 * object block while its vertices sit in coordinate blocks. The record layout depends on m_nType.
 * A simple PLINE stores no section count, V800 types store a 4 byte count followed by 33 skipped
 * bytes, and the other types store a 2 byte count. Only region types add a brush byte. WriteObj
 * puts the type and id first and then writes the same fields in the order ReadObj reads them.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A polyline, multiple polyline or region object. The coordinates, after one section header
    /// per part, are in the coordinate blocks; the object holds the label point, the MBR and the
    /// pen (and brush for regions). Compressed values are 16 bit offsets from m_nComprOrgX/Y.
    /// </summary>
    internal class TABMAPObjPLine : TABMAPObjHdrWithCoord
    {
        /// <summary>
        /// Fixed at 1 for a simple PLINE; for other types it is read from the record and later
        /// sizes the section header array.
        /// </summary>
        public int m_numLineSections;
        public int m_nLabelX;
        public int m_nLabelY;
        /// <summary>
        /// Stored in the top bit of the coordinate data size, not in a field of its own.
        /// </summary>
        public bool m_bSmooth;
        public byte m_nPenId;
        /// <summary>
        /// Stays 0 for non-region types, whose records have no brush byte.
        /// </summary>
        public byte m_nBrushId;

        public TABMAPObjPLine()
        {
        }

        private bool IsRegion()
        {
            return m_nType == TAB_GEOM_REGION || m_nType == TAB_GEOM_REGION_C ||
                   m_nType == TAB_GEOM_V450_REGION || m_nType == TAB_GEOM_V450_REGION_C ||
                   m_nType == TAB_GEOM_V800_REGION || m_nType == TAB_GEOM_V800_REGION_C;
        }

        /// <summary>
        /// Only these types use the 4 byte section count and the 33 byte gap.
        /// </summary>
        private bool IsV800()
        {
            return m_nType == TAB_GEOM_V800_REGION || m_nType == TAB_GEOM_V800_REGION_C ||
                   m_nType == TAB_GEOM_V800_MULTIPLINE || m_nType == TAB_GEOM_V800_MULTIPLINE_C;
        }

        public override int ReadObj(TABMAPObjectBlock poObjBlock)
        {
            m_nCoordBlockPtr = poObjBlock.ReadInt32();
            m_nCoordDataSize = poObjBlock.ReadInt32();

            // The top bit of the data size is the smooth flag.
            m_bSmooth = (m_nCoordDataSize & unchecked((int)0x80000000)) != 0;
            // Clearing the top bit leaves the byte count. For example, a stored 0x80000040 gives
            // m_bSmooth true and a size of 64.
            m_nCoordDataSize &= 0x7FFFFFFF;

            if (m_nType == TAB_GEOM_PLINE_C || m_nType == TAB_GEOM_PLINE)
            {
                m_numLineSections = 1;
            }
            else if (IsV800())
            {
                m_numLineSections = poObjBlock.ReadInt32();
                // 33 bytes that MapInfo leaves unused.
                poObjBlock.ReadBytes(33, null);
            }
            else
            {
                m_numLineSections = poObjBlock.ReadInt16();
            }

            // A negative count is rejected here, before it can size any array.
            if (m_numLineSections < 0)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Invalid numLineSections");
                return -1;
            }

            ReadLabelComprOrgAndMBR(poObjBlock, out m_nLabelX, out m_nLabelY);

            m_nPenId = poObjBlock.ReadByte();
            // The brush byte is read only for region types, keeping the read in step with
            // WriteObj.
            m_nBrushId = IsRegion() ? poObjBlock.ReadByte() : (byte)0;

            // The reads return no status, so the result comes from the CPL error state: -1 when
            // the last recorded error is a failure.
            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }

        public override int WriteObj(TABMAPObjectBlock poObjBlock)
        {
            WriteObjTypeAndId(poObjBlock);

            poObjBlock.WriteInt32(m_nCoordBlockPtr);
            // Puts the smooth flag back into the top bit of the size, undoing the mask applied in
            // ReadObj.
            poObjBlock.WriteInt32(m_bSmooth ? (m_nCoordDataSize | unchecked((int)0x80000000)) : m_nCoordDataSize);

            if (IsV800())
            {
                poObjBlock.WriteInt32(m_numLineSections);
                poObjBlock.WriteZeros(33);
            }
            else if (m_nType != TAB_GEOM_PLINE_C && m_nType != TAB_GEOM_PLINE)
            {
                // Multi types other than V800 keep only 2 bytes for the count.
                poObjBlock.WriteInt16((short)m_numLineSections);
            }

            WriteLabelComprOrgAndMBR(poObjBlock, m_nLabelX, m_nLabelY);

            poObjBlock.WriteByte(m_nPenId);
            if (IsRegion())
                poObjBlock.WriteByte(m_nBrushId);

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }
    }
}
