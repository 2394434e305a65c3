namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The header of a .MAP object: its geometry type, its id (the feature id) and its MBR in
    /// integer coordinates. Each kind of object reads and writes the rest of its bytes; in an
    /// object block every object starts with the type byte and the 4 byte id.
    /// </summary>
    internal class TABMAPObjHdr : GlobalFunction
    {
        public int m_nType;
        public int m_nId;
        public int m_nMinX;
        public int m_nMinY;
        public int m_nMaxX;
        public int m_nMaxY;

        public TABMAPObjHdr()
        {
            m_nType = TAB_GEOM_NONE;
            m_nId = 0;
        }

        /// <summary>
        /// Creates the object header class for a geometry type; unknown types give null.
        /// </summary>
        public static TABMAPObjHdr NewObj(byte nNewObjType, int nId)
        {
            TABMAPObjHdr poObj = null;

            switch (nNewObjType)
            {
                case TAB_GEOM_NONE:
                    poObj = new TABMAPObjNone();
                    break;
                case TAB_GEOM_SYMBOL_C:
                case TAB_GEOM_SYMBOL:
                    poObj = new TABMAPObjPoint();
                    break;
                case TAB_GEOM_FONTSYMBOL_C:
                case TAB_GEOM_FONTSYMBOL:
                    poObj = new TABMAPObjFontPoint();
                    break;
                case TAB_GEOM_CUSTOMSYMBOL_C:
                case TAB_GEOM_CUSTOMSYMBOL:
                    poObj = new TABMAPObjCustomPoint();
                    break;
                case TAB_GEOM_LINE_C:
                case TAB_GEOM_LINE:
                    poObj = new TABMAPObjLine();
                    break;
                case TAB_GEOM_PLINE_C:
                case TAB_GEOM_PLINE:
                case TAB_GEOM_REGION_C:
                case TAB_GEOM_REGION:
                case TAB_GEOM_MULTIPLINE_C:
                case TAB_GEOM_MULTIPLINE:
                case TAB_GEOM_V450_REGION_C:
                case TAB_GEOM_V450_REGION:
                case TAB_GEOM_V450_MULTIPLINE_C:
                case TAB_GEOM_V450_MULTIPLINE:
                case TAB_GEOM_V800_REGION_C:
                case TAB_GEOM_V800_REGION:
                case TAB_GEOM_V800_MULTIPLINE_C:
                case TAB_GEOM_V800_MULTIPLINE:
                    poObj = new TABMAPObjPLine();
                    break;
                case TAB_GEOM_ARC_C:
                case TAB_GEOM_ARC:
                    poObj = new TABMAPObjArc();
                    break;
                case TAB_GEOM_RECT_C:
                case TAB_GEOM_RECT:
                case TAB_GEOM_ROUNDRECT_C:
                case TAB_GEOM_ROUNDRECT:
                case TAB_GEOM_ELLIPSE_C:
                case TAB_GEOM_ELLIPSE:
                    poObj = new TABMAPObjRectEllipse();
                    break;
                case TAB_GEOM_TEXT_C:
                case TAB_GEOM_TEXT:
                    poObj = new TABMAPObjText();
                    break;
                case TAB_GEOM_MULTIPOINT_C:
                case TAB_GEOM_MULTIPOINT:
                case TAB_GEOM_V800_MULTIPOINT_C:
                case TAB_GEOM_V800_MULTIPOINT:
                    poObj = new TABMAPObjMultiPoint();
                    break;
                case TAB_GEOM_COLLECTION_C:
                case TAB_GEOM_COLLECTION:
                case TAB_GEOM_V800_COLLECTION_C:
                case TAB_GEOM_V800_COLLECTION:
                    poObj = new TABMAPObjCollection();
                    break;
                default:
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                             "TABMAPObjHdr::NewObj(): Unsupported object type {0}", nNewObjType);
                    break;
            }

            if (poObj != null)
            {
                poObj.m_nType = nNewObjType;
                poObj.m_nId = nId;
                poObj.m_nMinX = poObj.m_nMinY = poObj.m_nMaxX = poObj.m_nMaxY = 0;
            }

            return poObj;
        }

        /// <summary>
        /// Compressed types are 1, 4, 7 and so on: their coordinates are 16 bit offsets.
        /// </summary>
        public bool IsCompressedType()
        {
            return (m_nType % 3) == 1;
        }

        /// <summary>
        /// Sets the MBR from two corners given in any order.
        /// </summary>
        public void SetMBR(int nMinX, int nMinY, int nMaxX, int nMaxY)
        {
            m_nMinX = System.Math.Min(nMinX, nMaxX);
            m_nMinY = System.Math.Min(nMinY, nMaxY);
            m_nMaxX = System.Math.Max(nMinX, nMaxX);
            m_nMaxY = System.Math.Max(nMinY, nMaxY);
        }

        public int WriteObjTypeAndId(TABMAPObjectBlock poObjBlock)
        {
            poObjBlock.WriteByte((byte)m_nType);
            return poObjBlock.WriteInt32(m_nId);
        }

        /// <summary>
        /// Reads the bytes that follow the type and id; the object block is positioned on them.
        /// </summary>
        public virtual int ReadObj(TABMAPObjectBlock poObjBlock)
        {
            return 0;
        }

        /// <summary>
        /// Writes the whole object, type and id included, at the object block position.
        /// </summary>
        public virtual int WriteObj(TABMAPObjectBlock poObjBlock)
        {
            return WriteObjTypeAndId(poObjBlock);
        }
    }
}
