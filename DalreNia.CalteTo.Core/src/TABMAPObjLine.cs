/*
 * Reads and writes a two-endpoint line record in a map object block: both endpoints as integer
 * coordinates, compressed when the object type says so, then a one-byte pen index.
 */
namespace DalreNia.CalteTo.Core
{
    internal class TABMAPObjLine : TABMAPObjHdr
    {
        public int m_nX1;
        public int m_nY1;
        public int m_nX2;
        public int m_nY2;
        public byte m_nPenId;

		public TABMAPObjLine()
		{
		}

        public override int WriteObj(TABMAPObjectBlock poObjBlock)
        {
            this.WriteObjTypeAndId(poObjBlock);
            poObjBlock.WriteIntCoord(this.m_nX1, this.m_nY1, this.IsCompressedType());
            poObjBlock.WriteIntCoord(this.m_nX2, this.m_nY2, this.IsCompressedType());
            poObjBlock.WriteByte(this.m_nPenId);

            // Failure is detected only through the last-error number, not through any result of
            // the write calls themselves.
            if (CPLErrorClass.CPLGetLastErrorNo() != 0)
                return -1;

            return 0;
        }

        public override int ReadObj(TABMAPObjectBlock poObjBlock)
        {
            poObjBlock.ReadIntCoord(this.IsCompressedType(), ref this.m_nX1, ref this.m_nY1);
            poObjBlock.ReadIntCoord(this.IsCompressedType(), ref this.m_nX2, ref this.m_nY2);
            this.m_nPenId = poObjBlock.ReadByte();
            // The bounding rectangle is taken from the two endpoints just read.
            this.SetMBR(this.m_nX1, this.m_nY1, this.m_nX2, this.m_nY2);
            if (CPLErrorClass.CPLGetLastErrorNo() != 0)
                return -1;

            return 0;
        }
    }
}
