namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The kind of dataset behind an IMapInfoFile.
    /// </summary>
    internal enum TABFileClass
    {
        TABFC_IMapInfoFile = 0,
        TABFC_TABFile,
        TABFC_TABView,
        TABFC_TABSeamless,
        TABFC_MIFFile
    }
}
