namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Describes one style parameter: its id, the token it is written under, whether it is a
    /// georeferenced size (bGeoref 1, converted between units) and its value type.
    /// </summary>
    internal class OGRStyleParamId
    {
        public int eParam;
        public string pszToken;
        public int bGeoref;
        public OGRSType eType;

        public OGRStyleParamId(int eParam, string pszToken, int bGeoref, OGRSType eType)
        {
            this.eParam = eParam;
            this.pszToken = pszToken;
            this.bGeoref = bGeoref;
            this.eType = eType;
        }

        public OGRStyleParamId(OGRStyleVectorParam eParam, string pszToken, int bGeoref, OGRSType eType)
            : this((int)eParam, pszToken, bGeoref, eType)
        {
        }
    }
}
