/*
 * Reads and writes a font symbol's fields in one fixed order after the type and id, and sets the
 * MBR to the single point it reads. WriteObj emits the type and id itself, then the same fields as
 * ReadObj, writing zeros where ReadObj skips bytes.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A font symbol object: a character of a symbol font with its size, style, colour and angle
    /// (tenths of a degree).
    /// </summary>
    internal class TABMAPObjFontPoint : TABMAPObjPoint
    {
        public byte m_nPointSize;
        public short m_nFontStyle;
        public byte m_nR;
        public byte m_nG;
        public byte m_nB;
        public short m_nAngle;
        public byte m_nFontId;

        public override int ReadObj(TABMAPObjectBlock poObjBlock)
        {
            m_nSymbolId = poObjBlock.ReadByte();
            m_nPointSize = poObjBlock.ReadByte();
            m_nFontStyle = poObjBlock.ReadInt16();
            m_nR = poObjBlock.ReadByte();
            m_nG = poObjBlock.ReadByte();
            m_nB = poObjBlock.ReadByte();
            // Three more colour bytes that MapInfo leaves unused.
            poObjBlock.ReadByte();
            poObjBlock.ReadByte();
            poObjBlock.ReadByte();
            m_nAngle = poObjBlock.ReadInt16();

            // The point is read as a compressed or full-size coordinate, depending on the type.
            poObjBlock.ReadIntCoord(IsCompressedType(), ref m_nX, ref m_nY);
            m_nFontId = poObjBlock.ReadByte();

            // A point's MBR has no extent: min and max are the same corner.
            SetMBR(m_nX, m_nY, m_nX, m_nY);

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }

        public override int WriteObj(TABMAPObjectBlock poObjBlock)
        {
            WriteObjTypeAndId(poObjBlock);

            poObjBlock.WriteByte(m_nSymbolId);
            poObjBlock.WriteByte(m_nPointSize);
            poObjBlock.WriteInt16(m_nFontStyle);
            poObjBlock.WriteByte(m_nR);
            poObjBlock.WriteByte(m_nG);
            poObjBlock.WriteByte(m_nB);
            // Fills the three unused colour bytes that ReadObj skips.
            poObjBlock.WriteZeros(3);
            poObjBlock.WriteInt16(m_nAngle);
            poObjBlock.WriteIntCoord(m_nX, m_nY, IsCompressedType());
            poObjBlock.WriteByte(m_nFontId);

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }
    }
}
