namespace DalreNia.CalteTo.Core
{
    //Field descriptor (as read from .DAT file header)
    internal class TABDATFieldDef
    {
        /// <summary>
        /// Defaults leave the field unnamed, with no type character, zero length and an unknown
        /// type until the header is parsed.
        /// </summary>
        public TABDATFieldDef()
        {
            szName = "";
            cType = '\0';
            byLength = 0;
            byDecimals = 0;
            eTABType = TABFieldType.TABFUnknown;
        }
        public string szName;          // 10 chars (+ NULL) max. 
        public char cType;
        public byte byLength;
        public byte byDecimals;

        public TABFieldType eTABType;
    }//internal class TABDATFieldDef
}//namespace DalreNia.CalteTo.Core
