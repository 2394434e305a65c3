/*
 * Holds a block of 64 short values, read and written through an integer indexer.
 */
namespace DalreNia.CalteTo.Core
{
    internal class JBLOCK
    {
        internal short[] data = new short[64];

        public short this[int index]
        {
            get { return data[index]; }
            set { data[index] = value; }
        }
    }
}
