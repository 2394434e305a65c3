namespace DalreNia.CalteTo.Core
{
    /// <summary>
    ///  Arc feature (geometry) present in a Map(Info) tab file(.map)
    /// </summary>
    internal class TABMAPObjArc : TABMAPObjHdr
    {
        public int m_nStartAngle; // The arc start angle
        public int m_nEndAngle;   // The arc end angle

        // Ellipse's MBR
        public int m_nArcEllipseMinX;
        public int m_nArcEllipseMinY;
        public int m_nArcEllipseMaxX;
        public int m_nArcEllipseMaxY;

        // Pen to use to draw the arc
        public byte m_nPenId;

        public TABMAPObjArc()
        {
        }

        public override int WriteObj(TABMAPObjectBlock poObjBlock)
        {
            // Set/validate object type and class
            base.WriteObjTypeAndId(poObjBlock);

            // Write Start and End Angle
            poObjBlock.WriteInt16((short)m_nStartAngle);
            // Angles are written as 16-bit values. The cast keeps only the low 16 bits, so values
            // outside -32768..32767 wrap.
            poObjBlock.WriteInt16((short)m_nEndAngle);

            // Arc Ellipse MBR.
            poObjBlock.WriteIntMBRCoord(m_nArcEllipseMinX, m_nArcEllipseMinY,
                                        m_nArcEllipseMaxX, m_nArcEllipseMaxY,
                                        IsCompressedType());
            // Arc MBR
            poObjBlock.WriteIntMBRCoord(m_nMinX, m_nMinY, m_nMaxX, m_nMaxY,
                                        IsCompressedType());

            /*-----------------------------------------------------------------
             * Write Pen definition
             *----------------------------------------------------------------*/
            poObjBlock.WriteByte(m_nPenId);

            // Any nonzero last error code, including one raised by the writes above, makes this
            // return -1. Otherwise it returns 0.
            if (CPLErrorClass.CPLGetLastErrorNo() != 0)
                return -1;

            return 0;
        }

        public override int ReadObj(TABMAPObjectBlock poObjBlock)
        {
            // Fields must be read in the same order WriteObj writes them: angles, ellipse MBR, arc
            // MBR, then pen.
            m_nStartAngle = (int)poObjBlock.ReadInt16();
            m_nEndAngle = (int)poObjBlock.ReadInt16();

            // The ellipse box is read before the arc's own box. Swapping the two would swap the
            // two rectangles.
            poObjBlock.ReadIntCoord(IsCompressedType(), ref m_nArcEllipseMinX, ref m_nArcEllipseMinY);
            poObjBlock.ReadIntCoord(IsCompressedType(), ref m_nArcEllipseMaxX, ref m_nArcEllipseMaxY);

            poObjBlock.ReadIntCoord(IsCompressedType(), ref m_nMinX, ref m_nMinY);
            poObjBlock.ReadIntCoord(IsCompressedType(), ref m_nMaxX, ref m_nMaxY);

            /*-----------------------------------------------------------------
             * Pen definition
             *----------------------------------------------------------------*/
            m_nPenId = poObjBlock.ReadByte();

            if (CPLErrorClass.CPLGetLastErrorNo() != 0)
                return -1;

            return 0;
        }
    }
}
