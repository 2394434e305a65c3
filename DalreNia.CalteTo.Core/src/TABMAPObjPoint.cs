/*
 * Reads and writes the .MAP record of a point symbol. The record holds one coordinate pair, stored
 * as 16 bit offsets from the object block centre for compressed types or as full 32 bit values
 * otherwise, followed by the symbol index byte; WriteObj puts the type and id in front.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A point symbol object: its coordinates and the index of its symbol in the drawing tools.
    /// </summary>
    internal class TABMAPObjPoint : TABMAPObjHdr
    {
        public int m_nX;
        public int m_nY;
        public byte m_nSymbolId;

        public TABMAPObjPoint()
        {
        }

        public override int ReadObj(TABMAPObjectBlock poObjBlock)
        {
            poObjBlock.ReadIntCoord(IsCompressedType(), ref m_nX, ref m_nY);
            m_nSymbolId = poObjBlock.ReadByte();

            // A point's MBR is the point itself, with both corners equal.
            SetMBR(m_nX, m_nY, m_nX, m_nY);

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }

        public override int WriteObj(TABMAPObjectBlock poObjBlock)
        {
            WriteObjTypeAndId(poObjBlock);
            poObjBlock.WriteIntCoord(m_nX, m_nY, IsCompressedType());
            poObjBlock.WriteByte(m_nSymbolId);

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;
            return 0;
        }
    }
}
