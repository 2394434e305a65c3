using BitMiracle.LibTiff.Classic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The codec's construction; its decoding tables are in CCITTCodec.Tables.cs.
    /// </summary>
    internal partial class CCITTCodec
    {
        public CCITTCodec(Tiff tif, Compression scheme, string name)
            : base(tif, scheme, name)
        {
        }
    }
}
