/*
 * Keeps the index of a shape file in memory and on disk: after the header, one 8-byte entry per
 * record. Open reads the header and then every entry into two parallel lists. AddEntry,
 * UpdateEntry and ShiftOffsets change the lists and write each changed entry straight to the
 * stream. The header is written only by Flush, which Close calls. Record numbers are 1-based and
 * map to list index recordNumber - 1. ReadEntries and the entry writers throw
 * InvalidOperationException until Open has set the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The .shx file of a shape file: its header and, per record, the record's offset in the .shp
    /// file and its content length, both in 16-bit words and big-endian. The entries are held in
    /// memory while the file is open.
    /// </summary>
    internal class ShxFile
    {
        /// <summary>
        /// Bytes per entry: one 4-byte offset and one 4-byte content length.
        /// </summary>
        private const int entryLength = 8;

        private Stream stream;
        /// <summary>
        /// Flush rewrites the header only when the stream was opened for more than reading.
        /// </summary>
        private bool isWritable;
        /// <summary>
        /// offsets and contentLengths always grow and shrink together, so one index addresses both
        /// halves of an entry.
        /// </summary>
        private List<int> offsets;
        private List<int> contentLengths;

        public ShxFile()
        {
            FileHeader = new ShapeFileHeader();
            offsets = new List<int>();
            contentLengths = new List<int>();
        }

        public event EventHandler<StreamLoadingEventArgs> StreamLoading;

        public string PathFilename { get; set; }

        public ShapeFileHeader FileHeader { get; set; }

        public bool IsOpen
        {
            get { return stream != null; }
        }

        public int RecordCount
        {
            get { return offsets.Count; }
        }

        public void Open(FileAccess fileAccess)
        {
            stream = ShapeFile.OpenStream(PathFilename, "SHX File", fileAccess, OnStreamLoading);
            isWritable = fileAccess != FileAccess.Read;
            // The header is read first, which also positions the stream, and then ReadEntries
            // seeks past it on its own.
            FileHeader.Read(stream);
            ReadEntries();
        }

        public void Close()
        {
            // Close writes the header before it closes the stream, and clears the entries even
            // when nothing was open.
            if (stream != null)
            {
                Flush();
                stream.Close();
                stream = null;
            }
            offsets.Clear();
            contentLengths.Clear();
        }

        public void Flush()
        {
            if (stream != null && isWritable)
            {
                FileHeader.Write(stream);
                stream.Flush();
            }
        }

        /// <summary>
        /// Reloads the entries from the file.
        /// </summary>
        public void ReadEntries()
        {
            CheckIsOpen();
            offsets.Clear();
            contentLengths.Clear();

            // Any trailing bytes short of a whole entry are ignored; a file 20 bytes past the
            // header gives 2 entries.
            int count = (int)((stream.Length - ShapeFileHeader.HeaderLength) / entryLength);
            byte[] bytes = new byte[count * entryLength];
            stream.Seek(ShapeFileHeader.HeaderLength, SeekOrigin.Begin);
            int read = 0;
            // Stream.Read may return fewer bytes than asked for, so it is called until the buffer
            // is full or the stream ends. On an early end the rest of the buffer stays zero and
            // gives entries of offset 0 and length 0.
            while (read < bytes.Length)
            {
                int n = stream.Read(bytes, read, bytes.Length - read);
                if (n <= 0)
                {
                    break;
                }
                read += n;
            }

            for (int i = 0; i < count; i++)
            {
                offsets.Add(ShapeFileRecordReader.ReadBigEndianInt32(bytes, i * entryLength));
                contentLengths.Add(ShapeFileRecordReader.ReadBigEndianInt32(bytes, i * entryLength + 4));
            }
        }

        public int GetOffset(int recordNumber)
        {
            // A recordNumber of 0 or above RecordCount throws ArgumentOutOfRangeException from the
            // list indexer.
            return offsets[recordNumber - 1];
        }

        public int GetContentLength(int recordNumber)
        {
            return contentLengths[recordNumber - 1];
        }

        public void AddEntry(int offset, int contentLength)
        {
            offsets.Add(offset);
            contentLengths.Add(contentLength);
            // The new entry's record number is the new RecordCount, so it is written just after
            // the last existing entry.
            WriteEntry(offsets.Count);
        }

        public void UpdateEntry(int recordNumber, int offset, int contentLength)
        {
            offsets[recordNumber - 1] = offset;
            contentLengths[recordNumber - 1] = contentLength;
            WriteEntry(recordNumber);
        }

        /// <summary>
        /// Moves the offsets of the records from recordNumber on by delta words.
        /// </summary>
        public void ShiftOffsets(int recordNumber, int delta)
        {
            // Covers recordNumber through the last record and rewrites each of those entries on
            // disk.
            for (int i = recordNumber; i <= offsets.Count; i++)
            {
                offsets[i - 1] += delta;
                WriteEntry(i);
            }
        }

        private void WriteEntry(int recordNumber)
        {
            CheckIsOpen();
            byte[] bytes = new byte[entryLength];
            ShapeFileRecordWriter.WriteBigEndian(bytes, 0, offsets[recordNumber - 1]);
            ShapeFileRecordWriter.WriteBigEndian(bytes, 4, contentLengths[recordNumber - 1]);
            // The long cast keeps the position from overflowing int when there are many entries.
            stream.Seek(ShapeFileHeader.HeaderLength + (long)(recordNumber - 1) * entryLength, SeekOrigin.Begin);
            stream.Write(bytes, 0, entryLength);
        }

        private void CheckIsOpen()
        {
            if (stream == null)
            {
                throw new InvalidOperationException(ExceptionDescription.ShxFileIsNotOpen);
            }
        }

        private void OnStreamLoading(StreamLoadingEventArgs e)
        {
            // The local copy means a handler removed between the null check and the call cannot
            // leave a null delegate to invoke.
            EventHandler<StreamLoadingEventArgs> handler = StreamLoading;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
