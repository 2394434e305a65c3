namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// One entry of the list of free blocks that TABBinBlockManager reuses.
    /// </summary>
    internal class TABBlockRef
    {
        public int nBlockPtr;
        public TABBlockRef psNext;
    }
}
