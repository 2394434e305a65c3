namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// TABBinBlockManager class is used by TABMAPFile to overcome the 
    /// space allocation problem with blocks of a variable size.
    /// </summary>
    internal class TABBinBlockManager
    {
        public TABBinBlockManager()
        {
            m_nBlockSize = 512;
            m_nLastAllocatedBlock = -1;
            m_psGarbageBlocks = null;
        }

        /// <summary>
        /// Returns a block ptr that can be used by the caller for a block write.
        /// </summary>
        /// <returns></returns>
        public int AllocNewBlock()
        {
            // Freed blocks are reused first, newest first; offset 0 is never kept as free because
            // 0 means an empty list here.
            if (GetFirstGarbageBlock() > 0)
                return PopGarbageBlock();

            // Offsets grow 0, 512, 1024, and so on.
            if (m_nLastAllocatedBlock == -1)
                m_nLastAllocatedBlock = 0;
            else
                m_nLastAllocatedBlock += m_nBlockSize;

            return m_nLastAllocatedBlock;
        }

        /// <summary>
        /// Discard all allocated blocks, and reset manager to initial state.
        /// This function is not supposed to be used very often... but is a lot
        /// faster than deleting a whole TABBinBlockManager class and recreating a new one.
        /// </summary>
        public void Reset()
        {
            m_nLastAllocatedBlock = -1;

            while(m_psGarbageBlocks != null)
            {
                TABBlockRef psNext = m_psGarbageBlocks.psNext;
                m_psGarbageBlocks = null;
                m_psGarbageBlocks = psNext;
            }
        }

        /// <summary>
        /// Used to set a block ptr as being reusable and to be returned later by
        /// a call to AllocNewBlock()
        /// </summary>
        /// <param name="nBlockPtr"></param>
        public void PushGarbageBlock(int nBlockPtr)
        {
            // Freed blocks form a stack: the last one pushed is the first one reused.
            TABBlockRef psBlockRef = new TABBlockRef();
            if (psBlockRef != null)
            {
                psBlockRef.nBlockPtr = nBlockPtr;

                psBlockRef.psNext = m_psGarbageBlocks;
                m_psGarbageBlocks = psBlockRef;
            }
        }

        /// <summary>
        /// Return the first block ptr in the "garbage" list (AllocNewBlock() will 
        /// take it off the list later)
        /// </summary>
        /// <returns></returns>
        public int GetFirstGarbageBlock()
        {
            if (m_psGarbageBlocks != null)
            {
                return m_psGarbageBlocks.nBlockPtr;
            }

            return 0;
        }

        /// <summary>
        /// Return the first block ptr in the "garbage" list and removes it from the
        /// list at the same time.
        /// </summary>
        /// <returns></returns>
        public int PopGarbageBlock()
        {
            //Go back to the beginning of the list
            int nBlockPtr = 0;

            if (m_psGarbageBlocks != null)
            {
                nBlockPtr = m_psGarbageBlocks.nBlockPtr;

                TABBlockRef psNext = m_psGarbageBlocks.psNext;
                m_psGarbageBlocks = null;
                m_psGarbageBlocks = psNext;
            }

            return nBlockPtr;
        }

        protected int m_nBlockSize;
        protected int m_nLastAllocatedBlock; // Set to -1 for new mgr, so 1st block allocated is at 0
        protected TABBlockRef m_psGarbageBlocks;   // Pts to 1st ref, or NULL if no ref in list
    }
}
