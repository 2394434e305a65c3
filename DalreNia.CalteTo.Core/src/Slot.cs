/*
 * Pairs a 16-bit offset and length and moves them to and from binary streams as four bytes, offset
 * first, in the little-endian order BinaryReader and BinaryWriter use.
 */
namespace DalreNia.CalteTo.Core
{
    using System.Globalization;
    using System.IO;

    internal struct Slot
    {
        public ushort offset;
        public ushort length;

        # region Public Methods
        /// <summary>
        /// Returns true unless a read throws, e.g. at end of stream.
        /// </summary>
        public bool Read(BinaryReader r)
        {
            bool result = true;
            offset = r.ReadUInt16();
            length = r.ReadUInt16();

            return result;
        }

        public bool Write(BinaryWriter w)
        {
            bool result = true;
            w.Write(offset);
            w.Write(length);
            return result;
        }

        public override string ToString()
        {
            string result = string.Format(CultureInfo.InvariantCulture, @"offset: {0}, length: {1}", offset, length);
            return result;
        }
        #endregion
    }
}
