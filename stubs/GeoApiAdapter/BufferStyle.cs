// Stand-in for GeoAPI's BufferStyle (GeoAPI is served by no registry): the three end cap styles that
// 001 names. Each turns into NetTopologySuite 2.6's EndCapStyle where a buffer is made.
using NetTopologySuite.Operation.Buffer;

namespace GeoAPI.Operations.Buffer
{
    public struct BufferStyle
    {
        public static readonly BufferStyle CapRound = new BufferStyle(EndCapStyle.Round);
        public static readonly BufferStyle CapButt = new BufferStyle(EndCapStyle.Flat);
        public static readonly BufferStyle CapSquare = new BufferStyle(EndCapStyle.Square);

        private readonly EndCapStyle endCapStyle;

        private BufferStyle(EndCapStyle endCapStyle)
        {
            this.endCapStyle = endCapStyle;
        }

        public static implicit operator EndCapStyle(BufferStyle bufferStyle)
        {
            return bufferStyle.endCapStyle;
        }
    }
}
