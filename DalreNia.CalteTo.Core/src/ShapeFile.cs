/*
 * Reads and writes shape records in a .shp stream and keeps the paired ShxFile in step. That index
 * holds each record's offset and content length in 16-bit words, and it owns the header that both
 * files share. The calls run in order: set PathFilename, then Open, then read or write, then
 * Close, which flushes the header into both files. Records are appended at the end, rewritten in
 * place with the records after them shifted, or turned into Null records. CheckRecordIsValid
 * checks a record's header, its type, that its points lie inside its box, and its polygon rings.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Reads and writes the .shp file of a shape file, with its .shx index (Shx). Records are
    /// numbered from 1. A deleted record keeps its place and becomes a Null record, which reads as
    /// empty well-known binary.
    /// </summary>
    internal class ShapeFile
    {
        /// <summary>
        /// Each record starts with this 8-byte header: the record number and the content length in
        /// words, both big-endian, as WriteRecord writes them.
        /// </summary>
        private const int recordHeaderLength = 8;

        private Stream stream;
        private bool isWritable;
        private string pathFilename;
        /// <summary>
        /// The shape type and the header box are read from the header this object holds.
        /// </summary>
        private ShxFile shx;

        public ShapeFile()
        {
            shx = new ShxFile();
        }

        public ShapeFile(string pathFilename)
            : this()
        {
            PathFilename = pathFilename;
        }

        public event EventHandler<StreamLoadingEventArgs> StreamLoading;

        /// <summary>
        /// The .shp path; the .shx path follows it.
        /// </summary>
        public string PathFilename
        {
            get { return pathFilename; }
            set
            {
                pathFilename = value;
                // For example, roads.shp becomes roads.shx. Setting the path does not reopen files
                // that are already open.
                shx.PathFilename = Path.ChangeExtension(value, ".shx");
            }
        }

        public ShxFile Shx
        {
            get { return shx; }
        }

        public ShapeFileType ShapeFileType
        {
            get { return shx.FileHeader.ShapeFileType; }
        }

        public ShapeFileType GetShapeFileType()
        {
            return ShapeFileType;
        }

        /// <summary>
        /// Writes an empty .shp and .shx of the given type.
        /// </summary>
        public static void CreateShapeFile(string pathFilename, ShapeFileType shapeFileType)
        {
            ShapeFileHeader header = new ShapeFileHeader();
            header.ShapeFileType = shapeFileType;
            foreach (string path in new string[] { pathFilename, Path.ChangeExtension(pathFilename, ".shx") })
            {
                using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                {
                    // The stream is set to 100 bytes before the header is written, so its length
                    // field reads 50 words.
                    file.SetLength(ShapeFileHeader.HeaderLength);
                    header.Write(file);
                }
            }
        }

        /// <summary>
        /// A StreamLoading handler may hand over its own stream; otherwise the file must exist.
        /// </summary>
        internal static Stream OpenStream(string pathFilename, string streamType, FileAccess fileAccess, Action<StreamLoadingEventArgs> raiseStreamLoading)
        {
            // A StreamLoading handler gets the path, the stream label, FileMode.Open and the
            // access, and may set AlternateStream.
            StreamLoadingEventArgs e = new StreamLoadingEventArgs(pathFilename, streamType, null, FileMode.Open, fileAccess);
            raiseStreamLoading(e);
            if (e.AlternateStream != null)
            {
                return e.AlternateStream;
            }

            // The file has to exist only when no handler supplied a stream.
            Validators.CheckFileIsExist(pathFilename);
            // FileShare.ReadWrite lets other readers and writers open the file at the same time.
            return new FileStream(pathFilename, FileMode.Open, fileAccess, FileShare.ReadWrite);
        }

        public void Open(FileAccess fileAccess)
        {
            stream = OpenStream(pathFilename, "SHP File", fileAccess, OnStreamLoading);
            // Write and ReadWrite both count as writable.
            isWritable = fileAccess != FileAccess.Read;
            try
            {
                shx.Open(fileAccess);
            }
            catch
            {
                // If the .shx fails to open, the .shp stream is closed and cleared so the object
                // stays closed, and the exception is rethrown.
                stream.Close();
                stream = null;
                throw;
            }
        }

        public void Close()
        {
            if (stream != null)
            {
                // Flushing before the close writes the header into the file.
                Flush();
                stream.Close();
                stream = null;
            }
            // The .shx is closed even when the .shp stream was never opened.
            shx.Close();
        }

        /// <summary>
        /// Writes the shared header to both files.
        /// </summary>
        public void Flush()
        {
            if (stream != null && isWritable)
            {
                // The length field is computed from this stream, so the .shp header records the
                // .shp file's own size.
                shx.FileHeader.Write(stream);
                stream.Flush();
            }
            shx.Flush();
        }

        public void RefreashCache()
        {
            if (shx.IsOpen)
            {
                // Rereads the index so the record count and offsets follow the .shx file. This
                // does nothing while the index is closed.
                shx.ReadEntries();
            }
        }

        public int GetRecordCount()
        {
            return shx.RecordCount;
        }

        public RectangleShape GetShapeBoundingBox()
        {
            ShapeFileBoundingBox box = shx.FileHeader.BoundingBox;
            // The arguments are left, top, right, bottom, the same mapping ExpandBoundingBox uses.
            return new RectangleShape(box.MinX, box.MaxY, box.MaxX, box.MinY);
        }

        public byte[] ReadRecord(int recordNumber)
        {
            return ShapeFileRecordReader.ToWellKnownBinary(ReadContent(recordNumber));
        }

        /// <summary>
        /// The box stored with the record, without reading its points; null for a Null record.
        /// </summary>
        public RectangleShape GetBoundingBoxById(int recordNumber)
        {
            return ShapeFileRecordReader.GetBoundingBox(ReadContent(recordNumber));
        }

        public void AddRecord(BaseShape shape)
        {
            CheckIsWritable();
            byte[] content = ShapeFileRecordWriter.ToRecordContent(shape, ShapeFileType);
            // Records are numbered from 1, so the new record takes the count plus one.
            int recordNumber = shx.RecordCount + 1;
            // The record is appended at the end. Its offset is in words, so a 100-byte file gives
            // offset 50.
            int offset = (int)(stream.Length / 2);
            WriteRecord(recordNumber, offset, content);
            shx.AddEntry(offset, content.Length / 2);
            // Record 1 replaces the header box, so the zero box from CreateShapeFile is not merged
            // in.
            ExpandBoundingBox(content, recordNumber == 1);
        }

        /// <summary>
        /// A record of another length moves the records after it, so that the .shp file stays
        /// one record after another.
        /// </summary>
        public void UpdateRecord(int recordNumber, BaseShape shape)
        {
            CheckIsWritable();
            CheckRecordNumber(recordNumber);
            byte[] content = ShapeFileRecordWriter.ToRecordContent(shape, ShapeFileType);
            int offset = shx.GetOffset(recordNumber);
            // The change in length is in words. Old content of 28 words and new content of 36
            // words give a delta of 8, which moves the tail 16 bytes.
            int delta = content.Length / 2 - shx.GetContentLength(recordNumber);
            if (delta != 0)
            {
                // This is the byte just past the old record. Offset 50 with 10 words of content
                // gives 100 + 8 + 20 = 128.
                long tailStart = (long)(offset + shx.GetContentLength(recordNumber)) * 2 + recordHeaderLength;
                // The whole tail is read into memory first, because growing the file would
                // overwrite it and shrinking it would cut it off.
                byte[] tail = ReadBytes(tailStart, (int)(stream.Length - tailStart));
                stream.SetLength(tailStart + delta * 2L);
                stream.Seek(tailStart + delta * 2L, SeekOrigin.Begin);
                stream.Write(tail, 0, tail.Length);
                // Every later record's offset moves by the same number of words.
                shx.ShiftOffsets(recordNumber + 1, delta);
            }
            // The record is written only after the tail has moved, so the new content fills the
            // resized slot.
            WriteRecord(recordNumber, offset, content);
            shx.UpdateEntry(recordNumber, offset, content.Length / 2);
            // An update only widens the header box and never narrows it.
            ExpandBoundingBox(content, false);
        }

        /// <summary>
        /// Turns the record into a Null record in place.
        /// </summary>
        public void DeleteRecord(int recordNumber)
        {
            CheckIsWritable();
            CheckRecordNumber(recordNumber);
            // This seeks to the shape-type field, the first 4 bytes of the content. Only that
            // field changes, so the record keeps its length and its place.
            stream.Seek((long)shx.GetOffset(recordNumber) * 2 + recordHeaderLength, SeekOrigin.Begin);
            stream.Write(BitConverter.GetBytes((int)ShapeFileType.Null), 0, 4);
        }

        /// <summary>
        /// An empty string for a sound record, else what is wrong with it.
        /// </summary>
        public string CheckRecordIsValid(int recordNumber)
        {
            CheckRecordNumber(recordNumber);
            byte[] header = ReadBytes((long)shx.GetOffset(recordNumber) * 2, recordHeaderLength);
            // The record header must repeat its own number and the content length stored in the
            // index.
            if (ShapeFileRecordReader.ReadBigEndianInt32(header, 0) != recordNumber || ShapeFileRecordReader.ReadBigEndianInt32(header, 4) != shx.GetContentLength(recordNumber))
            {
                return ExceptionDescription.RecordIsInvalid;
            }

            byte[] content = ReadContent(recordNumber);
            ShapeFileType type = ShapeFileRecordReader.GetShapeType(content);
            // A Null record is valid whatever the file's type.
            if (type == ShapeFileType.Null)
            {
                return string.Empty;
            }
            if (type != ShapeFileType)
            {
                return ExceptionDescription.GeometrytypeIsWrong;
            }

            List<double[]> parts;
            try
            {
                parts = ShapeFileRecordReader.ReadParts(content);
            }
            catch (ArgumentException)
            {
                return ExceptionDescription.RecordIsInvalid;
            }

            RectangleShape box = ShapeFileRecordReader.GetBoundingBox(content);
            foreach (double[] part in parts)
            {
                if (part.Length == 0)
                {
                    return ExceptionDescription.RecordIsInvalid;
                }
                for (int i = 0; i < part.Length; i += 2)
                {
                    // Each x, y pair must lie in the record's stored box. LowerRightPoint.Y is the
                    // minimum Y and UpperLeftPoint.Y the maximum. A point record's box is the
                    // point itself.
                    if (part[i] < box.UpperLeftPoint.X || part[i] > box.LowerRightPoint.X || part[i + 1] < box.LowerRightPoint.Y || part[i + 1] > box.UpperLeftPoint.Y)
                    {
                        return ExceptionDescription.ShapeFileBoundingBoxIsValid;
                    }
                }
            }

            if (ShapeFileRecordReader.IsPolygonType(type))
            {
                return CheckRings(parts);
            }
            return string.Empty;
        }

        private static string CheckRings(List<double[]> rings)
        {
            List<double[]> outers = new List<double[]>();
            List<double[]> holes = new List<double[]>();
            foreach (double[] ring in rings)
            {
                // ring[last] and ring[last + 1] are the final point's X and Y.
                int last = ring.Length - 2;
                // At least 4 points are needed, which is 8 doubles. A closed triangle has exactly
                // that.
                if (ring.Length < 8)
                {
                    return ExceptionDescription.RingShapeIsInvalidForOperationVertexCountLessThan4;
                }
                if (ring[0] != ring[last] || ring[1] != ring[last + 1])
                {
                    return ExceptionDescription.RecordIsInvalid;
                }
                // A negative area is clockwise, which marks an outer ring. The square
                // (0,0),(0,1),(1,1),(1,0),(0,0) sums to -2, so it is an outer ring.
                if (ShapeFileRecordReader.GetSignedArea(ring) < 0)
                {
                    outers.Add(ring);
                }
                else
                {
                    holes.Add(ring);
                }
            }

            if (outers.Count == 0)
            {
                return ExceptionDescription.RecordIsInvalid;
            }
            foreach (double[] hole in holes)
            {
                // A hole only needs one vertex inside some outer ring. Unlike GroupRings, this
                // does not look for the smallest outer ring and does not turn an unheld hole into
                // an outer ring.
                if (!outers.Exists(outer => ShapeFileRecordReader.IsHoleInRing(hole, outer)))
                {
                    return ExceptionDescription.ShapeFileInnerRingNotContainedInOuterRing;
                }
            }
            return string.Empty;
        }

        private byte[] ReadContent(int recordNumber)
        {
            CheckRecordNumber(recordNumber);
            // The content starts at byte offset*2 + 8 and runs for its word length times 2 bytes.
            return ReadBytes((long)shx.GetOffset(recordNumber) * 2 + recordHeaderLength, shx.GetContentLength(recordNumber) * 2);
        }

        private byte[] ReadBytes(long position, int length)
        {
            byte[] bytes = new byte[length];
            stream.Seek(position, SeekOrigin.Begin);
            int read = 0;
            // The loop runs because Read may return fewer bytes than asked for. A zero return
            // means the stream ended inside the record.
            while (read < length)
            {
                int n = stream.Read(bytes, read, length - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException(ExceptionDescription.RecordIsInvalid);
                }
                read += n;
            }
            return bytes;
        }

        private void WriteRecord(int recordNumber, int offset, byte[] content)
        {
            byte[] header = new byte[recordHeaderLength];
            ShapeFileRecordWriter.WriteBigEndian(header, 0, recordNumber);
            ShapeFileRecordWriter.WriteBigEndian(header, 4, content.Length / 2);
            // The record header and the content are written back to back at byte offset*2.
            stream.Seek((long)offset * 2, SeekOrigin.Begin);
            stream.Write(header, 0, header.Length);
            stream.Write(content, 0, content.Length);
        }

        /// <summary>
        /// The header's box grows to take in the record; the first record sets it.
        /// </summary>
        private void ExpandBoundingBox(byte[] content, bool isFirstRecord)
        {
            RectangleShape box = ShapeFileRecordReader.GetBoundingBox(content);
            // A Null record leaves the header box unchanged.
            if (box == null)
            {
                return;
            }

            ShapeFileBoundingBox current = shx.FileHeader.BoundingBox;
            if (isFirstRecord)
            {
                shx.FileHeader.BoundingBox = new ShapeFileBoundingBox { MinX = box.UpperLeftPoint.X, MaxY = box.UpperLeftPoint.Y, MaxX = box.LowerRightPoint.X, MinY = box.LowerRightPoint.Y };
            }
            else
            {
                shx.FileHeader.BoundingBox = new ShapeFileBoundingBox
                {
                    MinX = Math.Min(current.MinX, box.UpperLeftPoint.X),
                    MaxY = Math.Max(current.MaxY, box.UpperLeftPoint.Y),
                    MaxX = Math.Max(current.MaxX, box.LowerRightPoint.X),
                    MinY = Math.Min(current.MinY, box.LowerRightPoint.Y)
                };
            }
        }

        private void CheckRecordNumber(int recordNumber)
        {
            // A null stream means Open was not called or has been undone by Close.
            if (stream == null)
            {
                throw new InvalidOperationException(ExceptionDescription.ShxFileIsNotOpen);
            }
            if (recordNumber < 1)
            {
                throw new ArgumentOutOfRangeException("recordNumber", ExceptionDescription.ShapefileFeatureSourceIdNotFromZero);
            }
            if (recordNumber > shx.RecordCount)
            {
                throw new ArgumentOutOfRangeException("recordNumber", ExceptionDescription.RowNumberExceedTotalRowCount);
            }
        }

        private void CheckIsWritable()
        {
            if (stream == null || !isWritable)
            {
                throw new InvalidOperationException(ExceptionDescription.StreamIsNotWritable);
            }
        }

        private void OnStreamLoading(StreamLoadingEventArgs e)
        {
            // Copying the delegate to a local keeps a handler removed after the null check from
            // causing a null call.
            EventHandler<StreamLoadingEventArgs> handler = StreamLoading;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
