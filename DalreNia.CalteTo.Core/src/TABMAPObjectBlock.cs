using System;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A .MAP object block (type 2). Its 20 byte header holds the block type, the number of data
    /// bytes, the block centre that compressed coordinates are relative to, and the first and last
    /// coordinate blocks that its objects use; the objects follow, each starting with its type byte
    /// and its 4 byte id.
    /// </summary>
    internal class TABMAPObjectBlock : TABRawBinBlock
    {
        private const int MAP_OBJECT_HEADER_SIZE = 20;

        protected int m_numDataBytes;
        protected int m_nFirstCoordBlock;
        protected int m_nLastCoordBlock;
        protected int m_nCenterX;
        protected int m_nCenterY;

        // MBR of the objects written to the block, which the spatial index records.
        protected int m_nMinX;
        protected int m_nMinY;
        protected int m_nMaxX;
        protected int m_nMaxY;

        // Offset in the block, type and id of the object being written.
        protected int m_nCurObjectOffset;
        protected int m_nCurObjectId;
        protected int m_nCurObjectType;

        /// <summary>
        /// Once objects with compressed coordinates are in the block, the centre must not move.
        /// </summary>
        protected bool m_bLockCenter;

        public TABMAPObjectBlock(TABAccess eAccessMode)
            : base(eAccessMode, true)
        {
            ResetMembers();
        }

        private void ResetMembers()
        {
            m_numDataBytes = 0;
            m_nFirstCoordBlock = 0;
            m_nLastCoordBlock = 0;
            m_nCenterX = 0;
            m_nCenterY = 0;
            m_nMinX = 1000000000;
            m_nMinY = 1000000000;
            m_nMaxX = -1000000000;
            m_nMaxY = -1000000000;
            m_nCurObjectOffset = -1;
            m_nCurObjectId = -1;
            m_nCurObjectType = -1;
            m_bLockCenter = false;
        }

        public override int InitBlockFromData(byte[] pabyBuf, int nBlockSize, int nSizeUsed, bool bMakeCopy, FileStream fsSrc, int nOffset)
        {
            int nStatus = base.InitBlockFromData(pabyBuf, nBlockSize, nSizeUsed, bMakeCopy, fsSrc, nOffset);
            if (nStatus != 0)
                return nStatus;

            if (m_nBlockType != TABMAP_OBJECT_BLOCK)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "InitBlockFromData(): Invalid Block Type: got {0} expected {1}", m_nBlockType, TABMAP_OBJECT_BLOCK);
                m_pabyBuf = null;
                return -1;
            }

            ResetMembers();
            GotoByteInBlock(2);
            m_numDataBytes = ReadInt16();
            m_nCenterX = ReadInt32();
            m_nCenterY = ReadInt32();
            m_nFirstCoordBlock = ReadInt32();
            m_nLastCoordBlock = ReadInt32();

            // Only the bytes the header declares are data; a block read back for writing goes on
            // after them.
            m_nSizeUsed = m_numDataBytes + MAP_OBJECT_HEADER_SIZE;
            m_bLockCenter = m_numDataBytes > 0;
            GotoByteInBlock(MAP_OBJECT_HEADER_SIZE);
            return 0;
        }

        public override int InitNewBlock(FileStream fsSrc, int nBlockSize, int nFileOffset)
        {
            if (base.InitNewBlock(fsSrc, nBlockSize, nFileOffset) != 0)
                return -1;

            ResetMembers();

            if (m_eAccess != TABAccess.TABRead)
            {
                // The header is written for real by CommitToFile; this reserves its bytes.
                GotoByteInBlock(0);
                WriteZeros(MAP_OBJECT_HEADER_SIZE);
            }
            return 0;
        }

        public override int CommitToFile()
        {
            if (m_pabyBuf == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "TABMAPObjectBlock::CommitToFile(): Block has not been initialized yet!");
                return -1;
            }

            int nCurPos = m_nCurPos;
            GotoByteInBlock(0);
            WriteInt16((short)TABMAP_OBJECT_BLOCK);
            m_numDataBytes = m_nSizeUsed - MAP_OBJECT_HEADER_SIZE;
            WriteInt16((short)m_numDataBytes);
            WriteInt32(m_nCenterX);
            WriteInt32(m_nCenterY);
            WriteInt32(m_nFirstCoordBlock);
            WriteInt32(m_nLastCoordBlock);
            m_nCurPos = nCurPos;

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;

            return base.CommitToFile();
        }

        public override int GetBlockClass()
        {
            return TABMAP_OBJECT_BLOCK;
        }

        /// <summary>
        /// Reads a coordinate pair: two 16 bit offsets from the block centre when compressed,
        /// two 32 bit values otherwise.
        /// </summary>
        public int ReadIntCoord(bool bCompressed, ref int nX, ref int nY)
        {
            if (bCompressed)
            {
                nX = m_nCenterX + ReadInt16();
                nY = m_nCenterY + ReadInt16();
            }
            else
            {
                nX = ReadInt32();
                nY = ReadInt32();
            }

            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;

            return 0;
        }

        public int WriteIntCoord(int nX, int nY, bool bCompressed)
        {
            if ((!bCompressed && (WriteInt32(nX) != 0 || WriteInt32(nY) != 0)) ||
                (bCompressed && (WriteInt16((short)(nX - m_nCenterX)) != 0 ||
                                 WriteInt16((short)(nY - m_nCenterY)) != 0)))
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Writes an MBR as its lower left then its upper right corner, whatever order the values
        /// come in.
        /// </summary>
        public int WriteIntMBRCoord(int nXMin, int nYMin, int nXMax, int nYMax, bool bCompressed)
        {
            if (WriteIntCoord(Math.Min(nXMin, nXMax), Math.Min(nYMin, nYMax), bCompressed) != 0 ||
                WriteIntCoord(Math.Max(nXMin, nXMax), Math.Max(nYMin, nYMax), bCompressed) != 0)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Takes a point into the block MBR; until the centre is locked it follows the MBR centre.
        /// </summary>
        public void UpdateMBR(int nX, int nY)
        {
            if (nX < m_nMinX) m_nMinX = nX;
            if (nX > m_nMaxX) m_nMaxX = nX;
            if (nY < m_nMinY) m_nMinY = nY;
            if (nY > m_nMaxY) m_nMaxY = nY;

            if (!m_bLockCenter)
            {
                m_nCenterX = (int)(((long)m_nMinX + m_nMaxX) / 2);
                m_nCenterY = (int)(((long)m_nMinY + m_nMaxY) / 2);
            }
        }

        public void GetMBR(ref int nXMin, ref int nYMin, ref int nXMax, ref int nYMax)
        {
            nXMin = m_nMinX;
            nYMin = m_nMinY;
            nXMax = m_nMaxX;
            nYMax = m_nMaxY;
        }

        public bool IsCenterLocked()
        {
            return m_bLockCenter;
        }

        /// <summary>
        /// Fixes the centre that compressed coordinates of the block are relative to.
        /// </summary>
        public void LockCenterAt(int nCenterX, int nCenterY)
        {
            m_nCenterX = nCenterX;
            m_nCenterY = nCenterY;
            m_bLockCenter = true;
        }

        /// <summary>
        /// True when a point can be written as a 16 bit offset from the block centre.
        /// </summary>
        public bool FitsCompressed(int nX, int nY)
        {
            long dx = (long)nX - m_nCenterX;
            long dy = (long)nY - m_nCenterY;
            return dx >= short.MinValue && dx <= short.MaxValue && dy >= short.MinValue && dy <= short.MaxValue;
        }

        public void AddCoordBlockRef(int nNewBlockAddress)
        {
            if (m_nFirstCoordBlock == 0)
                m_nFirstCoordBlock = nNewBlockAddress;
            m_nLastCoordBlock = nNewBlockAddress;
        }

        /// <summary>
        /// Reserves room for a new object after the last one and takes its MBR into the block.
        /// Returns the file address of the object.
        /// </summary>
        public int PrepareNewObject(TABMAPObjHdr poObjHdr, int nObjSize)
        {
            if (poObjHdr.m_nType == TAB_GEOM_NONE)
                return 0;

            UpdateMBR(poObjHdr.m_nMinX, poObjHdr.m_nMinY);
            UpdateMBR(poObjHdr.m_nMaxX, poObjHdr.m_nMaxY);

            m_nCurObjectOffset = m_nSizeUsed;
            m_nCurObjectType = poObjHdr.m_nType;
            m_nCurObjectId = poObjHdr.m_nId;

            GotoByteInBlock(m_nCurObjectOffset);
            WriteZeros(nObjSize);
            GotoByteInBlock(m_nCurObjectOffset);

            return m_nFileOffset + m_nCurObjectOffset;
        }

        /// <summary>
        /// Writes the object prepared last at the room PrepareNewObject kept for it.
        /// </summary>
        public int CommitNewObject(TABMAPObjHdr poObjHdr)
        {
            if (poObjHdr.m_nType == TAB_GEOM_NONE)
                return 0;

            if (m_nCurObjectOffset < MAP_OBJECT_HEADER_SIZE || poObjHdr.m_nId != m_nCurObjectId)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "CommitNewObject(): object {0} was not prepared in this block.", poObjHdr.m_nId);
                return -1;
            }

            GotoByteInBlock(m_nCurObjectOffset);
            return poObjHdr.WriteObj(this);
        }
    }
}
