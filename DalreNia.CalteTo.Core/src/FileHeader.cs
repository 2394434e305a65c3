namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The header of an R-tree index file, held in page 0. HeaderPage reads and writes it.
    /// </summary>
    internal struct FileHeader
    {
        public string descriptionString;
        public uint extensionId;
        public uint freePageId;
        public uint pageSize;
        public bool isFloat;
        public string extensionName;
    }
}
