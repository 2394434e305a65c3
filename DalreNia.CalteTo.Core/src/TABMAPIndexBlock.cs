/*
 * Reads, builds and writes one node of the .MAP spatial index that sits in a raw block buffer.
 * InitBlockFromData parses an existing block into five parallel per-entry arrays. InitNewBlock
 * stamps an empty header on a fresh block. AddEntry appends to the arrays, and CommitToFile writes
 * the header and every entry back into the buffer before the base class commits it. Between
 * loading and committing, the entries live in the arrays rather than the buffer, so edits reach
 * the buffer only at commit time. RecomputeMBR folds all entries into one bounding box.
 */
using System;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A node of the .MAP spatial index (block type 1): after the 4 byte header (type and entry
    /// count) come up to 25 entries of 20 bytes, each an MBR and the address of the child block,
    /// an index block or, at the lowest level, an object block.
    /// </summary>
    internal class TABMAPIndexBlock : TABRawBinBlock
    {
        /// <summary>
        /// Fixes the array sizes: 4 header bytes plus 25 entries of 20 bytes gives at most 504 used
        /// bytes.
        /// </summary>
        public const int MAX_ENTRIES = 25;
        private const int HEADER_SIZE = 4;

        /// <summary>
        /// Number of leading slots in the five arrays that hold real entries; every loop stops here
        /// and ignores the slots past it.
        /// </summary>
        protected int m_numEntries;
        /// <summary>
        /// Slot i of each of the five arrays together forms entry i, kept in file order: XMin,
        /// YMin, XMax, YMax, block pointer.
        /// </summary>
        protected int[] m_anXMin = new int[MAX_ENTRIES];
        protected int[] m_anYMin = new int[MAX_ENTRIES];
        protected int[] m_anXMax = new int[MAX_ENTRIES];
        protected int[] m_anYMax = new int[MAX_ENTRIES];
        protected int[] m_anBlockPtr = new int[MAX_ENTRIES];

        public TABMAPIndexBlock(TABAccess eAccessMode)
            : base(eAccessMode, true)
        {
            m_numEntries = 0;
        }

        public override int InitBlockFromData(byte[] pabyBuf, int nBlockSize, int nSizeUsed, bool bMakeCopy, FileStream fsSrc, int nOffset)
        {
            // The base call must succeed before the type check, which relies on what it loaded; a
            // nonzero status is passed back unchanged.
            int nStatus = base.InitBlockFromData(pabyBuf, nBlockSize, nSizeUsed, bMakeCopy, fsSrc, nOffset);
            if (nStatus != 0)
                return nStatus;

            if (m_nBlockType != TABMAP_INDEX_BLOCK)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "InitBlockFromData(): Invalid Block Type: got {0} expected {1}", m_nBlockType, TABMAP_INDEX_BLOCK);
                // Dropping the buffer leaves the block uninitialised, so a later CommitToFile
                // refuses it.
                m_pabyBuf = null;
                return -1;
            }

            // The entry count is the second 16 bit word of the header; reading it leaves the
            // position at byte 4, where the first entry starts.
            GotoByteInBlock(2);
            m_numEntries = ReadInt16();
            // A count above 25 would overrun the fixed arrays in the loop below, and a negative
            // count cannot be valid.
            if (m_numEntries < 0 || m_numEntries > MAX_ENTRIES)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "InitBlockFromData(): Invalid number of index entries: {0}", m_numEntries);
                m_pabyBuf = null;
                return -1;
            }

            for (int i = 0; i < m_numEntries; i++)
            {
                m_anXMin[i] = ReadInt32();
                m_anYMin[i] = ReadInt32();
                m_anXMax[i] = ReadInt32();
                m_anYMax[i] = ReadInt32();
                m_anBlockPtr[i] = ReadInt32();
            }

            return 0;
        }

        public override int InitNewBlock(FileStream fsSrc, int nBlockSize, int nFileOffset)
        {
            if (base.InitNewBlock(fsSrc, nBlockSize, nFileOffset) != 0)
                return -1;

            m_numEntries = 0;
            // A read-only block gets no header bytes; in the write modes the type and a zero count
            // are stamped so the buffer is well formed even before any entry is added.
            if (m_eAccess != TABAccess.TABRead)
            {
                GotoByteInBlock(0);
                WriteInt16((short)TABMAP_INDEX_BLOCK);
                WriteInt16(0);
            }
            return 0;
        }

        public override int CommitToFile()
        {
            if (m_pabyBuf == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "TABMAPIndexBlock::CommitToFile(): Block has not been initialized yet!");
                return -1;
            }

            // The header and entries are rewritten from the arrays on every commit, so the stored
            // count always matches the entries written after it.
            GotoByteInBlock(0);
            WriteInt16((short)TABMAP_INDEX_BLOCK);
            WriteInt16((short)m_numEntries);
            for (int i = 0; i < m_numEntries; i++)
            {
                WriteInt32(m_anXMin[i]);
                WriteInt32(m_anYMin[i]);
                WriteInt32(m_anXMax[i]);
                WriteInt32(m_anYMax[i]);
                WriteInt32(m_anBlockPtr[i]);
            }

            // A write failure recorded above stops the commit before the base class writes the
            // block.
            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;

            return base.CommitToFile();
        }

        public override int GetBlockClass()
        {
            return TABMAP_INDEX_BLOCK;
        }

        public int GetNumEntries()
        {
            return m_numEntries;
        }

        /// <summary>
        /// Adds an entry; a full block refuses it.
        /// </summary>
        public int AddEntry(int nXMin, int nYMin, int nXMax, int nYMax, int nBlockPtr)
        {
            // Once 25 entries are in, the call fails and nothing is overwritten.
            if (m_numEntries >= MAX_ENTRIES)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "AddEntry(): index block is full.");
                return -1;
            }

            m_anXMin[m_numEntries] = nXMin;
            m_anYMin[m_numEntries] = nYMin;
            m_anXMax[m_numEntries] = nXMax;
            m_anYMax[m_numEntries] = nYMax;
            m_anBlockPtr[m_numEntries] = nBlockPtr;
            m_numEntries++;
            // Flags the block as changed, because the arrays now differ from the buffer.
            m_bModified = true;
            return 0;
        }

        /// <summary>
        /// The MBR of all entries.
        /// </summary>
        public void RecomputeMBR(ref int nXMin, ref int nYMin, ref int nXMax, ref int nYMax)
        {
            // The sentinels start outside the expected coordinates, so the first entry replaces
            // them. For example, entries (0,0,10,10) and (5,-3,20,8) give (0,-3,20,10). With no
            // entries the sentinels come back unchanged, with min above max.
            nXMin = nYMin = 1000000000;
            nXMax = nYMax = -1000000000;
            for (int i = 0; i < m_numEntries; i++)
            {
                nXMin = Math.Min(nXMin, m_anXMin[i]);
                nYMin = Math.Min(nYMin, m_anYMin[i]);
                nXMax = Math.Max(nXMax, m_anXMax[i]);
                nYMax = Math.Max(nYMax, m_anYMax[i]);
            }
        }
    }
}
