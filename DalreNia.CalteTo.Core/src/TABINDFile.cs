using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// TABINDFile class to autopsy .IND attribute index files.
    /// </summary>
    internal class TABINDFile : GlobalFunction, IDisposable
    {
        /// <summary>
        /// Value checked against the first 4 bytes of the header; a mismatch makes ReadHeader fail.
        /// </summary>
        private const int IND_MAGIC_COOKIE = 24242424;

        /// <summary>
        /// The object starts closed with no indexes; Open must succeed before any other call.
        /// </summary>
        public TABINDFile()
        {
            //Initialize all members m_paX to null and m_nX values to 0
            m_fs = null;
            m_pszFname = null;
            m_eAccessMode = TABAccess.TABRead;
            m_numIndexes = 0;
            m_papoIndexRootNodes = null;
            m_papbyKeyBuffers = null;
        }

        /// <summary>
        /// Open the indexes corresponding to a dataset.
        /// </summary>
        public int Open(string pszFname, FileAccess pszAccess, bool bTestOpenNoError)
        {
            //Check if the class already contains an open file
            if (m_fs != null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLErr.CPLE_FileIO, "Open() failed: object already contains an open file");
                return -1;
            }

            // Only Read, Write and ReadWrite are accepted; any other FileAccess value is reported
            // and Open returns -1 with the object still closed.
            if (System.IO.FileAccess.ReadWrite == pszAccess)
            {
                m_eAccessMode = TABAccess.TABReadWrite;
            }
            else if (System.IO.FileAccess.Read == pszAccess)
            {
                m_eAccessMode = TABAccess.TABRead;
            }
            else if (System.IO.FileAccess.Write == pszAccess)
            {
                m_eAccessMode = TABAccess.TABWrite;
            }
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLErr.CPLE_FileIO, "Open() failed: access mode \"{0}\" not supported", pszAccess);
                return -1;
            }

            m_pszFname = pszFname;

            //Check that filename has a .IND extension
            int nLen = m_pszFname.Length;
            // Takes the last four characters before the length check, so a name shorter than 4
            // characters throws here.
            string pszIndExt = m_pszFname.Substring(nLen - 4);
            // Any other extension is replaced with ".ind", so "roads.dat" opens "roads.ind"; names
            // already ending in ".IND" in any case are kept as given.
            if (nLen > 4 && string.Compare(pszIndExt, ".IND", true) != 0)
            {
                m_pszFname = m_pszFname.Remove(nLen - 4);
                m_pszFname += ".ind";
            }

            m_fs = CPLVSISimple.VSIFOpen(m_pszFname, pszAccess, FileShare.Read);

            if (m_fs == null)
            {
                if (bTestOpenNoError == false)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLErr.CPLE_FileIO, "Open() failed for {0} ({1})", m_pszFname, pszAccess);
                }
                // The name is cleared on failure so the object is left in the same closed state as
                // before the call.
                m_pszFname = null;
                return -1;
            }

            // The block manager is reset on every open, and the first allocation takes offset 0
            // for the header, so index nodes start at 512.
            m_oBlockManager.Reset();
            m_oBlockManager.AllocNewBlock();

            // Read and ReadWrite load the existing header; a bad header closes the file again so
            // the caller never sees a half-open object.
            if ((m_eAccessMode == TABAccess.TABRead || m_eAccessMode == TABAccess.TABReadWrite) && (ReadHeader() != 0))
            {
                //CPLError() already called...
                Close();
                return -1;
            }

            // Write mode writes an empty header right away so the file is valid even if no index
            // is ever created; Close rewrites it with the final counts.
            if (m_eAccessMode == TABAccess.TABWrite)
            {
                /*---------------------------------------------------------
                 *Initializes the file as Empty...
                 *We will overwrite the first block when we close the file.
                 *--------------------------------------------------------*/
                m_numIndexes = 0;

                if (WriteHeader() != 0)
                {
                    //CPLError() already called...
                    Close();
                    return -1;
                }
            }

            //Success
            return 0;
        }

        /// <summary>
        /// Close all index trees
        /// </summary>
        public int Close()
        {
            // Closing an object that was never opened is a no-op that still reports success.
            if (m_fs == null)
                return 0;

            // The header is written before the nodes are committed, but it only stores root
            // pointers, depth and key length, which are already set.
            if (m_eAccessMode == TABAccess.TABWrite || m_eAccessMode == TABAccess.TABReadWrite)
            {
                //Now go back to the header block and write the correct info.
                WriteHeader();

                //Close all TABINDNodes (will cause all tree nodes to be commited to disk)
                for (int i = 0; i < m_numIndexes; i++)
                {
                    if (m_papoIndexRootNodes != null && m_papoIndexRootNodes[i] != null)
                    {
                        m_papoIndexRootNodes[i].CommitToFile();
                    }
                }
            }

            for (int i = 0; i < m_numIndexes; i++)
            {
                if (m_papbyKeyBuffers != null && m_papbyKeyBuffers[i] != null)
                {
                    m_papbyKeyBuffers[i] = null;
                }
            }
            // Arrays and count are dropped so a later Open starts with no indexes.
            m_papoIndexRootNodes = null;
            m_papbyKeyBuffers = null;
            m_numIndexes = 0;


            m_fs.Close();
            m_fs = null;

            m_pszFname = null;

            return 0;
        }
        /// <summary>
        /// Index numbers are 1-based here and in every public method; the arrays are 0-based.
        /// </summary>
        public int SetIndexFieldType(int nIndexNumber, TABFieldType eType)
        {
            if (ValidateIndexNo(nIndexNumber) != 0)
                return -1;

            return m_papoIndexRootNodes[nIndexNumber - 1].SetFieldType(eType);
        }

        /// <summary>
        /// Returns the shared per-index key buffer, so the result is overwritten by the next
        /// BuildKey on the same index.
        /// </summary>
        public byte[] BuildKey(int nIndexNumber, int nValue)
        {
            if (ValidateIndexNo(nIndexNumber) != 0)
                return null;

            int nKeyLength = m_papoIndexRootNodes[nIndexNumber - 1].GetKeyLength();


            switch (nKeyLength)
            {
                case 1:
                    // Adding 128 flips the sign bit of the top byte, so negative values sort
                    // before positive ones bytewise, e.g. -1 becomes 0x7F and 0 becomes 0x80.
                    m_papbyKeyBuffers[nIndexNumber - 1][0] = (byte)((nValue & 0xff) + 128);
                    break;
                case 2:
                    // Big-endian with a sign-flipped top byte: 300 gives bytes 0x81 0x2C.
                    m_papbyKeyBuffers[nIndexNumber - 1][0] = (byte)((((nValue / 256) & 0xff) + 128));
                    m_papbyKeyBuffers[nIndexNumber - 1][1] = (byte)((nValue & 0xff));
                    break;
                case 4:
                    // Four bytes, big-endian, with the same sign flip on the highest byte: 1 gives
                    // 0x80 0x00 0x00 0x01.
                    m_papbyKeyBuffers[nIndexNumber - 1][0] = (byte)((((nValue / 65536 / 256) & 0xff) + 128));
                    m_papbyKeyBuffers[nIndexNumber - 1][1] = (byte)(((nValue / 65536) & 0xff));
                    m_papbyKeyBuffers[nIndexNumber - 1][2] = (byte)(((nValue / 256) & 0xff));
                    m_papbyKeyBuffers[nIndexNumber - 1][3] = (byte)((nValue & 0xff));
                    break;
                default:
                    // Unsupported lengths only report an error; the buffer is still returned with
                    // whatever it held before.
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 7, "BuildKey(): {0} bytes integer key length not supported", nKeyLength);
                    break;
            }


            return m_papbyKeyBuffers[nIndexNumber - 1];
        }

        /// <summary>
        /// Returns null for a null string or an invalid index number.
        /// </summary>
        public byte[] BuildKey(int nIndexNumber, string pszStr)
        {
            if (ValidateIndexNo(nIndexNumber) != 0 || pszStr == null)
                return null;

            int nKeyLength = m_papoIndexRootNodes[nIndexNumber - 1].GetKeyLength();

            //Convert to upper case, pad with zeros and copy to the key buffer.
            int i = 0;
            // Copies at most nKeyLength characters and stops at an embedded NUL; each character is
            // upper-cased and then truncated to one byte.
            for (i = 0; i < nKeyLength && i < pszStr.Length && pszStr[i] != '\0'; i++)
            {
                m_papbyKeyBuffers[nIndexNumber - 1][i] = (byte)char.ToUpper(pszStr[i], CultureInfo.CurrentCulture);

            }

            // The rest of the key is zero-filled so shorter strings compare as lower than longer
            // ones with the same prefix.
            for (; i < nKeyLength; i++)
            {
                m_papbyKeyBuffers[nIndexNumber - 1][i] = Convert.ToByte('\0');
            }

            return m_papbyKeyBuffers[nIndexNumber - 1];
        }

        public byte[] BuildKey(int nIndexNumber, double dValue)
        {
            if (ValidateIndexNo(nIndexNumber) != 0)
                return null;

            int nKeyLength = m_papoIndexRootNodes[nIndexNumber - 1].GetKeyLength();

            // A length other than 8 only raises an assertion; the code continues and builds an
            // 8-byte key anyway.
            if (!(nKeyLength == 8))
            {
                CPLErrorClass._CPLAssert("nKeyLength == 8 && sizeof(double) == 8", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }


            //Change sign so index has correct sorting order
            dValue = -dValue;
            // BitConverter uses the machine byte order; this replaces the key buffer itself rather
            // than copying into it.
            byte[] pabyDoubleVal = BitConverter.GetBytes(dValue);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(pabyDoubleVal);
            m_papbyKeyBuffers[nIndexNumber - 1] = pabyDoubleVal;


            return m_papbyKeyBuffers[nIndexNumber - 1];
        }

        /// <summary>
        /// Returns -1 for an invalid index number; anything else comes from the root node's
        /// FindFirst.
        /// </summary>
        public int FindFirst(int nIndexNumber, byte[] pKeyValue)
        {
            if (ValidateIndexNo(nIndexNumber) != 0)
                return -1;

            //Actual work is done by the class of the target index
            return m_papoIndexRootNodes[nIndexNumber - 1].FindFirst(pKeyValue);
        }

        /// <summary>
        /// Returns the new 1-based index number, or -1; needs a file opened for Write or ReadWrite.
        /// </summary>
        public int CreateIndex(TABFieldType eType, int nFieldSize)
        {
            //--------------------------------------------------------
            // Check for access first... must be done after dataset is created
            //--------------------------------------------------------
            if (m_fs == null || (m_eAccessMode != TABAccess.TABWrite && m_eAccessMode != TABAccess.TABReadWrite))
                return -1;

            // Indexes on date/time fields not supported yet...
            if (eType == TABFieldType.TABFDateTime)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 7, "Index on fields of type DateTime not supported yet.");
                return -1;
            }


            //--------------------------------------------------------
            // Find a new unused root node in our list
            //--------------------------------------------------------
            int nIndexNo = -1;
            // Slots whose root node is null are reused before the array is grown.
            for (int j = 0; m_papoIndexRootNodes != null && j < m_numIndexes; j++)
            {
                if (m_papoIndexRootNodes[j] == null)
                {
                    nIndexNo = j;
                    break;
                }
            }

            //--------------------------------------------------------
            // Can't create any more indexes.
            //--------------------------------------------------------
            if (nIndexNo == -1 && m_numIndexes >= 29)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 1, "Cannot add new index to {0}.  A dataset can contain only a maximum of 29 indexes.", m_pszFname);
                return -1;
            }

            //--------------------------------------------------------
            // Initialize new node class and add it to our list of indexes
            //--------------------------------------------------------
            if (nIndexNo == -1)
            {
                //First index, init the array
                m_numIndexes++;

                if (null != m_papoIndexRootNodes)
                {
                    // Grows the root-node array by one slot while keeping the existing nodes in
                    // place.
                    List<TABINDNode> lstTabIndNode = new List<TABINDNode>(m_papoIndexRootNodes);
                    if (m_numIndexes > lstTabIndNode.Count)
                    {
                        TABINDNode[] tabIndNode = new TABINDNode[m_numIndexes - lstTabIndNode.Count];
                        lstTabIndNode.AddRange(tabIndNode);
                    }
                    else if (m_numIndexes < lstTabIndNode.Count)
                    {
                        lstTabIndNode.RemoveRange(m_numIndexes, lstTabIndNode.Count - m_numIndexes);
                    }

                    m_papoIndexRootNodes = lstTabIndNode.ToArray();
                }
                else
                {
                    m_papoIndexRootNodes = new TABINDNode[m_numIndexes];
                }

                for (int j = 0; j < m_papoIndexRootNodes.Length; ++j)
                {
                    // Empty slots are filled with placeholder nodes, and the slot for the new
                    // index is replaced below.
                    if (null == m_papoIndexRootNodes[j])
                    {
                        m_papoIndexRootNodes[j] = new TABINDNode(TABAccess.TABRead);
                    }
                }

                // Key buffers grow to match the node array so both keep the same indexing.
                m_papbyKeyBuffers = CPLRealloc<byte[]>(m_papbyKeyBuffers, m_numIndexes);

                nIndexNo = m_numIndexes - 1;
            }

            int nKeyLen;
            switch (eType)
            {
                case TABFieldType.TABFInteger:
                    nKeyLen = 4;
                    break;
                case TABFieldType.TABFSmallInt:
                    nKeyLen = 2;
                    break;
                case TABFieldType.TABFDecimal:
                    nKeyLen = 8;
                    break;
                case TABFieldType.TABFFloat:
                    nKeyLen = 8;
                    break;
                case TABFieldType.TABFDate:
                    nKeyLen = 4;
                    break;
                case TABFieldType.TABFTime:
                    nKeyLen = 4;
                    break;
                case TABFieldType.TABFDateTime:
                    nKeyLen = 8;
                    break;
                case TABFieldType.TABFLogical:
                    nKeyLen = 4;
                    break;
                case TABFieldType.TABFChar:
                default:
                    // Limit to 128 chars
                    nKeyLen = nFieldSize < 128 ? nFieldSize : 128;
                    break;
            }

            m_papoIndexRootNodes[nIndexNo] = new TABINDNode(m_eAccessMode);

            // The root node starts as a single leaf with depth 1 and block pointer 0, sharing this
            // file's block manager.
            if (m_papoIndexRootNodes[nIndexNo].InitNode(m_fs, 0, nKeyLen, 1, false, m_oBlockManager, null, 0, 0) != 0)
            {
                return -1;
            }

            // One byte beyond the key length is allocated, matching what ReadHeader allocates for
            // loaded indexes.
            m_papbyKeyBuffers[nIndexNo] = new byte[nKeyLen + 1];

            return nIndexNo + 1;
        }

        public int AddEntry(int nIndexNumber, byte[] pKeyValue, int nRecordNo)
        {
            // Adding is refused in read-only mode as well as for invalid index numbers.
            if ((m_eAccessMode != TABAccess.TABWrite && m_eAccessMode != TABAccess.TABReadWrite) ||
                ValidateIndexNo(nIndexNumber) != 0)
                return -1;

            //Actual work is done by the class of the target index
            return m_papoIndexRootNodes[nIndexNumber - 1].AddEntry(pKeyValue, nRecordNo, false, false, false);
        }

        /// <summary>
        /// Check that nIndexNumber corresponds to a valid, existing index
        /// </summary>
        private int ValidateIndexNo(int nIndexNumber)
        {
            if (m_fs == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 7, "TABINDFile: File has not been opened yet!");
                return -1;
            }

            // A slot that exists but has no tree counts as invalid, so callers never touch a null
            // root node.
            if (nIndexNumber < 1 || nIndexNumber > m_numIndexes || m_papoIndexRootNodes == null ||
                m_papoIndexRootNodes[nIndexNumber - 1] == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 7, "No field index number {0} in {1}: Valid range is [1..{2}].", nIndexNumber, m_pszFname, m_numIndexes);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Read the header. This method aborts if header is trashed and uses CPLError() to
        /// report the error condition.
        /// </summary>
        private int ReadHeader()
        {
            // The assertion text does not match the condition it follows; the check only reports,
            // it never stops the read.
            if (!(null == m_fs))
            {
                CPLErrorClass._CPLAssert("null == m_fs", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }

            if (m_eAccessMode != TABAccess.TABRead || m_eAccessMode != TABAccess.TABReadWrite)
            {
                CPLErrorClass._CPLAssert("m_eAccessMode == TABAccess.TABRead || m_eAccessMode == TABAccess.TABReadWrite", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }
            // A directory in place of the file is reported and makes Open fail.
            if (CPLVSISimple.VSIStat(m_pszFname) == FileAttributes.Directory)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLErr.CPLE_FileIO, string.Format("stat() failed for {0}\n", m_pszFname));
                Close();
                return -1;
            }

            /*-----------------------------------------------------------------
             * Read first 512 bytes into a buffer and load useful info from it
             *----------------------------------------------------------------*/
            TABRawBinBlock poBlock = new TABRawBinBlock(m_eAccessMode, true);
            // The whole header fits in one block of HDR_DATA_BLOCK_SIZE bytes read from offset 0.
            if (poBlock.ReadFromFile(m_fs, 0, HDR_DATA_BLOCK_SIZE) != 0)
            {
                poBlock = null;
                return -1;
            }

            poBlock.GotoByteInBlock(0);
            //Check magic number
            uint nMagic = (uint)poBlock.ReadInt32();
            if (nMagic != IND_MAGIC_COOKIE)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLErr.CPLE_FileIO, "{0}: Invalid Magic Cookie: got {1}, expected {2}", m_pszFname, nMagic, IND_MAGIC_COOKIE);
                poBlock = null;
                return -1;
            }
            // The index count is a 16-bit value at byte 12.
            poBlock.GotoByteInBlock(12);
            //Number of separate indexes stored in the file
            m_numIndexes = poBlock.ReadInt16();

            //Sanity check... just in case.
            if (m_numIndexes < 1 || m_numIndexes > 29)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLErr.CPLE_FileIO, "Invalid number of indexes ({0}) in file {1}", m_numIndexes, m_pszFname);
                poBlock = null;
                return -1;
            }

            //Block pointers to the beginning of each indexes trees
            m_papoIndexRootNodes = new TABINDNode[m_numIndexes];
            m_papbyKeyBuffers = new byte[m_numIndexes][];

            //Now read info for each individual index and build the OGRIndex structures
            //These structures will be used to buil each index tree structure
            poBlock.GotoByteInBlock(48);
            for (int nIndex = 0; nIndex < m_numIndexes; nIndex++)
            {
                int nRootNodePtr = poBlock.ReadInt32();
                //Skip the number of entries for the index... it is unused
                poBlock.ReadInt16();
                byte nTreeDepth_ = poBlock.ReadByte();
                byte numKeyBytes = poBlock.ReadByte();
                //Now skip the is_unique flag and 7 unused bytes
                poBlock.GotoByteRel(8);


                // Initialize an ODR object for this index only if
                // there is an index tree for this node
                if (nRootNodePtr > 0)
                {
                    m_papoIndexRootNodes[nIndex] = new TABINDNode(m_eAccessMode);
                    if (m_papoIndexRootNodes[nIndex].InitNode(m_fs, nRootNodePtr,
                                                      numKeyBytes, nTreeDepth_, false, m_oBlockManager, null, 0, 0) != 0)
                    {
                        poBlock = null;
                        return -1;
                    }
                    m_papbyKeyBuffers[nIndex] = new byte[numKeyBytes + 1];
                }
                else
                {
                    m_papoIndexRootNodes[nIndex] = null;
                    m_papbyKeyBuffers[nIndex] = null;
                }


            }

            poBlock = null;
            return 0;
        }

        /// <summary>
        /// Write index file header to disk. This method assumes that the file is already opened
        /// and ready for write.
        /// </summary>
        private int WriteHeader()
        {
            if (null == m_fs)
            {
                CPLErrorClass._CPLAssert("null == m_fs", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }

            // Only reports; writing continues even in read mode.
            if (!(m_eAccessMode != TABAccess.TABRead))
            {
                CPLErrorClass._CPLAssert("m_eAccessMode == TABAccess.TABRead", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }

            /*-----------------------------------------------------------------
             * Allocate block buffers
             *----------------------------------------------------------------*/
            TABRawBinBlock poBlock = new TABRawBinBlock(TABAccess.TABRead, true);

            poBlock = new TABRawBinBlock(m_eAccessMode, true);
            poBlock.InitNewBlock(m_fs, HDR_DATA_BLOCK_SIZE, 0);

            // Header layout: magic, version, block size, extra pointer and index count fill 14
            // bytes; the three values below and 28 zero bytes pad it to offset 48.
            poBlock.WriteInt32(IND_MAGIC_COOKIE);
            poBlock.WriteInt16((short)100);                     //Index V.1.00, used by MapInfo
            poBlock.WriteInt16((short)HDR_DATA_BLOCK_SIZE);       //Block size
            poBlock.WriteInt32(0);                          //Block ptr to additional indexes (Unused)
            poBlock.WriteInt16((short)m_numIndexes);

            //Magic numbers used by MapInfo... no idea what they could be!
            poBlock.WriteInt16((short)5607);
            poBlock.WriteInt16((short)10);
            poBlock.WriteInt16((short)24861);

            poBlock.WriteZeros(28);                       //Unused

            //Index tree infos... start at offset 0x30, 16 bytes per index
            for (int i = 0; i < m_numIndexes; i++)
            {
                // Each index takes 16 bytes in the header, matching what ReadHeader reads back.
                TABINDNode psNode = m_papoIndexRootNodes[i];

                if (psNode != null)
                {
                    poBlock.WriteInt32(psNode.GetNodeBlockPtr());  //Ptr to root block
                    poBlock.WriteInt16((short)psNode.GetMaxNumEntries());//Number of entries... unused
                    poBlock.WriteByte((byte)psNode.GetSubTreeDepth());   //Tree Depth
                    poBlock.WriteByte((byte)psNode.GetKeyLength());      //Unique key size in bytes
                    poBlock.WriteZeros(8);                      //None of our business :)
                    //Validate Tree depth. Must be less than 256.
                    if (psNode.GetSubTreeDepth() > 255)
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 7, "Index no {0} is too large and will not be useable. (SubTreeDepth = {1}, cannot exceed 255).", i + 1, psNode.GetSubTreeDepth());
                        return -1;
                    }
                }
                else
                {
                    //Empty... no tree allocated for this index.
                    //Fill with zeros
                    poBlock.WriteZeros(16);
                }
            }

            //Force block to disk
            if (poBlock.CommitToFile() != 0)
                return -1;

            poBlock = null;
            return 0;
        }

        // Standard file I/O
        private System.IO.FileStream m_fs;
        private string m_pszFname;
        private TABAccess m_eAccessMode;

        // Index-specific members
        private int m_numIndexes;
        private TABINDNode[] m_papoIndexRootNodes;
        private byte[][] m_papbyKeyBuffers;
        private TABBinBlockManager m_oBlockManager = new TABBinBlockManager();



        #region IDisposable 成员

        /// <summary>
        /// Only releases the stream; pending headers and nodes are written by Close, not here.
        /// </summary>
        public void Dispose()
        {
            if (m_fs != null)
                m_fs.Close();
        }

        #endregion
    }
}
