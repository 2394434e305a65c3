using BitMiracle.LibTiff.Classic;
using System.Globalization;

namespace DalreNia.CalteTo.Core
{
    internal class TiffDirEntry
    {
        /// <summary>
        /// On disk an entry is a 2-byte tag, 2-byte type, 4-byte count and 4-byte offset.
        /// </summary>
        public const int SizeInBytes = 12;

        public TiffTag tdir_tag; /* See TIFFTAG definitions */
        public TiffType tdir_type; /* See TIFFDATATYPE definitions */
        public int tdir_count; /* #items of type described by tdir_type */
        /// <summary>
        /// When the value fits in four bytes, TIFF stores it here instead of an offset.
        /// </summary>
        public uint tdir_offset; /* Directory offset written as unsigned long. */

        public override string ToString()
        {
            // The count is left out of this text.
            return tdir_tag + ", " + tdir_type + " " + tdir_offset.ToString(CultureInfo.InvariantCulture);
        }
    }
}
