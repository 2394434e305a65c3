/*
 * Encodes a polyline into a compact record. The first point is stored as an offset from a given
 * center. Each later distinct point is stored as a signed delta from the last kept point, packed
 * bit by bit into a stream. Callers set Points, Lable and LorroTroObjectType first, then call
 * Shift, which fills the read-only outputs. Shift turns coordinates into integers through
 * LorroTroHelper.TryToInt32 and finds the bit widths. It then runs BuildStreamInfo before
 * BuildStream, because the first may widen LoNumber and LaNumber, which the second uses.
 */
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    internal class ShifterRGNPolyLine
    {
        private List<LorroTroRGNPoint> LorroTroPoints;
        /// <summary>
        /// LoNumber and LaNumber are the bit widths per x and per y delta: the largest ShiftX and
        /// ShiftY over all kept deltas.
        /// </summary>
        private int LoNumber;
        private int LaNumber;
        private double extentWidthLimitation = 0;

        #region Attributes
        public List<ShpPoint> Points{ get; set; }
        public byte PolyLineInfo { get; private set; }
        public int LabelOffset{ get; private set; }
        public short LongitudeDelta{ get; private set; }
        public short LatitutdeDelta{ get; private set; }
        public int BitStreamLen{ get; private set; }
        public byte BitStreamInfo{ get; private set; }
        public StreamList BitStream{ get; private set; }
        public string Lable{get;set;}
        public ushort LorroTroObjectType { get; set; }
        #endregion

        #region Constructor

        public ShifterRGNPolyLine(double extentWidthLimitation)
        {
            this.Points = new List<ShpPoint>();
            this.LorroTroPoints = new List<LorroTroRGNPoint>();
            this.LabelOffset = 1;
            this.extentWidthLimitation = extentWidthLimitation;
        }
        #endregion

        public void Shift(double LoCenter, double LaCenter, byte BitsPerCoord, Dictionary<string, int> lblDictionary)
        {
            List<Vertex> ensuredltaVertexes = new List<Vertex>();
            int longitudeBaseNumber = 0;
            int laBaseNumber = 0;
            int pointsCount = Points.Count;
            int currentShiftVertexesIndex = 0;

            #region Transpose to the absolute delta against the center.
            for (; currentShiftVertexesIndex < pointsCount; currentShiftVertexesIndex++)
            {
                int curShiftX = LorroTroHelper.TryToInt32(Points[currentShiftVertexesIndex].Vertex.X, BitsPerCoord, extentWidthLimitation);
                int curShiftY = LorroTroHelper.TryToInt32(Points[currentShiftVertexesIndex].Vertex.Y, BitsPerCoord, extentWidthLimitation);
                ensuredltaVertexes.Add(new Vertex(curShiftX, curShiftY));
            }

            longitudeBaseNumber = LorroTroHelper.TryToInt32(LoCenter, BitsPerCoord, extentWidthLimitation);
            laBaseNumber = LorroTroHelper.TryToInt32(LaCenter, BitsPerCoord, extentWidthLimitation);

            // Lable must be a key in lblDictionary, otherwise the lookup throws.
            LabelOffset = lblDictionary[Lable];
			PolyLineInfo = (byte)LorroTroObjectType;
			LorroTroPoints = new List<LorroTroRGNPoint>();

			// Index of the last kept vertex; deltas are measured from it, so a skipped duplicate
			// never becomes a reference point.
			int tmp = 0;
            LoNumber = 0;
            LaNumber = 0;
			//Remove the duplciated points.
			for (currentShiftVertexesIndex = 1; currentShiftVertexesIndex < ensuredltaVertexes.Count; currentShiftVertexesIndex++)
			{
				int deltaX = (int)(ensuredltaVertexes[currentShiftVertexesIndex].X - ensuredltaVertexes[tmp].X);
				int deltaY = (int)(ensuredltaVertexes[currentShiftVertexesIndex].Y - ensuredltaVertexes[tmp].Y);
				if (deltaX == 0 && deltaY == 0)
					continue;
				tmp = currentShiftVertexesIndex;
				//Build the delta points.
				LorroTroPoints.Add(new LorroTroRGNPoint(deltaX, deltaY));
				//caculat the LoNumber and LaNumber.
				int x = LorroTroPoints[LorroTroPoints.Count - 1].ShiftX();
				int y = LorroTroPoints[LorroTroPoints.Count - 1].ShiftY();

				LoNumber = LoNumber >= x ? LoNumber : x;
				LaNumber = LaNumber >= y ? LaNumber : y;
			}
            #endregion
			// Needs at least one point; with an empty Points list this indexing throws.
			LongitudeDelta = (short)(ensuredltaVertexes[0].X - longitudeBaseNumber);
			LatitutdeDelta = (short)(ensuredltaVertexes[0].Y - laBaseNumber);

            BuildStreamInfo();
            BuildStream();
            BitStreamLen = BitStream.ByteList.Count;

            // Sets the top bit of the info byte when the stream is longer than 255 bytes.
            PolyLineInfo = (byte)(PolyLineInfo | (BitStreamLen > 255 ? (byte)0x80 : (byte)0));
        }

        #region Strem Info
        private void BuildStreamInfo()
        {
            // The stored width code is width minus 3. Codes above 9 are stored as (code + 9) / 2,
            // so a width that would give an even code there is widened by one bit. Example: width
            // 15 gives code 12, becomes width 16, code 13, stored 11; width 16 also stores 11.
            if (LoNumber - 2 - 1 > 9 && (LoNumber - 3) % 2 == 0)
            { LoNumber++; }
            if (LaNumber - 2 - 1 > 9 && (LaNumber - 3) % 2 == 0)
            { LaNumber++; }
            int X = LoNumber - 2 - 1;
            int Y = LaNumber - 2 - 1;

            if (X > 9)
            { X = (X + 9) / 2; }
            if (Y > 9)
            { Y = (Y + 9) / 2; }
            // X goes in the low four bits and Y in the high four bits.
            BitStreamInfo = (byte)(X + (Y << 4));
        }
        #endregion

        private void BuildStream()
        {
            BitStream = new StreamList();
            // The stream starts with two 0 entries before any coordinate bits.
            BitStream.Push(0);
            BitStream.Push(0);
            for (int i = 0; i < LorroTroPoints.Count; i++)
            {
                // A negative delta becomes its two's-complement form in LoNumber bits. Example:
                // with width 4, -3 becomes 16 - 3 = 13, binary 1101. Bits are pushed least
                // significant first.
                int x = (LorroTroPoints[i].X < 0) ? ((1 << (LoNumber - 1)) * 2 + LorroTroPoints[i].X) : LorroTroPoints[i].X;
                int y = (LorroTroPoints[i].Y < 0) ? ((1 << (LaNumber - 1)) * 2 + LorroTroPoints[i].Y) : LorroTroPoints[i].Y;
                for (int j = 0; j < LoNumber; j++)
                {
                    BitStream.Push((x & (1 << j)) >> j);
                }
                for (int j = 0; j < LaNumber; j++)
                {
                    BitStream.Push((y & (1 << j)) >> j);
                }
            }
            BitStream.EndPush();
        }
    }
}
