using System.Linq;
using System.IO;
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents the header of a LorroTro rgn file.
    /// </summary>
    internal class LorroTroRGNHeader
    {
        private int rgnOffset;
        private int dataOffset;
        private int dataLength;
        /// <summary>
        /// get numeber to seek from the start at the RGN header
        /// </summary>
        public int RGNOffset
        {
            get
            {
                return rgnOffset;
            }

        }
        /// <summary>
        /// get number to seek from the RGN header begining
        /// </summary>
        public int DataOffset
        {
            get
            {
                return dataOffset;
            }
        }
        /// <summary>
        /// get length of the RGN data
        /// </summary>
        public int DataLength
        {
            get
            {
                return dataLength;
            }
        }
        /// <summary>
        /// Read the header information
        /// </summary>
        /// <param name="stream">rgn file stream</param>
        /// <param name="rgnOffset">the rgn Offset seek from the beginning of the file</param>
        public void Read(Stream stream, int rgnOffset)
        {
            // An offset of zero means the file has no region section.
            if (rgnOffset == 0)
            {
                throw new Exception("The file has no data file");
            }
            BinaryReader reader = new BinaryReader(stream);
            // Seeks relative to the current position so that the stream lands at the absolute
            // rgnOffset.
            reader.BaseStream.Seek(rgnOffset - reader.BaseStream.Position, SeekOrigin.Current);
            this.rgnOffset = rgnOffset;
            // The 8 bytes are two little-endian Int32 values, the data offset followed by the data
            // length, and both are read in BitConverter's machine byte order.
            byte[] headerBytes = reader.ReadBytes(8);
            dataOffset = BitConverter.ToInt32(headerBytes, 0);
            dataLength = BitConverter.ToInt32(headerBytes, 4);
        }
    }
}
