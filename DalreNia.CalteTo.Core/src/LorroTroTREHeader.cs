/*
 * Reads a fixed run of header fields from a stream into private fields, which are exposed as
 * read-only properties. The properties stay zero until Read is called.
 */
using System;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    internal class LorroTroTREHeader
    {
        private int northBoundary;
        private int eastBoundary;
        private int southBoundary;
        private int westBoundary;
        private byte accuracy;
        private ushort subdivisionCount;//细分数量

        public int NorthBoundary
        {
            get
            {
                return northBoundary;
            }
        }

        public int EastBoundary
        {
            get
            {
                return eastBoundary;
            }
        }

        public int SouthBoundary
        {
            get
            {
                return southBoundary;
            }
        }

        public int WestBoundary
        {
            get
            {
                return westBoundary;
            }
        }

        public byte Accuracy
        {
            get
            {
                return accuracy;
            }
        }

        public ushort SubdivisionCount
        {
            get
            {
                return subdivisionCount;
            }
        }

        /// <summary>
        /// Reads from the stream's current position. treOffset is only checked against zero and is
        /// not used to seek, so the caller must position the stream first. The layout is four
        /// little-endian Int32 boundaries, a byte and a UInt16, 19 bytes in all.
        /// </summary>
        public void Read(Stream stream, int treOffset)
        {
            if (treOffset == 0)
            {
                throw new Exception("The file has no 'TRE' file!");
            }

            // The reader is left undisposed, so the caller's stream stays open. Disposing a
            // BinaryReader would close it.
            BinaryReader reader = new BinaryReader(stream);
            northBoundary = reader.ReadInt32();
            eastBoundary = reader.ReadInt32();
            southBoundary = reader.ReadInt32();
            westBoundary = reader.ReadInt32();
            accuracy = reader.ReadByte();
            subdivisionCount = reader.ReadUInt16();
        }
    }
}
