using System;
using System.Collections.Generic;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The .ID file of a MapInfo table: for feature id n, the 4 byte integer at (n - 1) * 4 is the
    /// address of its object in the .MAP file, or 0 when the feature has no geometry.
    /// </summary>
    internal class TABIDFile
    {
        private FileStream m_fs;
        private TABAccess m_eAccessMode;
        private List<int> m_anObjPtr;
        private int m_nMaxId;

        public TABIDFile()
        {
            m_fs = null;
            m_anObjPtr = new List<int>();
            m_nMaxId = 0;
        }

        /// <summary>
        /// Opens the file for reading (all pointers are read at once) or creates it for writing.
        /// </summary>
        public int Open(string pszFname, TABAccess eAccess)
        {
            m_eAccessMode = eAccess;
            m_anObjPtr.Clear();
            try
            {
                if (eAccess == TABAccess.TABRead)
                {
                    m_fs = new FileStream(pszFname, FileMode.Open, FileAccess.Read, FileShare.Read);
                    byte[] abyData = new byte[m_fs.Length - m_fs.Length % 4];
                    int nRead = 0, n;
                    while (nRead < abyData.Length && (n = m_fs.Read(abyData, nRead, abyData.Length - nRead)) > 0)
                        nRead += n;
                    for (int i = 0; i + 4 <= nRead; i += 4)
                        m_anObjPtr.Add(BitConverter.ToInt32(abyData, i));
                    m_nMaxId = m_anObjPtr.Count;
                }
                else
                {
                    m_fs = new FileStream(pszFname, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                    m_nMaxId = 0;
                }
            }
            catch (IOException)
            {
                m_fs = null;
            }
            catch (UnauthorizedAccessException)
            {
                m_fs = null;
            }

            if (m_fs == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Open() failed for {0}", pszFname);
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// In write mode the pointers are written out before the file is closed.
        /// </summary>
        public int Close()
        {
            if (m_fs == null)
                return 0;

            int nStatus = 0;
            if (m_eAccessMode != TABAccess.TABRead)
            {
                try
                {
                    m_fs.Seek(0, SeekOrigin.Begin);
                    for (int i = 0; i < m_nMaxId; i++)
                        m_fs.Write(BitConverter.GetBytes(m_anObjPtr[i]), 0, 4);
                    m_fs.SetLength(m_nMaxId * 4L);
                }
                catch (IOException)
                {
                    nStatus = -1;
                }
            }

            m_fs.Close();
            m_fs = null;
            return nStatus;
        }

        /// <summary>
        /// The .MAP address of the object of a feature, 0 for no geometry, -1 for an id out of the
        /// file.
        /// </summary>
        public int GetObjPtr(int nObjId)
        {
            if (nObjId < 1 || nObjId > m_nMaxId)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_IllegalArg,
                         "GetObjPtr(): Invalid object ID {0} (valid range is [1..{1}])", nObjId, m_nMaxId);
                return -1;
            }
            return m_anObjPtr[nObjId - 1];
        }

        public int SetObjPtr(int nObjId, int nObjPtr)
        {
            if (m_eAccessMode == TABAccess.TABRead || nObjId < 1)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_IllegalArg,
                         "SetObjPtr(): cannot set object {0}", nObjId);
                return -1;
            }

            while (m_anObjPtr.Count < nObjId)
                m_anObjPtr.Add(0);
            m_anObjPtr[nObjId - 1] = nObjPtr;
            m_nMaxId = Math.Max(m_nMaxId, nObjId);
            return 0;
        }
    }
}
