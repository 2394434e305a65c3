using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The .DAT file of a native MapInfo table, laid out like a dBase III file: a 32 byte header
    /// (record count, header size, record size), a 32 byte descriptor per field and a 0x0D
    /// terminator, then fixed size records that start with a deleted flag (' ' or '*'). Char
    /// fields are text padded with NUL bytes, Decimal fields right-aligned text, Logical fields 'T' or
    /// 'F'; Integer (4), SmallInt (2), Float (8), Date (year int16, month, day), Time (milliseconds
    /// int32) and DateTime (date then time) are binary and declared as 'C' fields of that length.
    /// The type of each field comes from the .TAB file (ValidateFieldInfoFromTAB).
    ///
    /// A record is read or built in memory: GetRecordBlock positions on it, the field calls read
    /// or write the fields in order, and CommitRecordToFile writes a built record.
    /// </summary>
    internal class TABDATFile
    {
        /// <summary>
        /// Size of the fixed part of the header; the field descriptors start right after it.
        /// </summary>
        private const int HEADER_SIZE = 32;
        /// <summary>
        /// Open derives the field count by dividing the header size by this value.
        /// </summary>
        private const int FIELD_DEF_SIZE = 32;

        private string m_pszFname;
        private FileStream m_fs;
        private TABAccess m_eAccessMode;
        private Encoding m_oEncoding;

        /// <summary>
        /// -1 while no file is open. Otherwise it always equals the number of entries in
        /// m_pasFieldDef, because Open fills both together and AddField increments both.
        /// </summary>
        private int m_numFields;
        private List<TABDATFieldDef> m_pasFieldDef = new List<TABDATFieldDef>();
        private int m_numRecords;
        /// <summary>
        /// Byte offset of record 1, which is also the total header size: fixed part, descriptors
        /// and 0x0D terminator.
        /// </summary>
        private int m_nFirstRecordPtr;
        /// <summary>
        /// Includes the leading deleted-flag byte, so a record with one Integer field is 5 bytes
        /// long.
        /// </summary>
        private int m_nRecordSize;

        /// <summary>
        /// Buffer holding the current record; byte 0 is the deleted flag and the fields follow
        /// without gaps.
        /// </summary>
        private byte[] m_abyRecord;
        /// <summary>
        /// Offset in m_abyRecord of the next field to read or write. It is reset to 1 (past the
        /// flag) by GetRecordBlock.
        /// </summary>
        private int m_nCurPos;
        /// <summary>
        /// 1-based id of the record in m_abyRecord, or -1 when none is selected; index entries are
        /// added under this id.
        /// </summary>
        private int m_nCurRecordId;
        private bool m_bCurRecordDeletedFlag;
        /// <summary>
        /// Set once WriteHeader has computed m_nFirstRecordPtr and m_nRecordSize. From then on
        /// AddField is refused because the record offsets can no longer change.
        /// </summary>
        private bool m_bWriteHeaderInitialized;

        public TABDATFile()
        {
            m_numFields = -1;
            m_nCurRecordId = -1;
            // Used for names and Char text until Open supplies an encoding.
            m_oEncoding = Encoding.Default;
        }

        /// <summary>
        /// Opens a .DAT file for reading (the header and field descriptors are read) or creates one
        /// for writing (fields are then added with AddField before the first record).
        /// </summary>
        public int Open(string pszFname, TABAccess eAccess, Encoding oEncoding)
        {
            // Opening twice on the same object would drop the existing stream, so it is refused.
            if (m_fs != null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Open() failed: object already contains an open file");
                return -1;
            }

            m_pszFname = pszFname;
            m_eAccessMode = eAccess;
            // A null encoding falls back to Encoding.Default.
            m_oEncoding = oEncoding ?? Encoding.Default;

            try
            {
                // FileMode.Create truncates an existing file. ReadWrite access is requested
                // although only writes and seeks follow.
                if (eAccess == TABAccess.TABRead)
                    m_fs = new FileStream(pszFname, FileMode.Open, FileAccess.Read, FileShare.Read);
                else
                    m_fs = new FileStream(pszFname, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            }
            catch (Exception e)
            {
                // Only I/O and permission errors become a reported failure with -1; any other
                // exception, such as an invalid path argument, propagates to the caller.
                if (!(e is IOException || e is UnauthorizedAccessException))
                    throw;
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Open() failed for {0}", pszFname);
                m_fs = null;
                return -1;
            }

            if (eAccess == TABAccess.TABRead)
            {
                byte[] abyHeader = new byte[HEADER_SIZE];
                // ReadFully is used because a single FileStream.Read may return fewer bytes than
                // asked.
                if (ReadFully(abyHeader, 0, HEADER_SIZE) != HEADER_SIZE)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                             "Open() failed: {0} is too short for a .DAT header", pszFname);
                    Close();
                    return -1;
                }

                // Offsets 4, 8 and 10 hold the record count (int32), the header size and the
                // record size (int16), read in machine byte order by BitConverter.
                m_numRecords = BitConverter.ToInt32(abyHeader, 4);
                m_nFirstRecordPtr = BitConverter.ToInt16(abyHeader, 8);
                m_nRecordSize = BitConverter.ToInt16(abyHeader, 10);
                // The header size is 32 + 32 per field + 1 terminator byte, so integer division
                // drops the terminator. Example: 3 fields give 32 + 96 + 1 = 129; 129 / 32 = 4,
                // minus 1 is 3.
                m_numFields = m_nFirstRecordPtr / FIELD_DEF_SIZE - 1;

                // A header size under 32 yields -1 fields. A record size under 1 leaves no room
                // for the deleted flag.
                if (m_numRecords < 0 || m_nRecordSize < 1 || m_numFields < 0)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                             "Open() failed: {0} does not appear to be a valid .DAT file", pszFname);
                    Close();
                    return -1;
                }

                // The stream is now at offset 32, so the descriptors are read back to back.
                byte[] abyFieldDef = new byte[FIELD_DEF_SIZE];
                for (int iField = 0; iField < m_numFields; iField++)
                {
                    if (ReadFully(abyFieldDef, 0, FIELD_DEF_SIZE) != FIELD_DEF_SIZE)
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                                 "Open() failed reading field definitions of {0}", pszFname);
                        Close();
                        return -1;
                    }

                    TABDATFieldDef sFieldDef = new TABDATFieldDef();
                    // The name takes up to 11 bytes and ends at the first NUL; if there is no NUL,
                    // all 11 bytes are taken.
                    int nNameLen = Array.IndexOf(abyFieldDef, (byte)0, 0, 11);
                    sFieldDef.szName = m_oEncoding.GetString(abyFieldDef, 0, nNameLen < 0 ? 11 : nNameLen);
                    // Type at byte 11, length at 16 and decimals at 17, the same offsets
                    // WriteHeader fills. eTABType is not set here; that waits for
                    // ValidateFieldInfoFromTAB.
                    sFieldDef.cType = (char)abyFieldDef[11];
                    sFieldDef.byLength = abyFieldDef[16];
                    sFieldDef.byDecimals = abyFieldDef[17];
                    m_pasFieldDef.Add(sFieldDef);
                }

                // One buffer is reused for every record read.
                m_abyRecord = new byte[m_nRecordSize];
            }
            else
            {
                // A new file starts with no fields or records; the sizes stay 0 until WriteHeader
                // computes them.
                m_numFields = 0;
                m_numRecords = 0;
                m_nFirstRecordPtr = 0;
                m_nRecordSize = 0;
                m_bWriteHeaderInitialized = false;
            }

            return 0;
        }

        /// <summary>
        /// Loops because Read can return partial counts. It stops when Read returns 0 at end of
        /// stream, so the result is below nCount only for a short file.
        /// </summary>
        private int ReadFully(byte[] abyBuf, int nOffset, int nCount)
        {
            int nRead = 0, n;
            while (nRead < nCount && (n = m_fs.Read(abyBuf, nOffset + nRead, nCount - nRead)) > 0)
                nRead += n;
            return nRead;
        }

        /// <summary>
        /// In write mode the header is written with the final record count, and the file ends
        /// with the 0x1A end of file byte.
        /// </summary>
        public int Close()
        {
            // Closing an object with no open file does nothing and reports success.
            if (m_fs == null)
                return 0;

            int nStatus = 0;
            // The header is rewritten to carry the final m_numRecords. If no record was ever
            // started, this call is also the one that fixes the layout.
            if (m_eAccessMode != TABAccess.TABRead)
            {
                if (WriteHeader() != 0)
                    nStatus = -1;

                try
                {
                    // The end of file byte goes just after the last counted record. Example: a 129
                    // byte header and 10 records of 25 bytes put it at offset 129 + 250 = 379;
                    // SetLength then drops anything beyond it.
                    m_fs.Seek((long)m_nFirstRecordPtr + (long)m_numRecords * m_nRecordSize, SeekOrigin.Begin);
                    m_fs.WriteByte(0x1a);
                    m_fs.SetLength(m_fs.Position);
                }
                catch (IOException)
                {
                    // A failure here only changes the returned status; the stream is still closed
                    // below.
                    nStatus = -1;
                }
            }

            m_fs.Close();
            m_fs = null;
            // Clearing the definitions and ids lets the same object Open another file.
            m_pasFieldDef.Clear();
            m_numFields = -1;
            m_nCurRecordId = -1;
            return nStatus;
        }

        /// <summary>
        /// Computes the layout on its first call, then writes the complete header at offset 0.
        /// GetRecordBlock calls it before the first record and Close calls it again to store the
        /// record count.
        /// </summary>
        private int WriteHeader()
        {
            if (!m_bWriteHeaderInitialized)
            {
                // The layout is fixed by the first record or the close, whichever comes first.
                m_nFirstRecordPtr = HEADER_SIZE + m_numFields * FIELD_DEF_SIZE + 1;
                // Starts at 1 for the deleted flag, then adds each field length. Example: Char 20
                // plus Integer 4 gives 25.
                m_nRecordSize = 1;
                foreach (TABDATFieldDef sFieldDef in m_pasFieldDef)
                    m_nRecordSize += sFieldDef.byLength;
                m_bWriteHeaderInitialized = true;
            }

            // Sized to the whole header, so unfilled descriptor bytes stay zero.
            byte[] abyHeader = new byte[m_nFirstRecordPtr];
            DateTime now = DateTime.Now;
            // Byte 0 is set to 0x03, then the year as an offset from 1900, the month and the day
            // of the write.
            abyHeader[0] = 0x03;
            abyHeader[1] = (byte)(now.Year - 1900);
            abyHeader[2] = (byte)now.Month;
            abyHeader[3] = (byte)now.Day;
            // Count, header size and record size go at the offsets Open reads them from. The two
            // sizes are stored as 16 bit values.
            Array.Copy(BitConverter.GetBytes(m_numRecords), 0, abyHeader, 4, 4);
            Array.Copy(BitConverter.GetBytes((short)m_nFirstRecordPtr), 0, abyHeader, 8, 2);
            Array.Copy(BitConverter.GetBytes((short)m_nRecordSize), 0, abyHeader, 10, 2);

            for (int iField = 0; iField < m_numFields; iField++)
            {
                TABDATFieldDef sFieldDef = m_pasFieldDef[iField];
                int nOffset = HEADER_SIZE + iField * FIELD_DEF_SIZE;
                byte[] abyName = m_oEncoding.GetBytes(sFieldDef.szName);
                // At most 10 bytes are copied, so byte 10 stays zero and the 11-byte scan in Open
                // always finds a NUL. AddField cuts names to 10 characters, but an encoding may
                // still need more than 10 bytes for them.
                Array.Copy(abyName, 0, abyHeader, nOffset, Math.Min(10, abyName.Length));
                abyHeader[nOffset + 11] = (byte)sFieldDef.cType;
                abyHeader[nOffset + 16] = sFieldDef.byLength;
                abyHeader[nOffset + 17] = sFieldDef.byDecimals;
            }
            // The 0x0D terminator is the last header byte, directly before record 1.
            abyHeader[m_nFirstRecordPtr - 1] = 0x0d;

            try
            {
                // Rewriting the header leaves the records in place, since m_nFirstRecordPtr does
                // not change after the first call.
                m_fs.Seek(0, SeekOrigin.Begin);
                m_fs.Write(abyHeader, 0, abyHeader.Length);
            }
            catch (IOException)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Failed writing header of {0}", m_pszFname);
                return -1;
            }
            return 0;
        }

        public int GetNumFields()
        {
            return m_numFields;
        }

        public int GetNumRecords()
        {
            return m_numRecords;
        }

        /// <summary>
        /// Adds a field before the first record is written; the .DAT type and width follow from
        /// the native type as described for the class.
        /// </summary>
        public int AddField(string pszName, TABFieldType eType, int nWidth, int nPrecision)
        {
            // Fields can only be added to a file opened for writing and before the layout is
            // fixed, because a later field would move the offset of every record.
            if (m_eAccessMode == TABAccess.TABRead || m_bWriteHeaderInitialized)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                         "AddField() must be called on a new .DAT file before any record is written.");
                return -1;
            }

            // The length is stored in one descriptor byte.
            if (nWidth > 254)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_IllegalArg,
                         "Invalid size ({0}) for field '{1}'.  Size must be 254 or less.", nWidth, pszName);
                return -1;
            }

            char cType;
            int nLength;
            if (!GetDATFieldType(eType, nWidth, out cType, out nLength))
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                         "Unsupported field type for field `{0}'", pszName);
                return -1;
            }

            TABDATFieldDef sFieldDef = new TABDATFieldDef();
            // Names are cut to 10 characters to fit the descriptor.
            sFieldDef.szName = pszName.Length > 10 ? pszName.Substring(0, 10) : pszName;
            sFieldDef.eTABType = eType;
            sFieldDef.cType = cType;
            sFieldDef.byLength = (byte)nLength;
            // Decimals are kept only for Decimal fields; every other type stores 0.
            sFieldDef.byDecimals = eType == TABFieldType.TABFDecimal ? (byte)nPrecision : (byte)0;

            m_pasFieldDef.Add(sFieldDef);
            m_numFields++;
            return 0;
        }

        /// <summary>
        /// Gives a field read from the header the type and size that the .TAB file declares for
        /// it; a definition that does not match the .DAT descriptor is an error.
        /// </summary>
        public int ValidateFieldInfoFromTAB(int iField, string pszName, TABFieldType eType, int nWidth, int nPrecision)
        {
            // iField is 0-based; the message shows it 1-based.
            if (iField < 0 || iField >= m_numFields)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Invalid field {0} ({1}) in .TAB header. {2} contains only {3} fields.",
                         iField + 1, pszName, m_pszFname, m_numFields);
                return -1;
            }

            TABDATFieldDef sFieldDef = m_pasFieldDef[iField];
            char cType = sFieldDef.cType;
            int byLength = sFieldDef.byLength;

            char cExpectedType;
            int nExpectedLength;
            // When the .TAB type has no .DAT form, GetDATFieldType returns false, the comparison
            // is skipped and the type is assigned anyway. Because Char(4) and Integer are both 'C'
            // of length 4, the descriptor alone cannot tell them apart; the native type must come
            // from the .TAB.
            if (GetDATFieldType(eType, nWidth, out cExpectedType, out nExpectedLength) &&
                (cType != cExpectedType || byLength != nExpectedLength ||
                 (eType == TABFieldType.TABFDecimal && sFieldDef.byDecimals != nPrecision)))
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Definition of field {0} ({1}) from .TAB file does not match what is found in {2} (name={3}, type={4}, width={5}, precision={6})",
                         iField + 1, pszName, m_pszFname, sFieldDef.szName, cType, byLength, sFieldDef.byDecimals);
                return -1;
            }

            // The native type drives GetFieldType and therefore ReadFieldAsString.
            sFieldDef.eTABType = eType;
            return 0;
        }

        /// <summary>
        /// The .DAT descriptor type and length a native type is stored with: Char and Decimal as
        /// 'C' and 'N' of the given width, Logical as 'L' of 1, the binary types as 'C' of their
        /// size. False for a type a .DAT file cannot hold.
        /// </summary>
        private static bool GetDATFieldType(TABFieldType eType, int nWidth, out char cType, out int nLength)
        {
            // nWidth is used only for Char and Decimal. Date is 4 bytes (int16 year, month, day),
            // Time a 4 byte int32 of milliseconds, and DateTime 8 bytes: the date followed by the
            // time.
            switch (eType)
            {
                case TABFieldType.TABFChar:
                    cType = 'C';
                    nLength = nWidth;
                    return true;
                case TABFieldType.TABFDecimal:
                    cType = 'N';
                    nLength = nWidth;
                    return true;
                case TABFieldType.TABFSmallInt:
                    cType = 'C';
                    nLength = 2;
                    return true;
                case TABFieldType.TABFInteger:
                case TABFieldType.TABFDate:
                case TABFieldType.TABFTime:
                    cType = 'C';
                    nLength = 4;
                    return true;
                case TABFieldType.TABFFloat:
                case TABFieldType.TABFDateTime:
                    cType = 'C';
                    nLength = 8;
                    return true;
                case TABFieldType.TABFLogical:
                    cType = 'L';
                    nLength = 1;
                    return true;
                default:
                    cType = '\0';
                    nLength = 0;
                    return false;
            }
        }

        /// <summary>
        /// Out-of-range ids give TABFUnknown rather than an error.
        /// </summary>
        public TABFieldType GetFieldType(int nFieldId)
        {
            if (nFieldId < 0 || nFieldId >= m_numFields)
                return TABFieldType.TABFUnknown;
            return m_pasFieldDef[nFieldId].eTABType;
        }

        /// <summary>
        /// Out-of-range ids give 0.
        /// </summary>
        public int GetFieldWidth(int nFieldId)
        {
            if (nFieldId < 0 || nFieldId >= m_numFields)
                return 0;
            return m_pasFieldDef[nFieldId].byLength;
        }

        /// <summary>
        /// Out-of-range ids give 0; only Decimal fields store a non-zero value.
        /// </summary>
        public int GetFieldPrecision(int nFieldId)
        {
            if (nFieldId < 0 || nFieldId >= m_numFields)
                return 0;
            return m_pasFieldDef[nFieldId].byDecimals;
        }

        /// <summary>
        /// Positions on record nRecordId (from 1): in read mode the record is read, in write mode a
        /// blank record is started (records beyond the last one extend the file). The field calls
        /// then go through its fields in order. Returns false for a record that does not exist.
        /// </summary>
        public bool GetRecordBlock(int nRecordId)
        {
            // Without an open file there is no record to select.
            if (m_fs == null)
                return false;

            if (m_eAccessMode == TABAccess.TABRead)
            {
                // When reading, only existing records 1..m_numRecords can be selected.
                if (nRecordId < 1 || nRecordId > m_numRecords)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_IllegalArg,
                             "GetRecordBlock(): Invalid record id {0} in {1} (valid range is [1..{2}])",
                             nRecordId, m_pszFname, m_numRecords);
                    return false;
                }

                // Record offset is m_nFirstRecordPtr + (id - 1) * m_nRecordSize. Example: header
                // 129, record size 25, record 3 gives 129 + 50 = 179. The long casts keep large
                // files from overflowing int.
                m_fs.Seek((long)m_nFirstRecordPtr + (long)(nRecordId - 1) * m_nRecordSize, SeekOrigin.Begin);
                if (ReadFully(m_abyRecord, 0, m_nRecordSize) != m_nRecordSize)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                             "GetRecordBlock(): failed reading record {0} of {1}", nRecordId, m_pszFname);
                    return false;
                }
                // A record marked '*' is still loaded and its fields can be read; callers check
                // IsCurrentRecordDeleted.
                m_bCurRecordDeletedFlag = m_abyRecord[0] == '*';
            }
            else
            {
                // When writing, any id of 1 or more is accepted, including ids past the current
                // count.
                if (nRecordId < 1)
                    return false;

                // The first record fixes the layout, so m_nRecordSize is known before the buffer
                // is sized.
                if (!m_bWriteHeaderInitialized && WriteHeader() != 0)
                    return false;

                // A new zeroed buffer per record, so any field left unwritten stays as zero bytes.
                // A space flag marks the record as not deleted.
                m_abyRecord = new byte[m_nRecordSize];
                m_abyRecord[0] = (byte)' ';
                m_bCurRecordDeletedFlag = false;
            }

            m_nCurRecordId = nRecordId;
            // Fields start right after the flag byte.
            m_nCurPos = 1;
            return true;
        }

        public bool IsCurrentRecordDeleted()
        {
            return m_bCurRecordDeletedFlag;
        }

        /// <summary>
        /// Writes the record built by the field calls at its place.
        /// </summary>
        public int CommitRecordToFile()
        {
            // Needs a record started by GetRecordBlock on a file opened for writing.
            if (m_eAccessMode == TABAccess.TABRead || m_abyRecord == null || m_nCurRecordId < 1)
                return -1;

            try
            {
                m_fs.Seek((long)m_nFirstRecordPtr + (long)(m_nCurRecordId - 1) * m_nRecordSize, SeekOrigin.Begin);
                m_fs.Write(m_abyRecord, 0, m_nRecordSize);
            }
            catch (IOException)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Failed writing record {0} of {1}", m_nCurRecordId, m_pszFname);
                return -1;
            }

            // The count becomes the highest id committed. Committing record 5 first makes the
            // count 5, although records 1 to 4 were not written by this object.
            m_numRecords = Math.Max(m_numRecords, m_nCurRecordId);
            return 0;
        }

        #region Reading fields

        /// <summary>
        /// Copies the next nWidth bytes at the cursor and advances it. Returns null with an error
        /// when no record is selected or the field would run past the record end.
        /// </summary>
        private byte[] ReadBytes(int nWidth)
        {
            if (m_abyRecord == null || m_nCurRecordId < 1 || m_nCurPos + nWidth > m_nRecordSize)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "Can't read field value: file is not opened or no record selected.");
                return null;
            }

            byte[] abyValue = new byte[nWidth];
            Array.Copy(m_abyRecord, m_nCurPos, abyValue, 0, nWidth);
            m_nCurPos += nWidth;
            return abyValue;
        }

        /// <summary>
        /// The text of a Char field, up to its first NUL and without trailing spaces.
        /// </summary>
        public string ReadCharField(int nWidth)
        {
            // A failed read yields "".
            byte[] abyValue = ReadBytes(nWidth);
            if (abyValue == null)
                return "";

            // Text stops at the first NUL and trailing spaces are dropped, so NUL-padded and
            // space-padded values read the same.
            int nLen = Array.IndexOf(abyValue, (byte)0);
            return m_oEncoding.GetString(abyValue, 0, nLen < 0 ? nWidth : nLen).TrimEnd(' ');
        }

        public int ReadIntegerField(int nWidth)
        {
            // Binary readers ignore nWidth and always consume their type's fixed size. The cursor
            // stays on field boundaries only when the descriptor length matches, which
            // ValidateFieldInfoFromTAB checks.
            byte[] abyValue = ReadBytes(4);
            return abyValue == null ? 0 : BitConverter.ToInt32(abyValue, 0);
        }

        public short ReadSmallIntField(int nWidth)
        {
            byte[] abyValue = ReadBytes(2);
            // Consumes 2 bytes; a failed read yields 0.
            return abyValue == null ? (short)0 : BitConverter.ToInt16(abyValue, 0);
        }

        public double ReadFloatField(int nWidth)
        {
            byte[] abyValue = ReadBytes(8);
            // Consumes 8 bytes as a double; a failed read yields 0.0.
            return abyValue == null ? 0.0 : BitConverter.ToDouble(abyValue, 0);
        }

        /// <summary>
        /// "T" or "F".
        /// </summary>
        public string ReadLogicalField(int nWidth)
        {
            byte[] abyValue = ReadBytes(1);
            if (abyValue == null)
                return "";
            // Any byte other than 'T' or 't', including a blank or zero byte, reads as "F".
            return char.ToUpperInvariant((char)abyValue[0]) == 'T' ? "T" : "F";
        }

        /// <summary>
        /// The date as "YYYYMMDD", or "" for an empty date.
        /// </summary>
        public string ReadDateField(int nWidth)
        {
            byte[] abyValue = ReadBytes(4);
            if (abyValue == null)
                return "";

            // Year is an int16 at offset 0, month is byte 2 and day is byte 3. All three zero is
            // the empty date that WriteDateField stores for a blank value.
            int nYear = BitConverter.ToInt16(abyValue, 0);
            int nMonth = abyValue[2];
            int nDay = abyValue[3];
            if (nYear == 0 && nMonth == 0 && nDay == 0)
                return "";
            return string.Format(CultureInfo.InvariantCulture, "{0:0000}{1:00}{2:00}", nYear, nMonth, nDay);
        }

        /// <summary>
        /// The time as "HHMMSSmmm", or "" when it is not set (-1).
        /// </summary>
        public string ReadTimeField(int nWidth)
        {
            byte[] abyValue = ReadBytes(4);
            if (abyValue == null)
                return "";

            int nMS = BitConverter.ToInt32(abyValue, 0);
            // A negative value is the "not set" marker that WriteTimeField stores for an empty
            // time.
            if (nMS < 0)
                return "";
            return FormatTime(nMS);
        }

        private static string FormatTime(int nMS)
        {
            // Example: 45296789 ms gives hour 12, minute 754 % 60 = 34, second 45296 % 60 = 56 and
            // milli 789, so "123456789". Hours are not reduced modulo 24.
            int nHour = nMS / 3600000;
            int nMinute = nMS / 60000 % 60;
            int nSecond = nMS / 1000 % 60;
            int nMilli = nMS % 1000;
            return string.Format(CultureInfo.InvariantCulture, "{0:00}{1:00}{2:00}{3:000}", nHour, nMinute, nSecond, nMilli);
        }

        /// <summary>
        /// The date and time as "YYYYMMDDHHMMSSmmm", or "" for an empty value.
        /// </summary>
        public string ReadDateTimeField(int nWidth)
        {
            byte[] abyValue = ReadBytes(8);
            if (abyValue == null)
                return "";

            int nYear = BitConverter.ToInt16(abyValue, 0);
            int nMonth = abyValue[2];
            int nDay = abyValue[3];
            // The time sits in bytes 4-7. An empty date makes the whole value "" whatever the time
            // holds, and a negative time prints as 000000000.
            int nMS = BitConverter.ToInt32(abyValue, 4);
            if (nYear == 0 && nMonth == 0 && nDay == 0)
                return "";
            return string.Format(CultureInfo.InvariantCulture, "{0:0000}{1:00}{2:00}", nYear, nMonth, nDay) + FormatTime(Math.Max(nMS, 0));
        }

        /// <summary>
        /// The number of a Decimal field, 0 when it is blank.
        /// </summary>
        public double ReadDecimalField(int nWidth)
        {
            // Blank or unparsable text reads as 0, so it cannot be told apart from a stored zero.
            string pszValue = ReadCharField(nWidth).Trim();
            double dValue;
            if (pszValue.Length == 0 || !double.TryParse(pszValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
                return 0.0;
            return dValue;
        }

        /// <summary>
        /// Field nField of record nRecordId (from 1) as text, in the form the field type reads in.
        /// </summary>
        public string ReadFieldAsString(int nField, int nRecordId)
        {
            if (nField < 0 || nField >= m_numFields || !GetRecordBlock(nRecordId))
                return "";

            // Instead of the in-order field calls, the cursor jumps straight to field nField by
            // summing the widths of the earlier fields from offset 1.
            m_nCurPos = 1;
            for (int i = 0; i < nField; i++)
                m_nCurPos += m_pasFieldDef[i].byLength;

            int nWidth = GetFieldWidth(nField);
            // Dispatches on the native type set by AddField or ValidateFieldInfoFromTAB; numbers
            // are formatted with the invariant culture.
            switch (GetFieldType(nField))
            {
                case TABFieldType.TABFChar:
                    return ReadCharField(nWidth);
                case TABFieldType.TABFDecimal:
                    return ReadDecimalField(nWidth).ToString(CultureInfo.InvariantCulture);
                case TABFieldType.TABFInteger:
                    return ReadIntegerField(nWidth).ToString(CultureInfo.InvariantCulture);
                case TABFieldType.TABFSmallInt:
                    return ReadSmallIntField(nWidth).ToString(CultureInfo.InvariantCulture);
                case TABFieldType.TABFFloat:
                    return ReadFloatField(nWidth).ToString(CultureInfo.InvariantCulture);
                case TABFieldType.TABFLogical:
                    return ReadLogicalField(nWidth);
                case TABFieldType.TABFDate:
                    return ReadDateField(nWidth);
                case TABFieldType.TABFTime:
                    return ReadTimeField(nWidth);
                case TABFieldType.TABFDateTime:
                    return ReadDateTimeField(nWidth);
                default:
                    return "";
            }
        }

        #endregion

        #region Writing fields

        /// <summary>
        /// Copies at most nWidth bytes of the value and always advances by nWidth, so a shorter
        /// value leaves the rest of the field as it was in the buffer.
        /// </summary>
        private int WriteBytes(byte[] abyValue, int nWidth)
        {
            if (m_eAccessMode == TABAccess.TABRead || m_abyRecord == null || m_nCurPos + nWidth > m_nRecordSize)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "Can't write field value: GetRecordBlock() has not been called.");
                return -1;
            }

            Array.Copy(abyValue, 0, m_abyRecord, m_nCurPos, Math.Min(nWidth, abyValue.Length));
            m_nCurPos += nWidth;
            return 0;
        }

        private static int AddIndexEntry(TABINDFile poINDFile, int nIndexNo, byte[] pKey, int nRecordId)
        {
            // Index number 0 or less, or no index file, means the field is not indexed; that
            // counts as success.
            if (nIndexNo > 0 && poINDFile != null)
                return poINDFile.AddEntry(nIndexNo, pKey, nRecordId);
            return 0;
        }

        /// <summary>
        /// Writes the text padded with NUL bytes to the field width (longer text is cut).
        /// </summary>
        public int WriteCharField(string pszStr, int nWidth, TABINDFile poINDFile, int nIndexNo)
        {
            // The zeroed full-width buffer gives the NUL padding. Text longer than the field is
            // cut at nWidth bytes.
            byte[] abyValue = new byte[nWidth];
            byte[] abyStr = m_oEncoding.GetBytes(pszStr ?? "");
            Array.Copy(abyStr, abyValue, Math.Min(nWidth, abyStr.Length));

            if (WriteBytes(abyValue, nWidth) != 0)
                return -1;

            // The key is built from the whole string, not the cut bytes. The entry goes under
            // m_nCurRecordId, the record chosen by GetRecordBlock.
            if (nIndexNo > 0 && poINDFile != null)
                return AddIndexEntry(poINDFile, nIndexNo, poINDFile.BuildKey(nIndexNo, pszStr ?? ""), m_nCurRecordId);
            return 0;
        }

        public int WriteIntegerField(int nValue, TABINDFile poINDFile, int nIndexNo)
        {
            // Stored as 4 bytes in machine byte order; the same int is used to build the index
            // key.
            if (WriteBytes(BitConverter.GetBytes(nValue), 4) != 0)
                return -1;

            if (nIndexNo > 0 && poINDFile != null)
                return AddIndexEntry(poINDFile, nIndexNo, poINDFile.BuildKey(nIndexNo, nValue), m_nCurRecordId);
            return 0;
        }

        public int WriteSmallIntField(short nValue, TABINDFile poINDFile, int nIndexNo)
        {
            // Stored as 2 bytes; the key is built from the value widened to int.
            if (WriteBytes(BitConverter.GetBytes(nValue), 2) != 0)
                return -1;

            if (nIndexNo > 0 && poINDFile != null)
                return AddIndexEntry(poINDFile, nIndexNo, poINDFile.BuildKey(nIndexNo, (int)nValue), m_nCurRecordId);
            return 0;
        }

        public int WriteFloatField(double dValue, TABINDFile poINDFile, int nIndexNo)
        {
            // Stored as the 8 byte double; the key comes from the same value.
            if (WriteBytes(BitConverter.GetBytes(dValue), 8) != 0)
                return -1;

            if (nIndexNo > 0 && poINDFile != null)
                return AddIndexEntry(poINDFile, nIndexNo, poINDFile.BuildKey(nIndexNo, dValue), m_nCurRecordId);
            return 0;
        }

        /// <summary>
        /// Writes the number right-aligned with nPrecision decimals; a value too wide for the field
        /// is an error.
        /// </summary>
        public int WriteDecimalField(double dValue, int nWidth, int nPrecision, TABINDFile poINDFile, int nIndexNo)
        {
            // "F" formatting gives exactly nPrecision decimals. Example: 3.14159 with precision 2
            // gives "3.14", which a width of 8 pads to "    3.14". On the width error below, the
            // cursor does not move.
            string pszValue = dValue.ToString("F" + nPrecision, CultureInfo.InvariantCulture);
            if (pszValue.Length > nWidth)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_IllegalArg,
                         "Cannot format {0} as a {1}.{2} field", dValue, nWidth, nPrecision);
                return -1;
            }

            // Left padding with spaces right-aligns the number in the field.
            if (WriteBytes(Encoding.ASCII.GetBytes(pszValue.PadLeft(nWidth)), nWidth) != 0)
                return -1;

            if (nIndexNo > 0 && poINDFile != null)
                return AddIndexEntry(poINDFile, nIndexNo, poINDFile.BuildKey(nIndexNo, dValue), m_nCurRecordId);
            return 0;
        }

        /// <summary>
        /// Writes 'T' when the value starts with T, 't', 'Y' or '1', 'F' otherwise.
        /// </summary>
        public int WriteLogicalField(string pszValue, TABINDFile poINDFile, int nIndexNo)
        {
            // Only the first non-blank character counts. Null, empty or all-blank values write
            // 'F', and the index key is 1 for true, 0 for false.
            bool bValue = !string.IsNullOrEmpty(pszValue) && "TtYy1".IndexOf(pszValue.Trim().Length > 0 ? pszValue.Trim()[0] : ' ') >= 0;
            if (WriteBytes(new byte[] { (byte)(bValue ? 'T' : 'F') }, 1) != 0)
                return -1;

            if (nIndexNo > 0 && poINDFile != null)
                return AddIndexEntry(poINDFile, nIndexNo, poINDFile.BuildKey(nIndexNo, bValue ? 1 : 0), m_nCurRecordId);
            return 0;
        }

        /// <summary>
        /// Splits a date given as "YYYYMMDD", "YYYY/MM/DD", "DD/MM/YYYY" (or with '-' separators);
        /// an empty value is the empty date. Returns false for anything else.
        /// </summary>
        private static bool ParseDate(string pszValue, out int nYear, out int nMonth, out int nDay)
        {
            // An empty value returns success with year, month and day at 0, the empty date
            // ReadDateField reads back as "".
            nYear = nMonth = nDay = 0;
            string pszDate = (pszValue ?? "").Trim();
            if (pszDate.Length == 0)
                return true;

            // Eight leading digits are read as YYYYMMDD; anything after them, such as a time, is
            // ignored.
            if (pszDate.Length >= 8 && IsDigits(pszDate.Substring(0, 8)))
            {
                nYear = int.Parse(pszDate.Substring(0, 4), CultureInfo.InvariantCulture);
                nMonth = int.Parse(pszDate.Substring(4, 2), CultureInfo.InvariantCulture);
                nDay = int.Parse(pszDate.Substring(6, 2), CultureInfo.InvariantCulture);
                return true;
            }

            // Text after the first space is dropped, then '/' or '-' splits the rest. A 4-digit
            // first token means year-month-day and a 4-digit last token means day-month-year; any
            // other shape fails.
            string[] papszTok = pszDate.Split(' ')[0].Split('/', '-');
            if (papszTok.Length == 3 && IsDigits(papszTok[0]) && IsDigits(papszTok[1]) && IsDigits(papszTok[2]))
            {
                if (papszTok[0].Length == 4)
                {
                    nYear = int.Parse(papszTok[0], CultureInfo.InvariantCulture);
                    nMonth = int.Parse(papszTok[1], CultureInfo.InvariantCulture);
                    nDay = int.Parse(papszTok[2], CultureInfo.InvariantCulture);
                    return true;
                }
                if (papszTok[2].Length == 4)
                {
                    nYear = int.Parse(papszTok[2], CultureInfo.InvariantCulture);
                    nMonth = int.Parse(papszTok[1], CultureInfo.InvariantCulture);
                    nDay = int.Parse(papszTok[0], CultureInfo.InvariantCulture);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false for an empty string, so empty tokens from doubled separators fail parsing.
        /// </summary>
        private static bool IsDigits(string pszValue)
        {
            if (pszValue.Length == 0)
                return false;
            foreach (char c in pszValue)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reads "HHMMSSmmm" or "HH:MM:SS[.mmm]" as milliseconds; an empty value is -1.
        /// </summary>
        private static bool ParseTime(string pszValue, out int nMS)
        {
            // An empty value succeeds with -1, the "not set" time.
            nMS = -1;
            string pszTime = (pszValue ?? "").Trim();
            if (pszTime.Length == 0)
                return true;

            int nHour, nMinute, nSecond, nMilli = 0;
            // Six leading digits are HHMMSS; three more digits, if present, are the milliseconds.
            if (pszTime.Length >= 6 && IsDigits(pszTime.Substring(0, 6)))
            {
                nHour = int.Parse(pszTime.Substring(0, 2), CultureInfo.InvariantCulture);
                nMinute = int.Parse(pszTime.Substring(2, 2), CultureInfo.InvariantCulture);
                nSecond = int.Parse(pszTime.Substring(4, 2), CultureInfo.InvariantCulture);
                if (pszTime.Length >= 9 && IsDigits(pszTime.Substring(6, 3)))
                    nMilli = int.Parse(pszTime.Substring(6, 3), CultureInfo.InvariantCulture);
            }
            else
            {
                // Otherwise the value splits on ':' and '.'. The fraction is padded or cut to 3
                // digits, so ".5" gives 500 ms and ".12345" gives 123.
                string[] papszTok = pszTime.Split(':', '.');
                if (papszTok.Length < 3 || !IsDigits(papszTok[0]) || !IsDigits(papszTok[1]) || !IsDigits(papszTok[2]))
                    return false;
                nHour = int.Parse(papszTok[0], CultureInfo.InvariantCulture);
                nMinute = int.Parse(papszTok[1], CultureInfo.InvariantCulture);
                nSecond = int.Parse(papszTok[2], CultureInfo.InvariantCulture);
                if (papszTok.Length > 3 && IsDigits(papszTok[3]))
                    nMilli = int.Parse(papszTok[3].PadRight(3, '0').Substring(0, 3), CultureInfo.InvariantCulture);
            }

            // Example: "12:34:56.789" gives ((12 * 60 + 34) * 60 + 56) * 1000 + 789 = 45296789.
            nMS = ((nHour * 60 + nMinute) * 60 + nSecond) * 1000 + nMilli;
            return true;
        }

        public int WriteDateField(string pszValue, TABINDFile poINDFile, int nIndexNo)
        {
            int nYear, nMonth, nDay;
            if (!ParseDate(pszValue, out nYear, out nMonth, out nDay))
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_IllegalArg,
                         "Invalid date field value `{0}'.  Date field values must be in the format `YYYY/MM/DD', `DD/MM/YYYY' or `YYYYMMDD'",
                         pszValue);
                return -1;
            }

            // Same layout that ReadDateField decodes: int16 year, then month byte, then day byte.
            byte[] abyValue = new byte[4];
            Array.Copy(BitConverter.GetBytes((short)nYear), abyValue, 2);
            abyValue[2] = (byte)nMonth;
            abyValue[3] = (byte)nDay;
            if (WriteBytes(abyValue, 4) != 0)
                return -1;

            // The key packs year * 0x10000 + month * 0x100 + day into one int, so it orders like
            // the date; the empty date keys as 0.
            if (nIndexNo > 0 && poINDFile != null)
                return AddIndexEntry(poINDFile, nIndexNo, poINDFile.BuildKey(nIndexNo, nYear * 0x10000 + nMonth * 0x100 + nDay), m_nCurRecordId);
            return 0;
        }

        public int WriteTimeField(string pszValue, TABINDFile poINDFile, int nIndexNo)
        {
            int nMS;
            if (!ParseTime(pszValue, out nMS))
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_IllegalArg,
                         "Invalid time field value `{0}'.  Time field values must be in the format `HH:MM:SS' or `HHMMSSmmm'",
                         pszValue);
                return -1;
            }

            // An empty time writes -1, which ReadTimeField returns as "".
            if (WriteBytes(BitConverter.GetBytes(nMS), 4) != 0)
                return -1;

            if (nIndexNo > 0 && poINDFile != null)
                return AddIndexEntry(poINDFile, nIndexNo, poINDFile.BuildKey(nIndexNo, nMS), m_nCurRecordId);
            return 0;
        }

        /// <summary>
        /// Writes a date and time given as "YYYYMMDDHHMMSSmmm" or "YYYY/MM/DD HH:MM:SS".
        /// </summary>
        public int WriteDateTimeField(string pszValue, TABINDFile poINDFile, int nIndexNo)
        {
            string pszDateTime = (pszValue ?? "").Trim();
            string pszDate = pszDateTime, pszTime = "";
            // Splits at the first space into date and time. Otherwise an all-digit value longer
            // than 8 characters is cut after 8, so a 17-digit "YYYYMMDDHHMMSSmmm" gives 8 date and
            // 9 time digits; anything else is all date with an empty time (-1).
            int nSpace = pszDateTime.IndexOf(' ');
            if (nSpace > 0)
            {
                pszDate = pszDateTime.Substring(0, nSpace);
                pszTime = pszDateTime.Substring(nSpace + 1);
            }
            else if (pszDateTime.Length > 8 && IsDigits(pszDateTime))
            {
                pszDate = pszDateTime.Substring(0, 8);
                pszTime = pszDateTime.Substring(8);
            }

            int nYear, nMonth, nDay, nMS;
            if (!ParseDate(pszDate, out nYear, out nMonth, out nDay) || !ParseTime(pszTime, out nMS))
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_IllegalArg,
                         "Invalid date time field value `{0}'.  Date time field values must be in the format `YYYY/MM/DD HH:MM:SS' or `YYYYMMDDHHMMSSmmm'",
                         pszValue);
                return -1;
            }

            byte[] abyValue = new byte[8];
            Array.Copy(BitConverter.GetBytes((short)nYear), abyValue, 2);
            abyValue[2] = (byte)nMonth;
            abyValue[3] = (byte)nDay;
            // The time goes in bytes 4-7, after the 4 date bytes, as ReadDateTimeField reads it.
            Array.Copy(BitConverter.GetBytes(nMS), 0, abyValue, 4, 4);
            if (WriteBytes(abyValue, 8) != 0)
                return -1;

            // For an indexed DateTime field the value is already in the buffer and the cursor has
            // moved when -1 is returned.
            if (nIndexNo > 0)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                         "Indexes on fields of type DateTime not supported yet.");
                return -1;
            }
            return 0;
        }

        #endregion
    }
}
