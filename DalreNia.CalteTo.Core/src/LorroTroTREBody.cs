using System.Collections.Generic;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The subdivision table of a TRE section, which follows the TRE header. Each record is 15
    /// bytes: the RGN data offset (int), the shape type (byte), the centre longitude and latitude
    /// in 24-bit units (int, int), and the half width and half height at the sub-file's accuracy
    /// (ushort, ushort).
    /// </summary>
    internal class LorroTroTREBody
    {
        public List<LorroTroSubdivisionDefine> SubdivisionDefines { get; private set; }

        public LorroTroTREBody()
        {
            SubdivisionDefines = new List<LorroTroSubdivisionDefine>();
        }

        /// <summary>
        /// Reads header.SubdivisionCount records from the stream's current position, which must be
        /// just past the header. Each record ends where the next begins; the last one's end is
        /// left for the caller, who knows the RGN data length.
        /// </summary>
        public void Read(Stream stream, LorroTroTREHeader header)
        {
            BinaryReader reader = new BinaryReader(stream);
            // Record deltas are stored at the header's accuracy; the shift brings them to 24 bits.
            byte shfitBits = (byte)(24 - header.Accuracy);
            SubdivisionDefines = new List<LorroTroSubdivisionDefine>();
            for (int i = 0; i < header.SubdivisionCount; i++)
            {
                LorroTroSubdivisionDefine define = new LorroTroSubdivisionDefine();
                define.RGNDataOffset = reader.ReadInt32();
                define.ShapeType = reader.ReadByte();
                define.LongitudeCenter = reader.ReadInt32();
                define.LatitudeCenter = reader.ReadInt32();
                define.Width = (uint)reader.ReadUInt16() << shfitBits;
                define.Height = (uint)reader.ReadUInt16() << shfitBits;
                define.ShfitBits = shfitBits;
                if (i > 0)
                {
                    SubdivisionDefines[i - 1].NextRGNDataOffset = define.RGNDataOffset;
                }
                SubdivisionDefines.Add(define);
            }
        }
    }
}
