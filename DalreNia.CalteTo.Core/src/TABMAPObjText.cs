/*
 * Reads and writes the .MAP record of a text object, whose string is stored in the coordinate
 * blocks. The fields come in one fixed order: string pointer and length, justification, angle,
 * font style, foreground and background RGB, label line end, height, font index, MBR and pen
 * index. WriteObj writes the type and id first and then exactly this sequence. The coordinate
 * fields and the height shrink to 16 bits for compressed types.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A text object. The string is in the coordinate blocks (m_nCoordBlockPtr, m_nCoordDataSize
    /// bytes); the object holds the justification word, the angle in tenths of a degree, the font
    /// style and colours, the label line end, the height, the font and pen and the MBR of the text.
    /// </summary>
    internal class TABMAPObjText : TABMAPObjHdrWithCoord
    {
        public short m_nTextAlignment;
        public short m_nAngle;
        public short m_nFontStyle;
        public byte m_nFGColorR;
        public byte m_nFGColorG;
        public byte m_nFGColorB;
        public byte m_nBGColorR;
        public byte m_nBGColorG;
        public byte m_nBGColorB;
        public int m_nLineEndX;
        public int m_nLineEndY;
        public int m_nHeight;
        public byte m_nFontId;
        public byte m_nPenId;

        public override int ReadObj(TABMAPObjectBlock poObjBlock)
        {
            m_nCoordBlockPtr = poObjBlock.ReadInt32();
            // The string length takes only 2 bytes here, while polyline records use a 4 byte data
            // size.
            m_nCoordDataSize = poObjBlock.ReadInt16();
            m_nTextAlignment = poObjBlock.ReadInt16();
            m_nAngle = poObjBlock.ReadInt16();
            m_nFontStyle = poObjBlock.ReadInt16();

            // Each colour is three single bytes in R, G, B order, with the foreground before the
            // background.
            m_nFGColorR = poObjBlock.ReadByte();
            m_nFGColorG = poObjBlock.ReadByte();
            m_nFGColorB = poObjBlock.ReadByte();
            m_nBGColorR = poObjBlock.ReadByte();
            m_nBGColorG = poObjBlock.ReadByte();
            m_nBGColorB = poObjBlock.ReadByte();

            // The end of the label line is a coordinate, so it follows the block's compression
            // rule.
            poObjBlock.ReadIntCoord(IsCompressedType(), ref m_nLineEndX, ref m_nLineEndY);

            // The height is 2 bytes when compressed and 4 otherwise, but unlike a coordinate it is
            // not an offset from the block centre.
            if (IsCompressedType())
                m_nHeight = poObjBlock.ReadInt16();
            else
                m_nHeight = poObjBlock.ReadInt32();

            m_nFontId = poObjBlock.ReadByte();

            // In this record the MBR comes after the font byte instead of near the start.
            poObjBlock.ReadIntCoord(IsCompressedType(), ref m_nMinX, ref m_nMinY);
            poObjBlock.ReadIntCoord(IsCompressedType(), ref m_nMaxX, ref m_nMaxY);

            m_nPenId = poObjBlock.ReadByte();

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }

        public override int WriteObj(TABMAPObjectBlock poObjBlock)
        {
            WriteObjTypeAndId(poObjBlock);

            poObjBlock.WriteInt32(m_nCoordBlockPtr);
            // The length is narrowed to 16 bits to match the 2 byte read.
            poObjBlock.WriteInt16((short)m_nCoordDataSize);
            poObjBlock.WriteInt16(m_nTextAlignment);
            poObjBlock.WriteInt16(m_nAngle);
            poObjBlock.WriteInt16(m_nFontStyle);

            poObjBlock.WriteByte(m_nFGColorR);
            poObjBlock.WriteByte(m_nFGColorG);
            poObjBlock.WriteByte(m_nFGColorB);
            poObjBlock.WriteByte(m_nBGColorR);
            poObjBlock.WriteByte(m_nBGColorG);
            poObjBlock.WriteByte(m_nBGColorB);

            poObjBlock.WriteIntCoord(m_nLineEndX, m_nLineEndY, IsCompressedType());

            if (IsCompressedType())
                poObjBlock.WriteInt16((short)m_nHeight);
            else
                poObjBlock.WriteInt32(m_nHeight);

            poObjBlock.WriteByte(m_nFontId);

            // The corners are sorted on write, so they read back as min then max.
            poObjBlock.WriteIntMBRCoord(m_nMinX, m_nMinY, m_nMaxX, m_nMaxY, IsCompressedType());

            poObjBlock.WriteByte(m_nPenId);

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }
    }
}
