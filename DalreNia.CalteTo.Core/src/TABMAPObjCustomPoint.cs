namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Class to hold a section of a TAB_GEOM_CUSTOM_POINT_C mapinfo object
    /// </summary>
    internal class TABMAPObjCustomPoint : TABMAPObjPoint
    {
        public byte m_nUnknown_;
        public byte m_nCustomStyle;
        public byte m_nFontId;

        public TABMAPObjCustomPoint()
            : base()
        {
        }

        /// <summary>
        /// Field order must match ReadObj byte for byte: type and id, unknown byte, style,
        /// coordinate, symbol id, font id.
        /// </summary>
        public override int WriteObj(TABMAPObjectBlock poObjBlock)
        {
            WriteObjTypeAndId(poObjBlock);

            poObjBlock.WriteByte(m_nUnknown_);
            poObjBlock.WriteByte(m_nCustomStyle);
            poObjBlock.WriteIntCoord(m_nX, m_nY, IsCompressedType());
            poObjBlock.WriteByte(m_nSymbolId);
            poObjBlock.WriteByte(m_nFontId);

            if (CPLErrorClass.CPLGetLastErrorNo() != 0)
                return -1;          /* Problem in Write*() functions. */


            return 0;
        }

        public override int ReadObj( TABMAPObjectBlock poObjBlock)
        {
            
            // The coordinate is read in compressed or full form depending on the object type, as
            // it was written.
            m_nUnknown_ = poObjBlock.ReadByte();
            m_nCustomStyle = poObjBlock.ReadByte();
            poObjBlock.ReadIntCoord(IsCompressedType(), ref m_nX,ref m_nY);
            m_nSymbolId = poObjBlock.ReadByte();
            m_nFontId = poObjBlock.ReadByte();


            /*-------------------------------------------------------------
             * Finished reading the data.  Let's update the Geometry MBR
             * using a private member to avoid changing the buffer.
             *-------------------------------------------------------------*/
            SetMBR(m_nX, m_nY, m_nX, m_nY);

            if (CPLErrorClass.CPLGetLastErrorNo() != 0)
                return -1;          /* Problem in Read*() functions. */

            return 0;
        }
    }

}
