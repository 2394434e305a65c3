namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A font of the .MAP drawing tools; the name is stored in 32 bytes.
    /// </summary>
    internal class TABFontDef
    {
        public TABFontDef(int nRefCount, string szFontName)
        {
            this.nRefCount = nRefCount;
            this.szFontName = szFontName;
        }

        public TABFontDef() { szFontName = ""; }

        public int nRefCount;
        public string szFontName;
    }
}
