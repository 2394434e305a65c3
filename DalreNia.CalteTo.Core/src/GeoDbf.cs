/*
 * Reads, edits and creates a dBase III table file and its .dbt memo file through a Stream opened
 * by Open, kept open until Close, and reached by seeking to byte positions. ReadHeader fills a
 * pair of parallel lists, columnNames and columnInfos, with each column's name, offset, width,
 * decimals and type letter; every record read or write turns a record number into a position from
 * headerLength and recordLength. Adding a column reads every record into memory, grows the record
 * layout and writes the whole file again. Memo text goes into 512-byte blocks appended to the memo
 * file, and the field keeps only the starting block number as text. The header's record count and
 * date are written again on each added record, on rewrites and on Flush, which Close calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Reads and writes a dBase III table (.dbf), the attribute file of a shape file, with its
    /// memo file (.dbt). Records and columns are numbered from 1 and column names are matched
    /// without regard to case. A deleted record keeps its place, marked '*', until Pack.
    /// </summary>
    internal class GeoDbf : IDisposable
    {
        /// <summary>
        /// The fixed 32-byte file header comes before the column descriptors, and each descriptor
        /// is 32 bytes too.
        /// </summary>
        private const int fileHeaderLength = 32;
        private const int fieldDescriptorLength = 32;
        /// <summary>
        /// A name gets 11 bytes in its descriptor, but at most 10 are used, so a zero byte can end
        /// it.
        /// </summary>
        private const int maxNameBytes = 10;
        private const int maxFieldWidth = 254;
        /// <summary>
        /// Memo file blocks are this long, and block 0 is the memo file's own header.
        /// </summary>
        private const int memoBlockLength = 512;
        /// <summary>
        /// This byte ends the list of descriptors; endOfFile marks the end of the records and of
        /// each memo.
        /// </summary>
        private const byte headerTerminator = 0x0D;
        private const byte endOfFile = 0x1A;
        /// <summary>
        /// Header byte 0 is plainVersion for a table without memo columns and memoVersion once any
        /// column is a memo.
        /// </summary>
        private const byte plainVersion = 0x03;
        private const byte memoVersion = 0x83;

        /// <summary>
        /// These four settings are read each time the file is opened or a field is converted, so
        /// changing them while open affects later calls only.
        /// </summary>
        private string pathFileName;
        private DbfReadWriteMode readWriteMode;
        private Encoding encoding;
        private CultureInfo cultureInfo;

        /// <summary>
        /// The table stream is null while closed; memoStream stays null when there is no memo
        /// column or no .dbt file.
        /// </summary>
        private Stream stream;
        private Stream memoStream;
        /// <summary>
        /// Zero means no column has been added yet to a table built in memory; AppendColumn and
        /// CreateDbfFile then set it.
        /// </summary>
        private byte version;
        private int recordCount;
        /// <summary>
        /// Records begin at byte headerLength; recordLength counts the one-byte deletion flag plus
        /// every field width.
        /// </summary>
        private int headerLength;
        private int recordLength;
        /// <summary>
        /// Parallel lists: entry i of each describes column number i + 1, and both are cleared and
        /// refilled together by ReadHeader.
        /// </summary>
        private List<string> columnNames;
        private List<DbfColumnInfo> columnInfos;

        /// <summary>
        /// An empty path, so PathFileName has to be set before Open.
        /// </summary>
        public GeoDbf()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Opens nothing yet: the file is read only after Open, in read-only mode with the system's
        /// default encoding.
        /// </summary>
        public GeoDbf(string pathFileName)
            : this(pathFileName, DbfReadWriteMode.ReadOnly)
        {
        }

        public GeoDbf(string pathFileName, DbfReadWriteMode readWriteMode)
            : this(pathFileName, readWriteMode, Encoding.Default, CultureInfo.InvariantCulture)
        {
        }

        /// <summary>
        /// The culture reads the numbers and dates given as text to WriteField and WriteRecord;
        /// the file itself always holds them in the invariant form.
        /// </summary>
        public GeoDbf(string pathFileName, DbfReadWriteMode readWriteMode, Encoding encoding, CultureInfo cultureInfo)
        {
            // Only stores the settings; no file is touched until Open or one of the static
            // creators.
            this.pathFileName = pathFileName;
            this.readWriteMode = readWriteMode;
            this.encoding = encoding;
            this.cultureInfo = cultureInfo;
            // Empty until ReadHeader or AppendColumn fills them, so ColumnCount is 0 before Open.
            columnNames = new List<string>();
            columnInfos = new List<DbfColumnInfo>();
        }

        /// <summary>
        /// Raised before the table and before the memo file are opened, with "DBF File" or "DBT
        /// File" as the stream type; a handler that sets AlternateStream supplies the stream in
        /// place of the file on disk.
        /// </summary>
        public event EventHandler<StreamLoadingEventArgs> StreamLoading;

        public string PathFileName
        {
            get { return pathFileName; }
            // Setting the path does not reopen anything; Open and the memo file lookup use the
            // value current at that moment.
            set { pathFileName = value; }
        }

        public DbfReadWriteMode ReadWriteMode
        {
            get { return readWriteMode; }
            // Opening decides the file access from this value, and every write checks it again
            // through CheckIsWritable.
            set { readWriteMode = value; }
        }

        public Encoding Encoding
        {
            get { return encoding; }
            // Used for column names, field text and memo text alike; a change takes effect on the
            // next read or write.
            set { encoding = value; }
        }

        public bool IsOpen
        {
            get { return stream != null; }
        }

        public int RecordCount
        {
            // Counts records marked deleted as well, until Pack drops them.
            get { return recordCount; }
        }

        public int ColumnCount
        {
            get { return columnNames.Count; }
        }

        #region Creating

        /// <summary>
        /// Writes an empty table with the given columns, and an empty memo file beside it when a
        /// column is a memo.
        /// </summary>
        public static void CreateDbfFile(string pathFileName, IEnumerable<DbfColumn> columns, OverwriteMode overwriteMode, Encoding encoding)
        {
            // An empty column list still gives a valid file: a header with no descriptors and
            // records one byte long.
            Validators.CheckParameterIsNotNullOrEmpty(pathFileName, "pathFileName");
            Validators.CheckParameterIsNotNull(columns, "columns");
            if (overwriteMode == OverwriteMode.DoNotOverwrite)
            {
                Validators.CheckFileIsNotExist(pathFileName);
            }

            // A table in memory only: AppendColumn builds the layout without a stream, which is
            // attached below just for writing the header.
            GeoDbf dbf = new GeoDbf(pathFileName, DbfReadWriteMode.ReadWrite, encoding, CultureInfo.InvariantCulture);
            foreach (DbfColumn column in columns)
            {
                dbf.AppendColumn(column.ColumnName, GetTypeCharacter(column.ColumnType), column.MaxLength, column.DecimalLength);
            }

            // Version 0 means the loop added no column; recordLength 1 leaves room for the
            // deletion flag of each record.
            if (dbf.version == 0)
            {
                dbf.version = plainVersion;
                dbf.recordLength = 1;
            }

            // FileMode.Create replaces an existing file, which is why DoNotOverwrite is checked
            // before this.
            using (FileStream file = new FileStream(pathFileName, FileMode.Create, FileAccess.ReadWrite))
            {
                dbf.stream = file;
                dbf.WriteHeader();
                // No records yet, so the end-of-file mark follows the header terminator directly.
                file.WriteByte(endOfFile);
                // The stream field is cleared before the using block closes the file, so the dbf
                // object holds no closed stream.
                dbf.stream = null;
            }

            // Version becomes memoVersion when any column is a memo, so exactly those tables get
            // the empty memo file.
            if (dbf.version == memoVersion)
            {
                CreateMemoFile(Path.ChangeExtension(pathFileName, ".dbt"));
            }
        }

        /// <summary>
        /// Copies of the columns whose names are cut to the 10 bytes dBase keeps and made unique,
        /// and whose widths are cut to 254.
        /// </summary>
        public static Collection<DbfColumn> GetValidColumns(IEnumerable<DbfColumn> columns, Encoding encoding)
        {
            // Copied to a list first so the columns are enumerated only once even though they are
            // read twice.
            List<DbfColumn> columnList = new List<DbfColumn>(columns);
            List<string> names = new List<string>();
            foreach (DbfColumn column in columnList)
            {
                names.Add(column.ColumnName);
            }
            Collection<string> validNames = GetValidColumnNames(names, encoding);

            Collection<DbfColumn> validColumns = new Collection<DbfColumn>();
            for (int i = 0; i < columnList.Count; i++)
            {
                DbfColumn column = columnList[i];
                // Each valid column is a new object, so the caller's columns stay unchanged.
                DbfColumn validColumn = new DbfColumn(validNames[i], column.ColumnType, column.Length, column.DecimalLength);
                // Length is lowered by however much MaxLength exceeds 254; for example a MaxLength
                // of 260 takes 6 off Length.
                if (validColumn.MaxLength > maxFieldWidth)
                {
                    validColumn.Length -= validColumn.MaxLength - maxFieldWidth;
                }
                validColumns.Add(validColumn);
            }
            return validColumns;
        }

        /// <summary>
        /// The names cut to the 10 bytes dBase keeps; a name that then repeats an earlier one
        /// ends in a number instead.
        /// </summary>
        public static Collection<string> GetValidColumnNames(IEnumerable<string> columnNames, Encoding encoding)
        {
            Collection<string> validNames = new Collection<string>();
            // Uniqueness is tested without regard to case, as GetColumnNumber matches names.
            HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string columnName in columnNames)
            {
                // Each name is cut by whole characters until its bytes in the given encoding fit
                // in 10.
                string name = CutToBytes(columnName ?? string.Empty, maxNameBytes, encoding);
                // The suffix grows until the name is new, and the base name is cut shorter to make
                // room for it; for example "Population" then "POPULATION2020" give "Population"
                // and "POPULATIO1", and a third clash gives "POPULATIO2".
                for (int i = 1; used.Contains(name); i++)
                {
                    string suffix = i.ToString(CultureInfo.InvariantCulture);
                    name = CutToBytes(columnName, maxNameBytes - suffix.Length, encoding) + suffix;
                }
                used.Add(name);
                validNames.Add(name);
            }
            return validNames;
        }

        #endregion

        #region Opening

        public void Open()
        {
            // Calling Open on an open table does nothing, and in particular does not read the
            // header again.
            if (stream != null)
            {
                return;
            }

            FileAccess fileAccess = readWriteMode == DbfReadWriteMode.ReadWrite ? FileAccess.ReadWrite : FileAccess.Read;
            // The file must exist unless a StreamLoading handler supplies a stream.
            stream = OpenStream(pathFileName, "DBF File", fileAccess);
            try
            {
                ReadHeader();
                // A memo column without a .dbt file beside the table still opens; its fields then
                // read as empty text.
                if (HasMemoColumn() && File.Exists(Path.ChangeExtension(pathFileName, ".dbt")))
                {
                    OpenMemoFile(false);
                }
            }
            catch
            {
                // Any failure while reading the header or opening the memo file closes what was
                // opened, so the object is left closed and Open can be tried again.
                Close();
                throw;
            }
        }

        public void Close()
        {
            if (stream != null)
            {
                // Flush comes first, so a table opened for writing gets its record count and date
                // written before the stream closes.
                Flush();
                stream.Close();
                stream = null;
            }
            if (memoStream != null)
            {
                memoStream.Close();
                memoStream = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Writes the header, with the record count and today's date.
        /// </summary>
        public void Flush()
        {
            // Read-only tables are never written to; for them Flush does nothing.
            if (stream != null && readWriteMode == DbfReadWriteMode.ReadWrite)
            {
                // The whole header is written again, which also refreshes the date of last update
                // in bytes 1 to 3.
                WriteHeader();
                stream.Flush();
                if (memoStream != null)
                {
                    memoStream.Flush();
                }
            }
        }

        #endregion

        #region Columns

        public DbfColumn GetColumn(int columnNumber)
        {
            CheckColumnNumber(columnNumber);
            // Character columns have their decimals folded into the size by ReadHeader, so they
            // always report 0 decimals here.
            DbfColumnInfo info = columnInfos[columnNumber - 1];
            DbfColumnType columnType = GetColumnType((char)info.ByteType);
            // For a number column the stored width includes the decimals and the separator: a
            // width of 10 with 2 decimals gives a length of 7.
            int length = info.Decimals > 0 ? info.Size - info.Decimals - 1 : info.Size;
            return new DbfColumn(columnNames[columnNumber - 1], columnType, length, columnType == DbfColumnType.Character ? 0 : info.Decimals);
        }

        public DbfColumn GetColumn(string columnName)
        {
            return GetColumn(GetExistingColumnNumber(columnName));
        }

        public string GetColumnName(int columnNumber)
        {
            CheckColumnNumber(columnNumber);
            return columnNames[columnNumber - 1];
        }

        /// <summary>
        /// The number of the column, from 1, or -1 when there is none of that name.
        /// </summary>
        public int GetColumnNumber(string columnName)
        {
            // A linear, case-insensitive search; the first matching column wins.
            int index = columnNames.FindIndex(name => string.Equals(name, columnName, StringComparison.OrdinalIgnoreCase));
            return index < 0 ? -1 : index + 1;
        }

        public void AddStringField(string columnName, int length)
        {
            // All the Add methods need a writable open table, because AddColumn rewrites every
            // record with the new field added blank at its end.
            AddColumn(columnName, 'C', length, 0);
        }

        public void AddIntField(string columnName, int length)
        {
            AddColumn(columnName, 'N', length, 0);
        }

        /// <summary>
        /// totalLength is the whole width of the field, decimals and separator included.
        /// </summary>
        public void AddDoubleColumn(string columnName, int totalLength, int decimalLength)
        {
            AddColumn(columnName, 'N', totalLength, decimalLength);
        }

        public void AddBoolColumn(string columnName)
        {
            // A logical field holds one letter, T, F or ?; a date field holds yyyyMMdd, eight
            // characters.
            AddColumn(columnName, 'L', 1, 0);
        }

        public void AddDateField(string columnName)
        {
            AddColumn(columnName, 'D', 8, 0);
        }

        /// <summary>
        /// length is the width of the field that holds the memo's block number.
        /// </summary>
        public void AddMemoField(string columnName, int length)
        {
            AddColumn(columnName, 'M', length, 0);
        }

        public void UpdateColumnName(int columnNumber, string newColumnName)
        {
            CheckIsWritable();
            CheckColumnNumber(columnNumber);
            CheckColumnName(newColumnName);
            // Only the name changes, and the column count stays the same, so the header keeps its
            // length and the records do not move.
            columnNames[columnNumber - 1] = newColumnName;
            WriteHeader();
        }

        #endregion

        #region Records

        /// <summary>
        /// The text of the field, trimmed; a memo field gives the memo's text.
        /// </summary>
        public string ReadFieldAsString(int recordNumber, string columnName)
        {
            // The column is checked before the record, so a bad name throws ArgumentException even
            // when the record number is out of range.
            int columnNumber = GetExistingColumnNumber(columnName);
            CheckRecordNumber(recordNumber);
            return ReadFieldAsString(ReadRawRecord(recordNumber), columnNumber);
        }

        public Dictionary<string, string> ReadRecordAsString(int recordNumber)
        {
            CheckRecordNumber(recordNumber);
            byte[] record = ReadRawRecord(recordNumber);
            // The dictionary matches names without regard to case, as the table does.
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i <= columnNames.Count; i++)
            {
                values[columnNames[i - 1]] = ReadFieldAsString(record, i);
            }
            return values;
        }

        /// <summary>
        /// The fields as values: text for character and memo fields, double for numbers, bool
        /// for logical fields and DateTime for dates; an empty field gives null.
        /// </summary>
        public Dictionary<string, object> ReadRecord(int recordNumber)
        {
            CheckRecordNumber(recordNumber);
            byte[] record = ReadRawRecord(recordNumber);
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i <= columnNames.Count; i++)
            {
                string text = ReadFieldAsString(record, i);
                object value = text;
                // Character and memo fields stay as text, so they give an empty string rather than
                // null when blank.
                switch ((char)columnInfos[i - 1].ByteType)
                {
                    case 'N':
                    case 'F':
                        double number;
                        // Text that does not parse, a blank field among it, gives null rather than
                        // 0.
                        value = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : null;
                        break;
                    case 'L':
                        // Only the first letter counts: T, t, Y and y give true, any other letter
                        // gives false, and a blank or "?" gives null.
                        value = text.Length == 0 || text == "?" ? null : (object)("TtYy".IndexOf(text[0]) >= 0);
                        break;
                    case 'D':
                        DateTime date;
                        // Only the stored yyyyMMdd form is accepted; "20240131" gives that day,
                        // and a blank or other text gives null.
                        value = DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? (object)date : null;
                        break;
                }
                values[columnNames[i - 1]] = value;
            }
            return values;
        }

        /// <summary>
        /// Writes one field. Writing to the record after the last adds that record first.
        /// </summary>
        public void WriteField(int recordNumber, string columnName, object value)
        {
            CheckIsWritable();
            int columnNumber = GetExistingColumnNumber(columnName);
            // Only the record right after the last may be added this way; any higher number still
            // fails the check below.
            if (recordNumber == recordCount + 1)
            {
                // The blank record is added before the value is formatted, so a value that cannot
                // be formatted leaves that blank record in the table.
                AddEmptyRecord();
            }
            CheckRecordNumber(recordNumber);

            DbfColumnInfo info = columnInfos[columnNumber - 1];
            byte[] bytes = FormatField(columnNumber, value);
            // Offsets count from the start of the record, where byte 0 is the deletion flag, so
            // the first field starts at offset 1.
            stream.Seek(GetRecordPosition(recordNumber) + info.Offset, SeekOrigin.Begin);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Writes the values of a whole record, in column order. Writing the record after the
        /// last adds it.
        /// </summary>
        public void WriteRecord(int recordNumber, object[] values)
        {
            Validators.CheckParameterIsNotNull(values, "values");
            // Extra values beyond the column count are ignored, and columns without a value keep
            // what they had, blank for a new record.
            for (int i = 0; i < values.Length && i < columnNames.Count; i++)
            {
                // Only the first call can add the record; after it recordNumber equals
                // recordCount, so later fields go into the same record.
                WriteField(recordNumber, columnNames[i], values[i]);
            }
            // With no values the loop adds nothing, so the new record is added here directly.
            if (values.Length == 0 && recordNumber == recordCount + 1)
            {
                AddEmptyRecord();
            }
        }

        /// <summary>
        /// Adds a record with every field blank.
        /// </summary>
        public void AddEmptyRecord()
        {
            CheckIsWritable();
            // All spaces, including byte 0, so the new record is not marked deleted.
            byte[] record = new byte[recordLength + 1];
            for (int i = 0; i < recordLength; i++)
            {
                record[i] = (byte)' ';
            }
            // The end-of-file mark after the record is overwritten by the next record added, so it
            // always follows the last record.
            record[recordLength] = endOfFile;

            stream.Seek(GetRecordPosition(recordCount + 1), SeekOrigin.Begin);
            stream.Write(record, 0, record.Length);
            recordCount++;
            // Only the four count bytes of the header are written, not the whole header.
            WriteRecordCount();
        }

        /// <summary>
        /// Marks the record deleted; it keeps its place until Pack.
        /// </summary>
        public void DeleteRecord(int recordNumber)
        {
            CheckIsWritable();
            CheckRecordNumber(recordNumber);
            stream.Seek(GetRecordPosition(recordNumber), SeekOrigin.Begin);
            // A deleted record can still be read and written; only Pack removes it.
            stream.WriteByte((byte)'*');
        }

        /// <summary>
        /// Drops the records marked deleted.
        /// </summary>
        public void Pack()
        {
            CheckIsWritable();
            // Every kept record is held in memory while the file is rewritten.
            List<byte[]> kept = new List<byte[]>();
            for (int i = 1; i <= recordCount; i++)
            {
                byte[] record = ReadRawRecord(i);
                if (record[0] != (byte)'*')
                {
                    kept.Add(record);
                }
            }
            // The memo file is not changed, so memo blocks used by dropped records stay in it.
            RewriteRecords(kept);
        }

        #endregion

        #region Private

        private Stream OpenStream(string path, string streamType, FileAccess fileAccess)
        {
            // The same arguments object goes to the handler, which may set AlternateStream.
            StreamLoadingEventArgs e = new StreamLoadingEventArgs(path, streamType, null, FileMode.Open, fileAccess);
            EventHandler<StreamLoadingEventArgs> handler = StreamLoading;
            if (handler != null)
            {
                handler(this, e);
            }
            if (e.AlternateStream != null)
            {
                return e.AlternateStream;
            }

            Validators.CheckFileIsExist(path);
            // FileShare.ReadWrite lets other readers and writers open the same file while it is
            // open here.
            return new FileStream(path, FileMode.Open, fileAccess, FileShare.ReadWrite);
        }

        private void ReadHeader()
        {
            // Record count is bytes 4 to 7, header length bytes 8 and 9, and record length bytes
            // 10 and 11, all little-endian.
            byte[] header = ReadBytes(0, fileHeaderLength);
            version = header[0];
            recordCount = BitConverter.ToInt32(header, 4);
            headerLength = BitConverter.ToUInt16(header, 8);
            recordLength = BitConverter.ToUInt16(header, 10);

            columnNames.Clear();
            columnInfos.Clear();
            int offset = 1;
            // Descriptors are read until the terminator byte or until a whole descriptor no longer
            // fits before headerLength.
            for (int position = fileHeaderLength; position + fieldDescriptorLength <= headerLength; position += fieldDescriptorLength)
            {
                byte[] descriptor = ReadBytes(position, fieldDescriptorLength);
                if (descriptor[0] == headerTerminator)
                {
                    break;
                }

                // The name ends at the first zero byte among its first 11 bytes; with no zero all
                // 11 bytes are taken and the result is trimmed.
                int nameLength = Array.IndexOf(descriptor, (byte)0, 0, maxNameBytes + 1);
                string name = encoding.GetString(descriptor, 0, nameLength < 0 ? maxNameBytes + 1 : nameLength).Trim();
                char type = (char)descriptor[11];
                int size = descriptor[16];
                int decimals = descriptor[17];
                // A character field keeps the high byte of its width in the decimals byte: size 44
                // with decimals 1 gives a width of 300.
                if (type == 'C')
                {
                    size += decimals * 256;
                    decimals = 0;
                }

                columnNames.Add(name);
                // Offsets are added up from the widths, starting at 1 after the deletion flag,
                // rather than read from the descriptors.
                columnInfos.Add(new DbfColumnInfo { Offset = offset, Size = size, Decimals = decimals, ByteType = (byte)type });
                offset += size;
            }
        }

        private void WriteHeader()
        {
            // Called also by Flush and RewriteRecords, so every header write needs a writable open
            // stream.
            CheckIsWritable();
            DateTime today = DateTime.Today;
            // The length follows from the column count: three columns give 32 + 96 + 1 = 129
            // bytes, and records begin right after.
            headerLength = fileHeaderLength + fieldDescriptorLength * columnNames.Count + 1;

            byte[] header = new byte[headerLength];
            header[0] = version;
            // The date of last update is kept as years since 1900, month and day, one byte each.
            header[1] = (byte)(today.Year - 1900);
            header[2] = (byte)today.Month;
            header[3] = (byte)today.Day;
            BitConverter.GetBytes(recordCount).CopyTo(header, 4);
            BitConverter.GetBytes((ushort)headerLength).CopyTo(header, 8);
            BitConverter.GetBytes((ushort)recordLength).CopyTo(header, 10);

            for (int i = 0; i < columnNames.Count; i++)
            {
                int position = fileHeaderLength + fieldDescriptorLength * i;
                DbfColumnInfo info = columnInfos[i];
                byte[] name = encoding.GetBytes(columnNames[i]);
                // Names longer than 10 bytes are cut; the rest of the 32 bytes stays zero, which
                // also ends the name for ReadHeader.
                Array.Copy(name, 0, header, position, Math.Min(name.Length, maxNameBytes));
                header[position + 11] = info.ByteType;
                BitConverter.GetBytes(info.Offset).CopyTo(header, position + 12);
                header[position + 16] = (byte)info.Size;
                header[position + 17] = (byte)info.Decimals;
            }
            header[headerLength - 1] = headerTerminator;

            // After this write the stream stands at headerLength, where RewriteRecords writes the
            // first record.
            stream.Seek(0, SeekOrigin.Begin);
            stream.Write(header, 0, header.Length);
        }

        private void WriteRecordCount()
        {
            // Bytes 4 to 7 of the header hold the record count.
            stream.Seek(4, SeekOrigin.Begin);
            stream.Write(BitConverter.GetBytes(recordCount), 0, 4);
        }

        /// <summary>
        /// Adds the column to the layout; an open table with records is rewritten with the new
        /// field blank in each record.
        /// </summary>
        private void AddColumn(string columnName, char type, int width, int decimals)
        {
            CheckIsWritable();
            List<byte[]> records = new List<byte[]>();
            // The records are read with the old layout before the column changes recordLength.
            for (int i = 1; i <= recordCount; i++)
            {
                records.Add(ReadRawRecord(i));
            }

            AppendColumn(columnName, type, width, decimals);
            if (type == 'M' && memoStream == null)
            {
                // A first memo column on an open table opens the memo file, creating it when
                // missing.
                OpenMemoFile(true);
            }

            for (int i = 0; i < records.Count; i++)
            {
                byte[] record = new byte[recordLength];
                // Each old record is copied to the front of a longer one and the new field's bytes
                // at the end are spaces: growing 21 bytes by a width of 10 fills bytes 21 to 30.
                for (int j = records[i].Length; j < recordLength; j++)
                {
                    record[j] = (byte)' ';
                }
                records[i].CopyTo(record, 0);
                records[i] = record;
            }
            RewriteRecords(records);
        }

        private void AppendColumn(string columnName, char type, int width, int decimals)
        {
            // The name must be non-empty and fit in 10 bytes; width must be from 1 to 254.
            CheckColumnName(columnName);
            if (width < 1 || width > maxFieldWidth)
            {
                throw new ArgumentOutOfRangeException("columnName", ExceptionDescription.DbfColumnIsTooLong);
            }

            // The first column leaves byte 0 of each record for the deletion flag.
            if (recordLength == 0)
            {
                recordLength = 1;
            }
            columnNames.Add(columnName);
            // The new field starts where the record used to end.
            columnInfos.Add(new DbfColumnInfo { Offset = recordLength, Size = width, Decimals = decimals, ByteType = (byte)type });
            recordLength += width;
            // A memo column sets memoVersion; other columns set plainVersion only when no version
            // is set yet, so a later non-memo column keeps memoVersion.
            if (type == 'M')
            {
                version = memoVersion;
            }
            else if (version == 0)
            {
                version = plainVersion;
            }
        }

        private void RewriteRecords(List<byte[]> records)
        {
            // The count is set before WriteHeader, so the header carries the new count.
            recordCount = records.Count;
            WriteHeader();
            foreach (byte[] record in records)
            {
                stream.Write(record, 0, record.Length);
            }
            stream.WriteByte(endOfFile);
            // The file is cut just after the end-of-file mark, so a shorter table leaves no old
            // bytes behind.
            stream.SetLength(stream.Position);
        }

        private string ReadFieldAsString(byte[] record, int columnNumber)
        {
            DbfColumnInfo info = columnInfos[columnNumber - 1];
            // Spaces and zero bytes are trimmed from both ends of the field.
            string text = encoding.GetString(record, info.Offset, info.Size).Trim(' ', '\0');
            if ((char)info.ByteType == 'M')
            {
                int block;
                // A memo field holds its starting block as text; a blank, zero or non-numeric
                // value gives empty text without reading the memo file.
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out block) && block > 0 ? ReadMemo(block) : string.Empty;
            }
            return text;
        }

        /// <summary>
        /// The field's bytes for the value: text is cut to the width, numbers are written with
        /// the column's decimals and right-aligned, and an empty value leaves the field blank.
        /// </summary>
        private byte[] FormatField(int columnNumber, object value)
        {
            DbfColumnInfo info = columnInfos[columnNumber - 1];
            string columnName = columnNames[columnNumber - 1];
            // Non-string values become text in the table's culture first; the switch below reads
            // that text in the same culture where it needs to.
            string text = value == null ? string.Empty : Convert.ToString(value, cultureInfo);
            bool rightAligned = false;

            // An empty text leaves the field all spaces for every type; for a memo no memo is
            // written.
            if (text.Length > 0)
            {
                switch ((char)info.ByteType)
                {
                    case 'N':
                    case 'F':
                        text = FormatNumber(value, text, info.Decimals, columnName);
                        // Numbers and memo block numbers are right-aligned and must fit whole;
                        // character, logical and date text is left-aligned and cut to the width.
                        rightAligned = true;
                        break;
                    case 'L':
                        text = FormatLogical(value, text);
                        break;
                    case 'D':
                        text = FormatDate(value, text);
                        break;
                    case 'M':
                        if (memoStream == null)
                        {
                            OpenMemoFile(true);
                        }
                        // The field keeps the number of the block where the memo was appended.
                        text = WriteMemo(text).ToString(CultureInfo.InvariantCulture);
                        rightAligned = true;
                        break;
                }
            }

            byte[] textBytes = encoding.GetBytes(text);
            if (textBytes.Length > info.Size && rightAligned)
            {
                throw new ArgumentException(ExceptionDescription.DbfValueIsTooLong, columnName);
            }

            byte[] bytes = new byte[info.Size];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)' ';
            }
            int length = Math.Min(textBytes.Length, info.Size);
            // Example: "12.50" in a field of width 8 becomes three spaces then "12.50"; "ABC" in
            // width 5 becomes "ABC" and two spaces.
            Array.Copy(textBytes, 0, bytes, rightAligned ? info.Size - length : 0, length);
            return bytes;
        }

        private string FormatNumber(object value, string text, int decimals, string columnName)
        {
            decimal number;
            // Numbers and other convertible values skip text parsing; strings are parsed in the
            // table's culture, then in the invariant culture.
            if (value is IConvertible && !(value is string))
            {
                number = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            else if (!decimal.TryParse(text, NumberStyles.Float, cultureInfo, out number)
                && !decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                throw new ArgumentException(ExceptionDescription.TheFieldTtypeShouldBeNumeric, columnName);
            }
            // Rounding halves away from zero, then writing with a point and exactly the column's
            // decimals: 2.345 with 2 decimals gives "2.35", and 7 with 0 decimals gives "7".
            return Math.Round(number, decimals, MidpointRounding.AwayFromZero).ToString("F" + decimals.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        private static string FormatLogical(object value, string text)
        {
            if (value is bool)
            {
                return (bool)value ? "T" : "F";
            }
            // Text is matched without regard to case or surrounding spaces, and text that is
            // neither true nor false is stored as "?".
            switch (text.Trim().ToUpperInvariant())
            {
                case "T":
                case "TRUE":
                case "Y":
                case "YES":
                case "1":
                    return "T";
                case "F":
                case "FALSE":
                case "N":
                case "NO":
                case "0":
                    return "F";
                default:
                    return "?";
            }
        }

        private string FormatDate(object value, string text)
        {
            DateTime date;
            if (value is DateTime)
            {
                date = (DateTime)value;
            }
            else if (!DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                date = DateTime.Parse(text, cultureInfo);
            }
            return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        private static DbfColumnType GetColumnType(char type)
        {
            switch (type)
            {
                case 'N':
                    return DbfColumnType.Numeric;
                case 'F':
                    return DbfColumnType.Float;
                case 'L':
                    return DbfColumnType.Logical;
                case 'D':
                    return DbfColumnType.Date;
                case 'M':
                    return DbfColumnType.Memo;
                // Any letter not listed, 'C' included, reads as a character column.
                default:
                    return DbfColumnType.Character;
            }
        }

        /// <summary>
        /// The dBase III type letter of a column type; the types dBase III lacks are kept as their
        /// text form.
        /// </summary>
        private static char GetTypeCharacter(DbfColumnType columnType)
        {
            switch (columnType)
            {
                case DbfColumnType.Double:
                case DbfColumnType.Integer:
                case DbfColumnType.Numeric:
                case DbfColumnType.IntegerInBinary:
                case DbfColumnType.DoubleInBinary:
                    return 'N';
                case DbfColumnType.Float:
                    return 'F';
                case DbfColumnType.Logical:
                    return 'L';
                case DbfColumnType.Date:
                case DbfColumnType.DateTime:
                    return 'D';
                case DbfColumnType.Memo:
                    return 'M';
                default:
                    return 'C';
            }
        }

        private static string CutToBytes(string text, int maxBytes, Encoding encoding)
        {
            // Characters are removed from the end one at a time until the encoded bytes fit: a
            // 12-letter ASCII name cut to 10 loses its last 2 letters.
            while (encoding.GetByteCount(text) > maxBytes)
            {
                text = text.Substring(0, text.Length - 1);
            }
            return text;
        }

        private void CheckColumnName(string columnName)
        {
            Validators.CheckParameterIsNotNullOrEmpty(columnName, "columnName");
            // The limit is in bytes of the table's encoding, so a name of fewer than 10 characters
            // can still be too long.
            if (encoding.GetByteCount(columnName) > maxNameBytes)
            {
                throw new ArgumentException(ExceptionDescription.DbfColumnIsTooLong, "columnName");
            }
        }

        private int GetExistingColumnNumber(string columnName)
        {
            int columnNumber = GetColumnNumber(columnName);
            if (columnNumber == -1)
            {
                throw new ArgumentException(ExceptionDescription.DbfColumnDoesNotExist, columnName);
            }
            return columnNumber;
        }

        private void CheckColumnNumber(int columnNumber)
        {
            if (columnNumber < 1 || columnNumber > columnNames.Count)
            {
                throw new ArgumentOutOfRangeException("columnNumber", ExceptionDescription.ColumnNumberExceedTotalRowCount);
            }
        }

        private void CheckRecordNumber(int recordNumber)
        {
            if (recordNumber < 1 || recordNumber > recordCount)
            {
                throw new ArgumentOutOfRangeException("recordNumber", ExceptionDescription.RowNumberExceedTotalRowCount);
            }
        }

        private void CheckIsWritable()
        {
            // Writing needs read-write mode, an open table and a stream that allows writing, which
            // also rules out a read-only alternate stream.
            if (readWriteMode != DbfReadWriteMode.ReadWrite || stream == null || !stream.CanWrite)
            {
                throw new InvalidOperationException(ExceptionDescription.StreamIsNotWritable);
            }
        }

        private bool HasMemoColumn()
        {
            return columnInfos.Exists(info => info.ByteType == (byte)'M');
        }

        private long GetRecordPosition(int recordNumber)
        {
            // The product is taken as long so large tables do not overflow: with a 129-byte header
            // and 31-byte records, record 3 starts at byte 191.
            return headerLength + (long)(recordNumber - 1) * recordLength;
        }

        private byte[] ReadRawRecord(int recordNumber)
        {
            return ReadBytes(GetRecordPosition(recordNumber), recordLength);
        }

        private byte[] ReadBytes(long position, int length)
        {
            return ReadBytes(stream, position, length);
        }

        private static byte[] ReadBytes(Stream source, long position, int length)
        {
            byte[] bytes = new byte[length];
            source.Seek(position, SeekOrigin.Begin);
            int read = 0;
            // Read may return fewer bytes than asked, so it loops; at the end of the stream it
            // stops and the rest of the array stays zero.
            while (read < length)
            {
                int n = source.Read(bytes, read, length - read);
                if (n <= 0)
                {
                    break;
                }
                read += n;
            }
            return bytes;
        }

        #endregion

        #region Memo file

        /// <summary>
        /// A dBase III memo file: a 512-byte header whose first 4 bytes give the next free block,
        /// then 512-byte blocks; each memo ends with two 0x1A bytes.
        /// </summary>
        private static void CreateMemoFile(string memoPathFileName)
        {
            byte[] header = new byte[memoBlockLength];
            // The next free block starts as 1, because block 0 is this header.
            BitConverter.GetBytes(1).CopyTo(header, 0);
            File.WriteAllBytes(memoPathFileName, header);
        }

        private void OpenMemoFile(bool createWhenMissing)
        {
            string memoPathFileName = Path.ChangeExtension(pathFileName, ".dbt");
            // Only callers that add memo data create the file; opening a table never creates it.
            if (createWhenMissing && !File.Exists(memoPathFileName))
            {
                CreateMemoFile(memoPathFileName);
            }
            FileAccess fileAccess = readWriteMode == DbfReadWriteMode.ReadWrite ? FileAccess.ReadWrite : FileAccess.Read;
            memoStream = OpenStream(memoPathFileName, "DBT File", fileAccess);
        }

        private string ReadMemo(int block)
        {
            if (memoStream == null)
            {
                return string.Empty;
            }

            List<byte> bytes = new List<byte>();
            // Memo text runs from its block start to the first 0x1A byte or the end of the stream.
            memoStream.Seek((long)block * memoBlockLength, SeekOrigin.Begin);
            int current;
            while ((current = memoStream.ReadByte()) >= 0 && current != endOfFile)
            {
                bytes.Add((byte)current);
            }
            return encoding.GetString(bytes.ToArray());
        }

        private int WriteMemo(string text)
        {
            // The header's first four bytes give the next free block, where this memo is appended.
            int block = BitConverter.ToInt32(ReadBytes(memoStream, 0, 4), 0);
            byte[] textBytes = encoding.GetBytes(text);
            // The text and its two end marks are rounded up to whole blocks, plus one when they
            // fill the last block exactly: 100 bytes take 1 block, 510 bytes take 2.
            int blockCount = (textBytes.Length + 2) / memoBlockLength + 1;
            byte[] blocks = new byte[blockCount * memoBlockLength];
            textBytes.CopyTo(blocks, 0);
            blocks[textBytes.Length] = endOfFile;
            blocks[textBytes.Length + 1] = endOfFile;

            memoStream.Seek((long)block * memoBlockLength, SeekOrigin.Begin);
            memoStream.Write(blocks, 0, blocks.Length);
            memoStream.Seek(0, SeekOrigin.Begin);
            // The next free block moves past this memo; blocks of older memos are never used
            // again.
            memoStream.Write(BitConverter.GetBytes(block + blockCount), 0, 4);
            return block;
        }

        #endregion
    }
}
