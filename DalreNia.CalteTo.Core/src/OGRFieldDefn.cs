/*
 * Stores one attribute field's name, type, width and precision. A new definition starts with width
 * and precision set to 0, and only the setters change them afterwards. GetFieldTypeName turns each
 * defined OGRFieldType into a display name.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Definition of an attribute field: its name, type, and the width and precision used when
    /// the value is written as text (0 means no fixed width).
    /// </summary>
    internal class OGRFieldDefn
    {
        private string pszName;
        private OGRFieldType eType;
        private int nWidth;
        private int nPrecision;

        public OGRFieldDefn(string pszNameIn, OGRFieldType eTypeIn)
        {
            pszName = pszNameIn;
            eType = eTypeIn;
            nWidth = 0;
            nPrecision = 0;
        }

        public string GetNameRef()
        {
            return pszName;
        }

        /// <summary>
        /// The new modifier hides object.GetType only for calls made through an OGRFieldDefn
        /// reference; a call through an object-typed reference still returns System.Type.
        /// </summary>
        public new OGRFieldType GetType()
        {
            return eType;
        }

        public int GetWidth()
        {
            return nWidth;
        }

        /// <summary>
        /// A negative width is stored as 0.
        /// </summary>
        public void SetWidth(int nWidthIn)
        {
            nWidth = nWidthIn < 0 ? 0 : nWidthIn;
        }

        public int GetPrecision()
        {
            return nPrecision;
        }

        public void SetPrecision(int nPrecisionIn)
        {
            // Unlike SetWidth, this setter has no range check, so a negative precision is stored
            // unchanged.
            nPrecision = nPrecisionIn;
        }

        public static string GetFieldTypeName(OGRFieldType eType)
        {
            switch (eType)
            {
                case OGRFieldType.OFTInteger:
                    return "Integer";
                case OGRFieldType.OFTIntegerList:
                    return "IntegerList";
                case OGRFieldType.OFTReal:
                    return "Real";
                case OGRFieldType.OFTRealList:
                    return "RealList";
                case OGRFieldType.OFTString:
                    return "String";
                case OGRFieldType.OFTStringList:
                    return "StringList";
                case OGRFieldType.OFTBinary:
                    return "Binary";
                case OGRFieldType.OFTDate:
                    return "Date";
                case OGRFieldType.OFTTime:
                    return "Time";
                case OGRFieldType.OFTDateTime:
                    return "DateTime";
                // An integer cast to OGRFieldType with no named member, such as 6 or 7, ends up
                // here and gives "(unknown)".
                default:
                    return "(unknown)";
            }
        }
    }
}
