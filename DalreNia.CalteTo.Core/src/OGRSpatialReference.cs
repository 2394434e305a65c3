namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A spatial reference shared by a dataset and its geometries, which count their references
    /// to it; its creator holds the first reference.
    /// </summary>
    internal class OGRSpatialReference
    {
        private int nRefCount = 1;

        public int Reference()
        {
            return ++nRefCount;
        }

        /// <summary>
        /// Returns the references left; the owner that sees 0 drops the reference object.
        /// </summary>
        public int Dereference()
        {
            return --nRefCount;
        }
    }
}
