using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Reads labels from a sub-file's label section, whose layout LorroTroLabelWriter writes. An
    /// encrypted section is encrypted in 8-byte blocks from its start, so every read goes through
    /// whole blocks and the encryptor (which returns the bytes unchanged without a password).
    /// </summary>
    internal class LorroTroLabelBody
    {
        private const int blockSize = 8;

        private Stream stream;
        private int labelOffset;
        private Encoding encoding;
        private bool hasHeader;
        private long dataOffset;
        private long dataLength;

        public LorroTroLabelBody(Stream stream, int labelOffset, Encoding encoding)
        {
            this.stream = stream;
            this.labelOffset = labelOffset;
            this.encoding = encoding;
        }

        /// <summary>
        /// Returns the label that starts offset bytes into the label data, without its NUL.
        /// </summary>
        public string DecodeDataArea(int offset, TinyGeoFileEncryptor encryptor)
        {
            if (!hasHeader)
            {
                byte[] header = ReadBlock(0, encryptor);
                dataOffset = BitConverter.ToUInt32(header, 0);
                dataLength = BitConverter.ToUInt32(header, 4);
                hasHeader = true;
            }

            byte[] terminator = encoding.GetBytes("\0");
            long end = dataOffset + dataLength;
            long position = dataOffset + offset;
            List<byte> textBytes = new List<byte>();
            while (position < end)
            {
                long blockStart = position - position % blockSize;
                byte[] block = ReadBlock(blockStart, encryptor);
                for (; position < blockStart + blockSize && position < end; position++)
                {
                    textBytes.Add(block[position - blockStart]);
                }

                int textLength = IndexOfTerminator(textBytes, terminator);
                if (textLength >= 0)
                {
                    return encoding.GetString(textBytes.ToArray(), 0, textLength);
                }
            }
            return encoding.GetString(textBytes.ToArray());
        }

        private byte[] ReadBlock(long blockStart, TinyGeoFileEncryptor encryptor)
        {
            stream.Seek(labelOffset + blockStart, SeekOrigin.Begin);
            byte[] block = new byte[blockSize];
            int read = 0;
            while (read < blockSize)
            {
                int count = stream.Read(block, read, blockSize - read);
                if (count == 0)
                {
                    throw new InvalidDataException("The label section is truncated.");
                }
                read += count;
            }
            return encryptor.GetDecryptedBytes(block, 0, blockSize);
        }

        /// <summary>
        /// The terminator is looked for only at character boundaries, so that a wide encoding's
        /// NUL is not taken from the halves of two characters.
        /// </summary>
        private static int IndexOfTerminator(List<byte> bytes, byte[] terminator)
        {
            for (int i = 0; i + terminator.Length <= bytes.Count; i += terminator.Length)
            {
                bool found = true;
                for (int j = 0; j < terminator.Length; j++)
                {
                    if (bytes[i + j] != terminator[j])
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
