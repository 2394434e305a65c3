/*
 * Holds a fixed 64-entry array of short values together with a flag read and written through
 * Sent_table.
 */
namespace DalreNia.CalteTo.Core
{
    internal class JQUANT_TBL
    {
        /// <summary>
        /// Only the reference is readonly; entries stay writable.
        /// </summary>
        internal readonly short[] quantval = new short[64];

        /// <summary>
        /// true if quant table is present 
        /// </summary>
        private bool m_sent_table;

        internal JQUANT_TBL()
        {
        }

        public bool Sent_table
        {
            get
            {
                return this.m_sent_table;
            }
            set
            {
                this.m_sent_table = value;

            }
        }
    }
}
