/*
 * Declares the nested helper types of the CCITT codec partial class: two small structs that each
 * unpack one entry from a flat array that stores three values per entry, and two enums that pick a
 * decoder or encoder mode by number.
 */
using System;
using System.Text;
using BitMiracle.LibTiff.Classic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// <see cref="TiffCodec">TIFF codec</see> for CCITT
    /// image compression.
    /// </summary>
    internal partial class CCITTCodec : TiffCodec
    {
        /// <summary>
        /// Entry n of a source array sits at indices 3n, 3n+1 and 3n+2, in the order length, code,
        /// runlen; for example, FromArray(array, 2) reads indices 6, 7 and 8.
        /// </summary>
        private struct tableEntry
        {
            public Int16 length;
            public Int16 code;
            public Int16 runlen;
            public tableEntry(Int16 _length, Int16 _code, Int16 _runlen)
            {
                length = _length; code = _code; runlen = _runlen;
            }
            public static tableEntry FromArray(Int16[] array, int entryNumber)
            {
                int p = entryNumber * 3;
                return new tableEntry(array[p], array[p + 1], array[p + 2]);
            }
        }

        private struct faxTableEntry
        {
            public Byte State;
            public Byte Width;
            public Int32 Param;
            public faxTableEntry(Byte _State, Byte _Width, Int32 _Param)
            {
                State = _State; Width = _Width; Param = _Param;
            }
            /// <summary>
            /// Uses the same three-per-entry layout as tableEntry.FromArray, but State and Width
            /// are narrowed from Int32 to Byte, while Param keeps the full Int32 value.
            /// </summary>
            public static faxTableEntry FromArray(Int32[] array, int entryNumber)
            {
                int p = entryNumber * 3;
                return new faxTableEntry((Byte)array[p], (Byte)array[p + 1], array[p + 2]);
            }
        }

        private enum Decoder
        {
            useFax3_1DDecoder = 0,
            useFax3_2DDecoder = 1,
            useFax4Decoder = 2,
            useFax3RLEDecoder = 3
        }
        private enum Fax3Encoder
        {
            useFax1DEncoder = 0,
            useFax2DEncoder = 1
        }
    }
}
