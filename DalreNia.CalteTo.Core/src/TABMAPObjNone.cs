namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The header of a feature without geometry: it has no bytes in the .MAP file.
    /// </summary>
    internal class TABMAPObjNone : TABMAPObjHdr
    {
        public override int ReadObj(TABMAPObjectBlock poObjBlock)
        {
            return 0;
        }

        public override int WriteObj(TABMAPObjectBlock poObjBlock)
        {
            return 0;
        }
    }
}
