using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A .MAP drawing tool block (type 5), where the pen, brush, font and symbol definitions are
    /// stored. Its 8 byte header holds the type, the number of data bytes and the address of the
    /// next tool block; reading runs on into the next block of the chain, and writing starts a new
    /// one when a definition does not fit.
    /// </summary>
    internal class TABMAPToolBlock : TABRawBinBlock
    {
        private const int MAP_TOOL_HEADER_SIZE = 8;

        protected int m_numDataBytes;
        protected int m_nNextToolBlock;
        protected int m_numBlocksInChain;
        protected TABBinBlockManager m_poBlockManagerRef;

        public TABMAPToolBlock(TABAccess eAccessMode)
            : base(eAccessMode, true)
        {
            m_numDataBytes = 0;
            m_nNextToolBlock = 0;
            m_numBlocksInChain = 1;
            m_poBlockManagerRef = null;
        }

        public override int InitBlockFromData(byte[] pabyBuf, int nBlockSize, int nSizeUsed, bool bMakeCopy, FileStream fsSrc, int nOffset)
        {
            int nStatus = base.InitBlockFromData(pabyBuf, nBlockSize, nSizeUsed, bMakeCopy, fsSrc, nOffset);
            if (nStatus != 0)
                return nStatus;

            if (m_nBlockType != TABMAP_TOOL_BLOCK)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "InitBlockFromData(): Invalid Block Type: got {0} expected {1}", m_nBlockType, TABMAP_TOOL_BLOCK);
                m_pabyBuf = null;
                return -1;
            }

            GotoByteInBlock(2);
            m_numDataBytes = ReadInt16();
            m_nNextToolBlock = ReadInt32();
            m_nSizeUsed = m_numDataBytes + MAP_TOOL_HEADER_SIZE;
            GotoByteInBlock(MAP_TOOL_HEADER_SIZE);
            return 0;
        }

        public override int InitNewBlock(FileStream fsSrc, int nBlockSize, int nFileOffset)
        {
            if (base.InitNewBlock(fsSrc, nBlockSize, nFileOffset) != 0)
                return -1;

            m_numDataBytes = 0;
            m_nNextToolBlock = 0;

            if (m_eAccess != TABAccess.TABRead)
            {
                GotoByteInBlock(0);
                WriteInt16((short)TABMAP_TOOL_BLOCK);
                WriteInt16(0);
                WriteInt32(0);
            }
            return 0;
        }

        public override int CommitToFile()
        {
            if (m_pabyBuf == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "TABMAPToolBlock::CommitToFile(): Block has not been initialized yet!");
                return -1;
            }

            int nCurPos = m_nCurPos;
            GotoByteInBlock(0);
            WriteInt16((short)TABMAP_TOOL_BLOCK);
            WriteInt16((short)(m_nSizeUsed - MAP_TOOL_HEADER_SIZE));
            WriteInt32(m_nNextToolBlock);
            m_nCurPos = nCurPos;

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;

            return base.CommitToFile();
        }

        public override int GetBlockClass()
        {
            return TABMAP_TOOL_BLOCK;
        }

        public void SetMAPBlockManagerRef(TABBinBlockManager poBlockManager)
        {
            m_poBlockManagerRef = poBlockManager;
        }

        public int GetNumBlocksInChain()
        {
            return m_numBlocksInChain;
        }

        /// <summary>
        /// True once the data of the last block of the chain has all been read.
        /// </summary>
        public bool EndOfChain()
        {
            return m_pabyBuf == null ||
                   (m_nCurPos >= m_numDataBytes + MAP_TOOL_HEADER_SIZE && m_nNextToolBlock <= 0);
        }

        public override int ReadBytes(int numBytes, byte[] pabyDstBuf)
        {
            if (m_pabyBuf != null && m_nCurPos >= m_numDataBytes + MAP_TOOL_HEADER_SIZE && m_nNextToolBlock > 0)
            {
                int nStatus = GotoByteInFile(m_nNextToolBlock, true, false);
                if (nStatus != 0)
                    return nStatus;
                GotoByteInBlock(MAP_TOOL_HEADER_SIZE);
                m_numBlocksInChain++;
            }

            return base.ReadBytes(numBytes, pabyDstBuf);
        }

        /// <summary>
        /// Before a definition of nToolSize bytes is written: when it does not fit in this block,
        /// the block is chained to a new one, written out, and writing goes on in the new block.
        /// </summary>
        public int CheckAvailableSpace(int nToolSize)
        {
            if (m_nBlockSize - m_nCurPos >= nToolSize)
                return 0;

            if (m_poBlockManagerRef == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "CheckAvailableSpace(): no block manager to allocate a new tool block.");
                return -1;
            }

            int nNewBlockOffset = m_poBlockManagerRef.AllocNewBlock();
            m_nNextToolBlock = nNewBlockOffset;
            if (CommitToFile() != 0 || InitNewBlock(m_fs, m_nBlockSize, nNewBlockOffset) != 0)
                return -1;

            m_numBlocksInChain++;
            return 0;
        }
    }
}
