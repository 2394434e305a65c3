using System.Collections.Generic;
using System.Drawing;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Delta-encodes one polygon's vertices into a packed bit stream, relative to a subdivision
    /// center given to Shift.
    /// </summary>
    internal class ShifterRGNPolyGon
    {
        private List<LorroTroRGNPoint> LorroTroPoints;
        private int LoNumber;
        private int LaNumber;
        private double extentWidthLimitation;

        /// <summary>
        /// The LorroTro Points List
        /// </summary>
        public List<ShpPoint> Points { get; set; }
        /// <summary>
        /// The RGN PolyGon Info
        /// </summary>
        public byte PolyGonInfo { get; private set; }
        /// <summary>
        /// The offset pointed to the lable of the RGN element
        /// </summary>
        public int LabelOffset { get; private set; }
        /// <summary>
        /// The longitude of the center in a mapCell , this value will be added to the Lo caculte in bitStream,
        /// which is the center longitude of each subdivisions
        /// </summary>
        public short LongitudeDelta { get; private set; }
        /// <summary>
        /// The latitude of the center in a mapCell , this value will be added to the La caculte in bitStream,
        /// which is the center latitude of each subdivisions
        /// </summary>
        public short LatitutdeDelta { get; private set; }
        /// <summary>
        /// The Total Length of the bit Stream
        /// </summary>
        public int BitStreamLen { get; private set; }
        /// <summary>
        /// The Inforamtion of the each Vertex in the stream
        /// </summary>
        public byte BitStreamInfo { get; private set; }
        /// <summary>
        /// The Stream that Shift Data
        /// </summary>
        public StreamList BitStream { get; private set; }

        /// <summary>
        /// The Polygon Label
        /// </summary>
        public string Lable { get; set; }

        /// <summary>
        /// The object type of the polygon
        /// </summary>
        public ushort LorroTroObjectType { get; set; }

        public ShifterRGNPolyGon(double extentWidthLimitation)
        {
            this.extentWidthLimitation = extentWidthLimitation;
        }

        /// <summary>
        /// Shift the Value in this polyGon 
        /// </summary>
        /// <param name="LoCenter">The Lo Delta</param>
        /// <param name="LaCenter">The La Delta</param>
        /// <param name="BitsPerCoord">The accurcy in the RGN subdivisions</param>
        public void Shift(double LoCenter, double LaCenter, byte BitsPerCoord, Dictionary<string, int> lblDictionary)
        {
            // Every vertex is first mapped to the integer grid, so deltas below are exact integer
            // differences.
            List<Point> EightBytePointList = new List<Point>();
            int CenterByteLo = 0;
            int CenterByteLa = 0;
            int CurrentId = 0;
            for (; CurrentId < Points.Count; CurrentId++)
            {
                int TempByteLo = 0;
                int TempByteLa = 0;
                
                // Map the whole world to 2^(BitsPerCoord)
                TempByteLo = LorroTroHelper.TryToInt32(Points[CurrentId].Vertex.X, BitsPerCoord, extentWidthLimitation);
                TempByteLa = LorroTroHelper.TryToInt32(Points[CurrentId].Vertex.Y, BitsPerCoord, extentWidthLimitation);
                EightBytePointList.Add(new Point(TempByteLo, TempByteLa));
            }
            CenterByteLo = LorroTroHelper.TryToInt32(LoCenter, BitsPerCoord, extentWidthLimitation);
            CenterByteLa = LorroTroHelper.TryToInt32(LaCenter, BitsPerCoord, extentWidthLimitation);
            // Throws KeyNotFoundException if the label was not registered in lblDictionary
            // beforehand.
            LabelOffset = lblDictionary[Lable];
            PolyGonInfo = (byte)this.LorroTroObjectType;


            LorroTroPoints = new List<LorroTroRGNPoint>();
            int CurrKeyPointPos = 0;
            LoNumber = 0;
            LaNumber = 0;
            // Vertex 0 is not encoded as a delta; it is carried by LongitudeDelta and
            // LatitutdeDelta instead.
            CurrentId = 1;
            for (; CurrentId < EightBytePointList.Count; )
            {
                //calculate the deltas.
                int LoSub = EightBytePointList[CurrentId].X - EightBytePointList[CurrKeyPointPos].X;
                int LaSub = EightBytePointList[CurrentId].Y - EightBytePointList[CurrKeyPointPos].Y;
                //remove the repeate vertex.
                if (LoSub == 0 && LaSub == 0)
                {
                    CurrentId++;
                    continue;
                }
                //Update the key node
                CurrKeyPointPos = CurrentId;

                //create a new Point
                LorroTroPoints.Add(new LorroTroRGNPoint(LoSub, LaSub));

                //Update the CurrentByte accroding to the byte number
                int LoCurrentIndx = LorroTroPoints[LorroTroPoints.Count - 1].ShiftX();
                int LaCurrentIndx = LorroTroPoints[LorroTroPoints.Count - 1].ShiftY();
                //get the most shift step in the Lo and La
                LoNumber = LoNumber >= LoCurrentIndx ? LoNumber : LoCurrentIndx;
                LaNumber = LaNumber >= LaCurrentIndx ? LaNumber : LaCurrentIndx;
                CurrentId++;
            }
            //push the Lo and La deltas
            LongitudeDelta = (short)(EightBytePointList[0].X - CenterByteLo);
            LatitutdeDelta = (short)(EightBytePointList[0].Y - CenterByteLa);

            BuildStreamInfo();

            //deal with the Lo and La less than 2, and no greater than 9
            BuildStream();
            BitStreamLen = BitStream.ByteList.Count;
            // The high bit of the info byte records that the stream needs more than one length
            // byte; this bit is set only after the stream is built.
            PolyGonInfo |= (byte)(BitStreamLen > 255 ? 0x80 : 0x0);
        }

        /// <summary>
        /// build the most two number of two boolean data of the deltas
        /// </summary>
        private void BuildStreamInfo()
        {
            // Above 9 the stored width is halved, so an odd step width is bumped by one to keep (n
            // + 9) / 2 exact. For example LoNumber 13 gives 10, is bumped to 14, and is stored as
            // (11 + 9) / 2 = 10.
            if ((LoNumber - 2 - 1) > 9 && ((LoNumber - 3) % 2 == 0))
            {
                LoNumber += 1;
            }
            if ((LaNumber - 2 - 1) > 9 && ((LaNumber - 3) % 2 == 0))
            {
                LaNumber += 1;
            }

            // The stored value is the width minus 3. For example a width of 5 bits is stored as 2.
            int LoBitsNum = LoNumber - 2 - 1;
            int LaBitsNum = LaNumber - 2 - 1;

            if (LoBitsNum > 9)
            {
                LoBitsNum = (LoBitsNum + 9) / 2;
            }

            if (LaBitsNum > 9)
            {
                LaBitsNum = (LaBitsNum + 9) / 2;
            }

            // The low nibble holds the longitude width code and the high nibble holds the latitude
            // width code.
            BitStreamInfo = (byte)(LoBitsNum + (LaBitsNum << 4));
        }

        /// <summary>
        /// build the bitStream
        /// </summary>
        private void BuildStream()
        {
            BitStream = new StreamList();
            // Two leading zero bits are written before the vertex data.
            BitStream.Push(0x0);
            BitStream.Push(0x0);
            for (int i = 0; i < LorroTroPoints.Count; i++)
            {
                // Negative deltas are written as two's complement within the field width. For
                // example, with LoNumber 4, -3 is written as 16 - 3 = 13.
                uint Lo = (uint)(LorroTroPoints[i].X < 0 ? (1 << (LoNumber - 1)) * 2 + LorroTroPoints[i].X : LorroTroPoints[i].X);
                uint La = (uint)(LorroTroPoints[i].Y < 0 ? (1 << (LaNumber - 1)) * 2 + LorroTroPoints[i].Y : LorroTroPoints[i].Y);

                for (int j = 0; j < LoNumber; j++)
                {
                    BitStream.Push((int)(Lo & (1 << j)) >> j);
                }

                for (int j = 0; j < LaNumber; j++)
                {
                    BitStream.Push((int)(La & (1 << j)) >> j);
                }

            }
            // Flushes the final partial byte, so trailing bits are zero.
            BitStream.EndPush();
        }
    }
}
