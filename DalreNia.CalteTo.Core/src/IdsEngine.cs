/*
 * Stores string ids in an append-only binary file and reads them back by block number. The file
 * starts with a 32-byte header whose first four bytes hold the next free block as a little-endian
 * int. Records follow in 16-byte blocks; each record is a 4-byte length, the id's bytes in
 * Encoding.Default, and zero padding to the next block. Open must be called first, in ReadWrite
 * mode for WriteId. WriteId returns the block that GetId later takes, and GetId reads through a
 * 512-byte window of the file that RefreashCache reloads after writes.
 */
using System;
using System.Reflection;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    [ObfuscationAttribute(Exclude = true, ApplyToMembers = false)]
    [Serializable]
    internal class IdsEngine
    {
        /// <summary>
        /// Block size in bytes; it must match the padding in IdsRecord.Write, or block numbers
        /// would point into the middle of records.
        /// </summary>
        [ObfuscationAttribute(Exclude = true)]
        private int recordLength = 16;
        /// <summary>
        /// Block 0 starts right after the header, so block n is at byte 32 + 16 * n.
        /// </summary>
        [ObfuscationAttribute(Exclude = true)]
        private int headerLength = 32;
        /// <summary>
        /// In ReadWrite mode this and binaryWriterStream refer to the same stream, so reads and
        /// writes share one position.
        /// </summary>
        [NonSerialized]
        private Stream binaryReaderStream;
        [NonSerialized]
        private Stream binaryWriterStream;
        [ObfuscationAttribute(Exclude = true)]
        private IdsRecord idsRecord;
        [ObfuscationAttribute(Exclude = true)]
        private IdsHeader idsHeader;

        private const int ByteValue = 256;

        /// <summary>
        /// Holds the file bytes from startIndex up to endIndex; both start at 0, so the first GetId
        /// always loads a window.
        /// </summary>
        [ObfuscationAttribute(Exclude = true)]
        private byte[] cache;
        [ObfuscationAttribute(Exclude = true)]
        private int startIndex;
        [ObfuscationAttribute(Exclude = true)]
        private int endIndex;
        private const int cacheSize = 512;

        public IdsEngine()
        {
            idsRecord = new IdsRecord();
            idsHeader = new IdsHeader();
        }


        /// <summary>
        /// Raised by Open before the file is touched; a handler may set AlternateStream to supply
        /// the data instead of the file.
        /// </summary>
        public event EventHandler<StreamLoadingEventArgs> StreamLoading;

        internal virtual void OnStreamLoading(StreamLoadingEventArgs e)
        {
            EventHandler<StreamLoadingEventArgs> handler = StreamLoading;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Returns false only when no alternate stream was supplied and the file does not exist; in
        /// that case no stream is opened.
        /// </summary>
        public bool Open(string fileName, RtreeSpatialIndexReadWriteMode fileAccess)
        {
            bool returnValue = false;

            FileAccess access = FileAccess.Read;

            if (fileAccess == RtreeSpatialIndexReadWriteMode.ReadWrite) access = FileAccess.ReadWrite;

            //The event is raised...check the user inputs
            var e = new StreamLoadingEventArgs(fileName, "IDS File");
            OnStreamLoading(e);

            if (e.AlternateStream == null)
            {
                if (File.Exists(fileName))
                {
                    binaryReaderStream = new FileStream(fileName, FileMode.Open, access, FileShare.ReadWrite);
                    returnValue = true;
                }
            }
            else
            {
                binaryReaderStream = e.AlternateStream;
                returnValue = true;
            }

            // Writes go through the reader stream itself, so WriteId works only after opening in
            // ReadWrite mode.
            if (fileAccess == RtreeSpatialIndexReadWriteMode.ReadWrite) binaryWriterStream = binaryReaderStream;

            return returnValue;
        }

        public void Close()
        {
            if (binaryReaderStream != null)
            {
                binaryReaderStream.Close();
                binaryReaderStream = null;
            }


            if (binaryWriterStream != null)
            {
                binaryWriterStream.Close();
                binaryWriterStream = null;
            }

        }

        public void Flush()
        {
            if (binaryWriterStream != null) binaryWriterStream.Flush();
        }

        /// <summary>
        /// Example: block 2 gives fileIndex 32 + 16 * 2 = 64. If the 4-byte length prefix there is
        /// outside the cached window, 512 bytes are loaded starting at 64, so cacheIndex becomes 0.
        /// </summary>
        public string GetId(int block)
        {
            int fileIndex = headerLength + recordLength * block;

            if (fileIndex + 4 >= endIndex || fileIndex < startIndex)
            {
                startIndex = fileIndex;
                endIndex = startIndex + cacheSize;
                cache = new byte[cacheSize];
                binaryReaderStream.Seek(startIndex, SeekOrigin.Begin);
                binaryReaderStream.Read(cache, 0, cacheSize);
            }

            int cacheIndex = fileIndex - startIndex;
            int length = (int)cache[cacheIndex] | (int)cache[cacheIndex + 1] << 8 | (int)cache[cacheIndex + 2] << 16 | (int)cache[cacheIndex + 3] << 24;

            // A second reload, again starting at the record, is needed when the length prefix fit
            // in the window but the id bytes run past its end.
            if (fileIndex + 4 + length >= endIndex)
            {
                startIndex = fileIndex;
                endIndex = startIndex + cacheSize;
                cache = new byte[cacheSize];
                binaryReaderStream.Seek(startIndex, SeekOrigin.Begin);
                binaryReaderStream.Read(cache, 0, cacheSize);
            }

            cacheIndex = fileIndex + 4 - startIndex;
            // Decoding must use the same encoding that IdsRecord.Write used, or the stored byte
            // length and the characters would not match.
            return System.Text.Encoding.Default.GetString(cache, cacheIndex, length);
        }

        /// <summary>
        /// If we already did a write this refeshes the cache becuase we have invalidated the cache so we need to retrieve new data.
        /// Although we could just invalidate the cache memory and compare it that would cost more CPU cycles.
        /// </summary>
        public void RefreashCache()
        {
            // endIndex reaches cacheSize only after a window has been loaded, so this rereads that
            // same window in place and does nothing before the first GetId.
            if (endIndex >= cacheSize)
            {
                binaryReaderStream.Seek(startIndex, SeekOrigin.Begin);
                binaryReaderStream.Read(cache, 0, cacheSize);
            }
        }

        public int WriteId(string id)
        {
            binaryReaderStream.Seek(0, SeekOrigin.Begin);
            idsHeader.Read(binaryReaderStream);

            int currentBlock = idsHeader.NextValidBlock;

            idsRecord.Id = id;
            idsRecord.Length = System.Text.Encoding.Default.GetByteCount(id);
            binaryWriterStream.Seek(currentBlock * recordLength + headerLength, SeekOrigin.Begin);
            idsRecord.Write(binaryWriterStream);

            // Advances by the blocks the record occupies. A 10-byte id gives (10 + 3) / 16 + 1 = 1
            // block (14 bytes padded to 16). A 13-byte id gives 16 / 16 + 1 = 2 blocks (17 bytes
            // padded to 32).
            idsHeader.NextValidBlock = idsHeader.NextValidBlock + ((idsRecord.Length + 3) / recordLength + 1);
            // The header is rewritten after the record, so the stored next free block moves only
            // once the record is in place.
            binaryWriterStream.Seek(0, SeekOrigin.Begin);
            idsHeader.Write(binaryWriterStream);

            return currentBlock;

        }

        /// <summary>
        /// Creates or overwrites the file with just the 32-byte header, with next free block 0.
        /// </summary>
        public static void Create(string fileName)
        {
            FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            IdsHeader header = new IdsHeader();
            header.NextValidBlock = 0;
            header.Write(stream);
            stream.Close();
        }

        /// <summary>
        /// A byteOrder of 0 reverses BitConverter's byte order; the callers here pass 1 and read
        /// the values back as little-endian.
        /// </summary>
        private static byte[] GetByteArrayFromInt(int intValue, byte byteOrder)
        {
            byte[] bytes = BitConverter.GetBytes(intValue);
            if (byteOrder == 0) Array.Reverse(bytes);

            return bytes;
        }

        [ObfuscationAttribute(Exclude = true, ApplyToMembers = false)]
        [Serializable]
        public class IdsHeader
        {
            private const int headerLength = 32;

            private const int ByteValue = 256;

            [ObfuscationAttribute(Exclude = true)]
            private int nextValidBlock;

            public int NextValidBlock
            {
                get { return nextValidBlock; }
                set { nextValidBlock = value; }
            }

            public void Read(Stream stream)
            {
                byte[] bytes = new byte[4];
                stream.Read(bytes, 0, 4);
                NextValidBlock = ReadIntFromBytes(bytes, 0);
                // Skips the rest of the header so the stream is left at the start of block 0.
                stream.Seek(headerLength - 4, SeekOrigin.Current);
            }

            public void Write(Stream stream)
            {
                byte[] bytes = GetByteArrayFromInt(NextValidBlock, 1);
                stream.Write(bytes, 0, 4);
                stream.Write(new byte[headerLength - 4], 0, headerLength - 4);
            }

            static private int ReadIntFromBytes(byte[] bytes, int iStart)
            {
                int returnValue = bytes[iStart] + bytes[iStart + 1] * 256 + bytes[iStart + 2] * 256 * 256 + bytes[iStart + 3] * 256 * 256 * 256;
                return returnValue;
            }
        }


        [ObfuscationAttribute(Exclude = true, ApplyToMembers = false)]
        [Serializable]
        public class IdsRecord
        {
            private const int recordLength = 16;
            [ObfuscationAttribute(Exclude = true)]
            private string id;
            [ObfuscationAttribute(Exclude = true)]
            private int length;

            public int Length
            {
                get { return length; }
                set { length = value; }
            }

            public string Id
            {
                get { return id; }
                set { id = value; }
            }

            public void Write(Stream stream)
            {
                // length must equal the encoded byte count of id, since it is both stored as the
                // prefix and used to compute the padding.
                byte[] sizeBytes = GetByteArrayFromInt(length, 1);
                stream.Write(sizeBytes, 0, sizeBytes.Length);

                stream.Write(System.Text.Encoding.Default.GetBytes(id), 0, System.Text.Encoding.Default.GetBytes(id).Length);

                // Pads prefix plus bytes to a multiple of 16; a 12-byte id fills exactly 16 bytes
                // and gets no padding.
                int oddBytes = (length + 4) % recordLength;
                if (oddBytes != 0)
                {
                    stream.Write(new byte[recordLength - oddBytes], 0, recordLength - oddBytes);
                }
            }
        }
    }
}
