using System;
using System.Collections.Generic;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A node of a B-tree in a .IND attribute index file. A node is one 512 byte block: the
    /// number of entries, the addresses of the previous and next nodes of the same level, then the
    /// entries sorted by key, each a key of m_nKeyLength bytes and a 4 byte value. In a leaf
    /// (sub-tree depth 1) the value is a record number; above, it is the address of a child node
    /// whose first key is the entry key.
    ///
    /// In read mode nodes are read as the search goes down. In write mode the whole tree is kept in
    /// memory: a node that overflows is split in two and its parent takes an entry for the new
    /// half; the root keeps its address, it hands its entries to a new child and grows one level.
    /// CommitToFile writes the tree.
    /// </summary>
    internal class TABINDNode
    {
        private const int NODE_SIZE = 512;
        private const int NODE_HEADER_SIZE = 12;

        private FileStream m_fs;
        private TABAccess m_eAccessMode;
        private int m_nBlockPtr;
        private int m_nKeyLength;
        private int m_nSubTreeDepth;
        private bool m_bUnique;
        private TABBinBlockManager m_poBlockManagerRef;
        private TABINDNode m_poParentNodeRef;
        private int m_nPrevNodePtr;
        private int m_nNextNodePtr;
        private TABINDNode m_poNextNode;
        private TABFieldType m_eFieldType;

        private List<byte[]> m_apabyKeys = new List<byte[]>();
        private List<int> m_anValues = new List<int>();
        private List<TABINDNode> m_apoChildren = new List<TABINDNode>();

        public TABINDNode(TABAccess eAccessMode)
        {
            m_eAccessMode = eAccessMode;
            m_eFieldType = TABFieldType.TABFUnknown;
        }

        /// <summary>
        /// Sets up a node: a new node (nBlockPtr 0) gets a block from the block manager, an
        /// existing one is read from the file.
        /// </summary>
        public int InitNode(FileStream fs, int nBlockPtr, int nKeyLength, int nSubTreeDepth, bool bUnique,
                            TABBinBlockManager poBlockMgr, TABINDNode poParentNode, int nPrevNodePtr, int nNextNodePtr)
        {
            m_fs = fs;
            m_nKeyLength = nKeyLength;
            m_nSubTreeDepth = nSubTreeDepth;
            m_bUnique = bUnique;
            m_poBlockManagerRef = poBlockMgr;
            m_poParentNodeRef = poParentNode;
            m_nPrevNodePtr = nPrevNodePtr;
            m_nNextNodePtr = nNextNodePtr;
            m_apabyKeys.Clear();
            m_anValues.Clear();
            m_apoChildren.Clear();

            if (m_nKeyLength < 1 || m_nKeyLength > 128)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "InitNode(): Invalid index key length {0}", m_nKeyLength);
                return -1;
            }

            if (nBlockPtr == 0)
            {
                if (m_eAccessMode == TABAccess.TABRead || m_poBlockManagerRef == null)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                             "InitNode(): a new node needs write access.");
                    return -1;
                }
                m_nBlockPtr = m_poBlockManagerRef.AllocNewBlock();
                return 0;
            }

            m_nBlockPtr = nBlockPtr;
            return ReadNode();
        }

        private int ReadNode()
        {
            byte[] abyBlock = new byte[NODE_SIZE];
            int nRead = 0;
            try
            {
                m_fs.Seek(m_nBlockPtr, SeekOrigin.Begin);
                int n;
                while (nRead < NODE_SIZE && (n = m_fs.Read(abyBlock, nRead, NODE_SIZE - nRead)) > 0)
                    nRead += n;
            }
            catch (IOException)
            {
                nRead = 0;
            }

            if (nRead != NODE_SIZE)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Failed reading index node at offset {0}", m_nBlockPtr);
                return -1;
            }

            int numEntries = BitConverter.ToInt32(abyBlock, 0);
            m_nPrevNodePtr = BitConverter.ToInt32(abyBlock, 4);
            m_nNextNodePtr = BitConverter.ToInt32(abyBlock, 8);

            if (numEntries < 0 || numEntries > GetMaxNumEntries())
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Invalid number of entries ({0}) in index node at offset {1}", numEntries, m_nBlockPtr);
                return -1;
            }

            int nPos = NODE_HEADER_SIZE;
            for (int i = 0; i < numEntries; i++)
            {
                byte[] abyKey = new byte[m_nKeyLength];
                Array.Copy(abyBlock, nPos, abyKey, 0, m_nKeyLength);
                m_apabyKeys.Add(abyKey);
                m_anValues.Add(BitConverter.ToInt32(abyBlock, nPos + m_nKeyLength));
                m_apoChildren.Add(null);
                nPos += m_nKeyLength + 4;
            }
            return 0;
        }

        public int SetFieldType(TABFieldType eType)
        {
            if (m_fs == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "TABINDNode::SetFieldType(): File has not been opened yet!");
                return -1;
            }
            m_eFieldType = eType;
            return 0;
        }

        public int GetKeyLength()
        {
            return m_nKeyLength;
        }

        public int GetSubTreeDepth()
        {
            return m_nSubTreeDepth;
        }

        public int GetNodeBlockPtr()
        {
            return m_nBlockPtr;
        }

        public int GetMaxNumEntries()
        {
            return (NODE_SIZE - NODE_HEADER_SIZE) / (m_nKeyLength + 4);
        }

        public int GetNumEntries()
        {
            return m_apabyKeys.Count;
        }

        /// <summary>
        /// Byte by byte comparison of a key with entry iEntry, as unsigned values.
        /// </summary>
        private int IndexKeyCmp(byte[] pKeyValue, int iEntry)
        {
            byte[] abyEntry = m_apabyKeys[iEntry];
            for (int i = 0; i < m_nKeyLength; i++)
            {
                int nKey = i < pKeyValue.Length ? pKeyValue[i] : 0;
                if (nKey != abyEntry[i])
                    return nKey - abyEntry[i];
            }
            return 0;
        }

        private TABINDNode GetChild(int iEntry)
        {
            if (m_apoChildren[iEntry] == null)
            {
                TABINDNode poChild = new TABINDNode(m_eAccessMode);
                if (poChild.InitNode(m_fs, m_anValues[iEntry], m_nKeyLength, m_nSubTreeDepth - 1, m_bUnique,
                                     m_poBlockManagerRef, this, 0, 0) != 0)
                    return null;
                poChild.m_eFieldType = m_eFieldType;
                m_apoChildren[iEntry] = poChild;
            }
            return m_apoChildren[iEntry];
        }

        /// <summary>
        /// The record number of the first entry with this key, or 0 when there is none. In a node
        /// above the leaves, the child to search is the one before the first key not below the
        /// searched one; on an equal key the child before is searched first, since equal keys may
        /// start there.
        /// </summary>
        public int FindFirst(byte[] pKeyValue)
        {
            if (m_nSubTreeDepth == 1)
            {
                for (int i = 0; i < m_apabyKeys.Count; i++)
                {
                    int nCmpStatus = IndexKeyCmp(pKeyValue, i);
                    if (nCmpStatus == 0)
                        return m_anValues[i];
                    if (nCmpStatus < 0)
                        return 0;
                }
                return 0;
            }

            int iEntry = 0;
            int numChildrenToVisit = 1;
            while (iEntry < m_apabyKeys.Count)
            {
                int nCmpStatus = IndexKeyCmp(pKeyValue, iEntry);
                if (nCmpStatus > 0 && iEntry + 1 < m_apabyKeys.Count)
                {
                    iEntry++;
                    continue;
                }

                if (nCmpStatus < 0 && iEntry > 0)
                {
                    iEntry--;
                }
                else if (nCmpStatus == 0 && iEntry > 0)
                {
                    iEntry--;
                    numChildrenToVisit = 2;
                }

                int nRetValue = 0;
                for (int iChild = 0; nRetValue == 0 && iChild < numChildrenToVisit; iChild++)
                {
                    TABINDNode poChild = GetChild(iEntry + iChild);
                    if (poChild == null)
                        return -1;
                    nRetValue = poChild.FindFirst(pKeyValue);
                }
                return nRetValue;
            }
            return 0;
        }

        /// <summary>
        /// Adds a key with its record number to the tree below this node (the other arguments are
        /// those of the recursive form and are not needed here).
        /// </summary>
        public int AddEntry(byte[] pKeyValue, int nRecordNo, bool bAddInThisNodeOnly, bool bInsertAfterCurChild, bool bMakeNewEntryCurChild)
        {
            if (m_eAccessMode == TABAccess.TABRead)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "AddEntry(): the index was opened for reading.");
                return -1;
            }

            byte[] abyKey = new byte[m_nKeyLength];
            Array.Copy(pKeyValue, abyKey, Math.Min(m_nKeyLength, pKeyValue.Length));
            return InsertEntry(abyKey, nRecordNo);
        }

        private int InsertEntry(byte[] abyKey, int nValue)
        {
            if (m_nSubTreeDepth == 1 || m_apabyKeys.Count == 0)
            {
                int iPos = 0;
                while (iPos < m_apabyKeys.Count && IndexKeyCmp(abyKey, iPos) >= 0)
                    iPos++;
                m_apabyKeys.Insert(iPos, abyKey);
                m_anValues.Insert(iPos, nValue);
                m_apoChildren.Insert(iPos, null);
            }
            else
            {
                int iEntry = 0;
                while (iEntry + 1 < m_apabyKeys.Count && IndexKeyCmp(abyKey, iEntry + 1) >= 0)
                    iEntry++;

                TABINDNode poChild = GetChild(iEntry);
                if (poChild == null || poChild.InsertEntry(abyKey, nValue) != 0)
                    return -1;

                // The entry key is the first key of the child, which may have changed. The child
                // may also have been split, which moves it within this node.
                int iChildEntry = m_apoChildren.IndexOf(poChild);
                if (iChildEntry >= 0)
                    m_apabyKeys[iChildEntry] = poChild.m_apabyKeys[0];
            }

            if (m_apabyKeys.Count > GetMaxNumEntries())
                return Split();
            return 0;
        }

        /// <summary>
        /// Moves the upper half of the entries to a new node that follows this one at the same
        /// level, and gives the parent an entry for it. The root instead hands all its entries to
        /// a new child, which is then split.
        /// </summary>
        private int Split()
        {
            if (m_poParentNodeRef == null)
            {
                TABINDNode poChild = new TABINDNode(m_eAccessMode);
                if (poChild.InitNode(m_fs, 0, m_nKeyLength, m_nSubTreeDepth, m_bUnique, m_poBlockManagerRef, this, 0, 0) != 0)
                    return -1;
                poChild.m_eFieldType = m_eFieldType;
                MoveEntries(0, poChild);

                m_apabyKeys.Add(poChild.m_apabyKeys[0]);
                m_anValues.Add(poChild.m_nBlockPtr);
                m_apoChildren.Add(poChild);
                m_nSubTreeDepth++;

                return poChild.Split();
            }

            TABINDNode poNewNode = new TABINDNode(m_eAccessMode);
            if (poNewNode.InitNode(m_fs, 0, m_nKeyLength, m_nSubTreeDepth, m_bUnique, m_poBlockManagerRef,
                                   m_poParentNodeRef, m_nBlockPtr, m_nNextNodePtr) != 0)
                return -1;
            poNewNode.m_eFieldType = m_eFieldType;
            MoveEntries(m_apabyKeys.Count / 2, poNewNode);

            poNewNode.m_poNextNode = m_poNextNode;
            if (m_poNextNode != null)
                m_poNextNode.m_nPrevNodePtr = poNewNode.m_nBlockPtr;
            m_poNextNode = poNewNode;
            m_nNextNodePtr = poNewNode.m_nBlockPtr;

            return m_poParentNodeRef.InsertChildAfter(this, poNewNode);
        }

        private void MoveEntries(int iFirst, TABINDNode poDest)
        {
            for (int i = iFirst; i < m_apabyKeys.Count; i++)
            {
                poDest.m_apabyKeys.Add(m_apabyKeys[i]);
                poDest.m_anValues.Add(m_anValues[i]);
                poDest.m_apoChildren.Add(m_apoChildren[i]);
                if (m_apoChildren[i] != null)
                    m_apoChildren[i].m_poParentNodeRef = poDest;
            }
            int nCount = m_apabyKeys.Count - iFirst;
            m_apabyKeys.RemoveRange(iFirst, nCount);
            m_anValues.RemoveRange(iFirst, nCount);
            m_apoChildren.RemoveRange(iFirst, nCount);
        }

        private int InsertChildAfter(TABINDNode poChild, TABINDNode poNewChild)
        {
            int iEntry = m_apoChildren.IndexOf(poChild);
            m_apabyKeys.Insert(iEntry + 1, poNewChild.m_apabyKeys[0]);
            m_anValues.Insert(iEntry + 1, poNewChild.m_nBlockPtr);
            m_apoChildren.Insert(iEntry + 1, poNewChild);

            if (m_apabyKeys.Count > GetMaxNumEntries())
                return Split();
            return 0;
        }

        /// <summary>
        /// Writes this node and, in write mode, every node below it.
        /// </summary>
        public int CommitToFile()
        {
            if (m_eAccessMode == TABAccess.TABRead || m_fs == null)
                return 0;

            byte[] abyBlock = new byte[NODE_SIZE];
            Array.Copy(BitConverter.GetBytes(m_apabyKeys.Count), 0, abyBlock, 0, 4);
            Array.Copy(BitConverter.GetBytes(m_nPrevNodePtr), 0, abyBlock, 4, 4);
            Array.Copy(BitConverter.GetBytes(m_nNextNodePtr), 0, abyBlock, 8, 4);

            int nPos = NODE_HEADER_SIZE;
            for (int i = 0; i < m_apabyKeys.Count; i++)
            {
                Array.Copy(m_apabyKeys[i], 0, abyBlock, nPos, m_nKeyLength);
                Array.Copy(BitConverter.GetBytes(m_anValues[i]), 0, abyBlock, nPos + m_nKeyLength, 4);
                nPos += m_nKeyLength + 4;
            }

            try
            {
                m_fs.Seek(m_nBlockPtr, SeekOrigin.Begin);
                m_fs.Write(abyBlock, 0, NODE_SIZE);
            }
            catch (IOException)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Failed writing index node at offset {0}", m_nBlockPtr);
                return -1;
            }

            foreach (TABINDNode poChild in m_apoChildren)
            {
                if (poChild != null && poChild.CommitToFile() != 0)
                    return -1;
            }
            return 0;
        }
    }
}
