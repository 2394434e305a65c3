/*
 * Reads and writes the .MAP record of rectangles, rounded rectangles and ellipses, whose whole
 * geometry is their MBR. Only rounded rectangles store a corner width and height, placed before
 * the MBR, using 2 bytes each for compressed types and 4 otherwise. All three kinds end with the
 * pen and brush index bytes.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A rectangle, rounded rectangle or ellipse object: its MBR, the corner size of a rounded
    /// rectangle, and its pen and brush.
    /// </summary>
    internal class TABMAPObjRectEllipse : TABMAPObjHdr
    {
        public int m_nCornerWidth;
        public int m_nCornerHeight;
        public byte m_nPenId;
        public byte m_nBrushId;

        public TABMAPObjRectEllipse()
        {
        }

        private bool IsRoundRect()
        {
            return m_nType == TAB_GEOM_ROUNDRECT || m_nType == TAB_GEOM_ROUNDRECT_C;
        }

        public override int ReadObj(TABMAPObjectBlock poObjBlock)
        {
            // The corner fields are read only for rounded rectangles; reading them for another
            // type would shift every later field by 4 or 8 bytes.
            if (IsRoundRect())
            {
                if (IsCompressedType())
                {
                    m_nCornerWidth = poObjBlock.ReadInt16();
                    m_nCornerHeight = poObjBlock.ReadInt16();
                }
                else
                {
                    m_nCornerWidth = poObjBlock.ReadInt32();
                    m_nCornerHeight = poObjBlock.ReadInt32();
                }
            }

            // The MBR is read as two corners; for compressed types each corner is an offset from
            // the object block centre.
            poObjBlock.ReadIntCoord(IsCompressedType(), ref m_nMinX, ref m_nMinY);
            poObjBlock.ReadIntCoord(IsCompressedType(), ref m_nMaxX, ref m_nMaxY);

            m_nPenId = poObjBlock.ReadByte();
            m_nBrushId = poObjBlock.ReadByte();

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }

        public override int WriteObj(TABMAPObjectBlock poObjBlock)
        {
            WriteObjTypeAndId(poObjBlock);

            if (IsRoundRect())
            {
                if (IsCompressedType())
                {
                    poObjBlock.WriteInt16((short)m_nCornerWidth);
                    poObjBlock.WriteInt16((short)m_nCornerHeight);
                }
                else
                {
                    poObjBlock.WriteInt32(m_nCornerWidth);
                    poObjBlock.WriteInt32(m_nCornerHeight);
                }
            }

            // WriteIntMBRCoord writes the smaller values first, so the two corners read back as
            // min then max even if they were held swapped.
            poObjBlock.WriteIntMBRCoord(m_nMinX, m_nMinY, m_nMaxX, m_nMaxY, IsCompressedType());

            poObjBlock.WriteByte(m_nPenId);
            poObjBlock.WriteByte(m_nBrushId);

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }
    }
}
