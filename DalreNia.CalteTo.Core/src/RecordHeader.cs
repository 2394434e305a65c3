using System.Globalization;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// On-disk record header: two ushort lengths then a uint child node id, read and written in
    /// that order.
    /// </summary>
    internal struct RecordHeader
    {
        public ushort keyLength;
        public ushort elementLength;
        public uint childNodeId;

        /// <summary>get the size of a header</summary>
        /// <remarks>This function's main purpose it to abstract
        ///          the size of this struct, when read/writing to file.</remarks>
        /// <returns>size in bytes</returns>
        public static int GetSize()
        {
            // 2 + 2 + 4 = 8 bytes; this must change together with the fields written in Write and
            // read in Read.
            return sizeof(ushort) + sizeof(ushort) + sizeof(uint);
        }

        /// <summary>read a node header</summary>
        /// <param name="r">reader to read from</param>
        /// <returns>success</returns>
        public bool Read(BinaryReader r)
        {
            bool bSuccess = true;
            // A short stream makes BinaryReader throw EndOfStreamException, so this method never
            // returns false.
            keyLength = r.ReadUInt16();
            elementLength = r.ReadUInt16();
            childNodeId = r.ReadUInt32();
            return bSuccess;
        }

        /// <summary>write a node header</summary>
        /// <param name="w">writer to write to</param>
        /// <returns>success</returns>
        public bool Write(BinaryWriter w)
        {
            bool bSuccess = true;
            w.Write(keyLength);
            w.Write(elementLength);
            w.Write(childNodeId);
            return bSuccess;
        }

        public override string ToString()
        {
            // Invariant culture keeps the text the same on every locale.
            string s = string.Format(CultureInfo.InvariantCulture, "klen: {0} elen: {1} child: {2}", keyLength, elementLength, childNodeId);
            return s;
        }
    }
}
