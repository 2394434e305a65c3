using System;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A block of a MapInfo binary file (.MAP, .IND, .ID, .DAT header) held in memory: a buffer of
    /// m_nBlockSize bytes read from m_nFileOffset, of which m_nSizeUsed hold data, and a current
    /// position m_nCurPos that the Read and Write methods move forward. Numbers are little-endian.
    /// The .MAP block kinds derive from it and check their own header in InitBlockFromData.
    /// </summary>
    internal class TABRawBinBlock : GlobalFunction
    {
        protected FileStream m_fs;
        protected TABAccess m_eAccess;
        /// <summary>
        /// The first byte of the block, which tells its kind in a .MAP file; -1 for a new block.
        /// </summary>
        protected int m_nBlockType;
        protected byte[] m_pabyBuf;
        protected int m_nBlockSize;
        protected int m_nSizeUsed;
        /// <summary>
        /// A hard block is always read and written whole; a soft one (the .ID blocks) only up to
        /// the bytes it uses, so the file may end inside it.
        /// </summary>
        protected bool m_bHardBlockSize;
        protected int m_nFileOffset;
        protected int m_nCurPos;
        protected bool m_bModified;

        public TABRawBinBlock(TABAccess eAccessMode, bool bHardBlockSize)
        {
            m_fs = null;
            m_eAccess = eAccessMode;
            m_nBlockType = -1;
            m_pabyBuf = null;
            m_nBlockSize = 0;
            m_nSizeUsed = 0;
            m_bHardBlockSize = bHardBlockSize;
            m_nFileOffset = 0;
            m_nCurPos = 0;
            m_bModified = false;
        }

        /// <summary>
        /// Reads nSize bytes at nOffset and sets up the block from them. A hard block that the file
        /// cannot fill is an error; a soft one keeps what could be read.
        /// </summary>
        public virtual int ReadFromFile(FileStream fsSrc, int nOffset, int nSize)
        {
            if (fsSrc == null || nSize <= 0)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "ReadFromFile(): Assertion Failed!");
                return -1;
            }

            m_fs = fsSrc;
            byte[] pabyBuf = new byte[nSize];
            int nRead = 0;
            try
            {
                fsSrc.Seek(nOffset, SeekOrigin.Begin);
                int n;
                while (nRead < nSize && (n = fsSrc.Read(pabyBuf, nRead, nSize - nRead)) > 0)
                    nRead += n;
            }
            catch (IOException)
            {
                nRead = -1;
            }

            if (nRead < 0 || (m_bHardBlockSize && nRead != nSize))
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "ReadFromFile() failed reading {0} bytes at offset {1}.", nSize, nOffset);
                return -1;
            }

            return InitBlockFromData(pabyBuf, nSize, nRead, false, fsSrc, nOffset);
        }

        /// <summary>
        /// Writes the block back at its offset if it was changed: the whole block when its size is
        /// hard, otherwise only the bytes used.
        /// </summary>
        public virtual int CommitToFile()
        {
            if (m_fs == null || m_nBlockSize <= 0 || m_pabyBuf == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "TABRawBinBlock::CommitToFile(): Block has not been initialized yet!");
                return -1;
            }

            if (!m_bModified)
                return 0;

            int nToWrite = m_bHardBlockSize ? m_nBlockSize : m_nSizeUsed;
            try
            {
                m_fs.Seek(m_nFileOffset, SeekOrigin.Begin);
                m_fs.Write(m_pabyBuf, 0, nToWrite);
            }
            catch (IOException)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Failed writing {0} bytes at offset {1}.", nToWrite, m_nFileOffset);
                return -1;
            }

            m_bModified = false;
            return 0;
        }

        /// <summary>
        /// Sets up the block from a buffer of nBlockSize bytes whose first nSizeUsed hold data,
        /// copied or taken over as it is. The first byte gives the block type.
        /// </summary>
        public virtual int InitBlockFromData(byte[] pabyBuf, int nBlockSize, int nSizeUsed, bool bMakeCopy, FileStream fsSrc, int nOffset)
        {
            m_fs = fsSrc;
            m_nFileOffset = nOffset;
            m_nCurPos = 0;
            m_bModified = false;

            if (bMakeCopy)
            {
                m_pabyBuf = new byte[nBlockSize];
                Array.Copy(pabyBuf, m_pabyBuf, Math.Min(nBlockSize, pabyBuf.Length));
            }
            else
            {
                m_pabyBuf = pabyBuf;
            }

            m_nBlockSize = nBlockSize;
            m_nSizeUsed = nSizeUsed;
            m_nBlockType = (nSizeUsed > 0) ? m_pabyBuf[0] : -1;

            return 0;
        }

        /// <summary>
        /// Starts an empty block of nBlockSize bytes that will be written at nFileOffset.
        /// </summary>
        public virtual int InitNewBlock(FileStream fsSrc, int nBlockSize, int nFileOffset)
        {
            m_fs = fsSrc;
            m_nBlockSize = nBlockSize;
            m_nSizeUsed = 0;
            m_nCurPos = 0;
            m_bModified = false;
            m_nFileOffset = (nFileOffset > 0) ? nFileOffset : 0;
            m_nBlockType = -1;
            m_pabyBuf = new byte[nBlockSize];
            return 0;
        }

        public int InitNewBlock(FileStream fsSrc, int nBlockSize)
        {
            return InitNewBlock(fsSrc, nBlockSize, 0);
        }

        public virtual int GetBlockClass()
        {
            return TAB_RAWBIN_BLOCK;
        }

        public int GetStartAddress()
        {
            return m_nFileOffset;
        }

        public int GetNumUnusedBytes()
        {
            return m_nBlockSize - m_nSizeUsed;
        }

        public int GetCurAddress()
        {
            return m_nFileOffset + m_nCurPos;
        }

        /// <summary>
        /// Moves inside the block. In read mode the position may not pass the data; in write mode
        /// it may go up to the block end, and the data then counts as reaching it.
        /// </summary>
        public int GotoByteInBlock(int nOffset)
        {
            if ((m_eAccess == TABAccess.TABRead && nOffset > m_nSizeUsed) ||
                (m_eAccess != TABAccess.TABRead && nOffset > m_nBlockSize))
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AppDefined,
                         "GotoByteInBlock(): Attempt to go past end of data block.");
                return -1;
            }

            if (nOffset < 0)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AppDefined,
                         "GotoByteInBlock(): Attempt to go before start of data block.");
                return -1;
            }

            m_nCurPos = nOffset;
            m_nSizeUsed = Math.Max(m_nSizeUsed, m_nCurPos);
            return 0;
        }

        public int GotoByteRel(int nOffset)
        {
            return GotoByteInBlock(m_nCurPos + nOffset);
        }

        /// <summary>
        /// Moves to a file address, loading the block that holds it first when it is not this one.
        /// In read mode that block is read from the file; in write mode this block is written and
        /// a new one started there. In read-write mode this block is written, then the new one is
        /// read when bForceReadFromFile is set or the file already reaches it, and started empty
        /// otherwise. bOffsetIsEndOfData lets an address at a block end stay in the block before.
        /// </summary>
        public int GotoByteInFile(int nOffset, bool bForceReadFromFile, bool bOffsetIsEndOfData)
        {
            if (nOffset < 0)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AppDefined,
                         "GotoByteInFile(): Attempt to go before start of file.");
                return -1;
            }

            int nNewBlockPtr = (nOffset / m_nBlockSize) * m_nBlockSize;

            if (m_eAccess == TABAccess.TABRead)
            {
                if ((m_pabyBuf == null || nOffset < m_nFileOffset || nOffset >= m_nFileOffset + m_nSizeUsed) &&
                    ReadFromFile(m_fs, nNewBlockPtr, m_nBlockSize) != 0)
                {
                    return -1;
                }
            }
            else
            {
                if (bOffsetIsEndOfData && nOffset % m_nBlockSize == 0 && nNewBlockPtr > 0)
                {
                    // Byte 512 of a full block: stay in the block that ends there rather than
                    // starting the next one.
                    nNewBlockPtr -= m_nBlockSize;
                }

                bool bInBlock = m_pabyBuf != null && nOffset >= m_nFileOffset &&
                                (nOffset < m_nFileOffset + m_nBlockSize ||
                                 (bOffsetIsEndOfData && nOffset == m_nFileOffset + m_nBlockSize));
                if (!bInBlock)
                {
                    if (m_pabyBuf != null && CommitToFile() != 0)
                        return -1;

                    bool bRead = m_eAccess == TABAccess.TABReadWrite &&
                                 (bForceReadFromFile || (m_fs != null && nNewBlockPtr < m_fs.Length));
                    if (bRead)
                    {
                        if (ReadFromFile(m_fs, nNewBlockPtr, m_nBlockSize) != 0)
                            return -1;
                    }
                    else if (InitNewBlock(m_fs, m_nBlockSize, nNewBlockPtr) != 0)
                    {
                        return -1;
                    }
                }
            }

            m_nCurPos = nOffset - m_nFileOffset;
            m_nSizeUsed = Math.Max(m_nSizeUsed, m_nCurPos);
            return 0;
        }

        /// <summary>
        /// Copies the next numBytes of the block into pabyDstBuf (when not null) and moves past
        /// them; reading past the data is an error.
        /// </summary>
        public virtual int ReadBytes(int numBytes, byte[] pabyDstBuf)
        {
            if (m_pabyBuf == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AppDefined,
                         "ReadBytes(): Block has not been initialized.");
                return -1;
            }

            if (m_nCurPos + numBytes > m_nSizeUsed)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AppDefined,
                         "ReadBytes(): Attempt to read past end of data block.");
                return -1;
            }

            if (pabyDstBuf != null)
                Array.Copy(m_pabyBuf, m_nCurPos, pabyDstBuf, 0, Math.Min(numBytes, pabyDstBuf.Length));

            m_nCurPos += numBytes;
            return 0;
        }

        public byte ReadByte()
        {
            byte[] buf = new byte[1];
            ReadBytes(1, buf);
            return buf[0];
        }

        public short ReadInt16()
        {
            byte[] buf = new byte[2];
            ReadBytes(2, buf);
            return BitConverter.ToInt16(buf, 0);
        }

        public int ReadInt32()
        {
            byte[] buf = new byte[4];
            ReadBytes(4, buf);
            return BitConverter.ToInt32(buf, 0);
        }

        public double ReadDouble()
        {
            byte[] buf = new byte[8];
            ReadBytes(8, buf);
            return BitConverter.ToDouble(buf, 0);
        }

        /// <summary>
        /// Copies nBytesToWrite bytes of pabySrcBuf (zeros when it is null) at the current
        /// position; the block must be writable and the bytes must fit in it.
        /// </summary>
        public virtual int WriteBytes(int nBytesToWrite, byte[] pabySrcBuf)
        {
            if (m_eAccess == TABAccess.TABRead)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AppDefined,
                         "WriteBytes(): Block does not support write operations.");
                return -1;
            }

            if (m_pabyBuf == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AppDefined,
                         "WriteBytes(): Block has not been initialized.");
                return -1;
            }

            if (m_nCurPos + nBytesToWrite > m_nBlockSize)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AppDefined,
                         "WriteBytes(): Attempt to write past end of data block.");
                return -1;
            }

            if (pabySrcBuf != null)
                Array.Copy(pabySrcBuf, 0, m_pabyBuf, m_nCurPos, Math.Min(nBytesToWrite, pabySrcBuf.Length));
            else
                Array.Clear(m_pabyBuf, m_nCurPos, nBytesToWrite);

            m_nCurPos += nBytesToWrite;
            m_nSizeUsed = Math.Max(m_nSizeUsed, m_nCurPos);
            m_bModified = true;
            return 0;
        }

        public int WriteByte(byte byValue)
        {
            return WriteBytes(1, new byte[] { byValue });
        }

        public int WriteInt16(short n16Value)
        {
            return WriteBytes(2, BitConverter.GetBytes(n16Value));
        }

        public int WriteInt32(int n32Value)
        {
            return WriteBytes(4, BitConverter.GetBytes(n32Value));
        }

        public int WriteDouble(double dValue)
        {
            return WriteBytes(8, BitConverter.GetBytes(dValue));
        }

        public int WriteZeros(int nBytesToWrite)
        {
            return WriteBytes(nBytesToWrite, new byte[nBytesToWrite]);
        }
    }
}
