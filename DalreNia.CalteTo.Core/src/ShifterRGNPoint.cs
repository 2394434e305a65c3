using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Turns the points of one subdivision, one call at a time, into point records: the label
    /// offset and the point's offset from the subdivision centre on the 2^BitsPerCoord grid.
    /// </summary>
    internal class ShifterRGNPoint
    {
        private double extentWidthLimitation;
        private int currentIndex;

        public List<ShpPoint> Points { get; set; }
        public int LabelOffset { get; private set; }
        public short LongitudeDelta { get; private set; }
        public short LatitutdeDelta { get; private set; }

        public ShifterRGNPoint(double extentWidthLimitation)
        {
            this.extentWidthLimitation = extentWidthLimitation;
            this.Points = new List<ShpPoint>();
            this.currentIndex = 0;
        }

        /// <summary>
        /// Shifts the next point of Points. Returns false, leaving the record of the point before,
        /// when the point's offset from the centre does not fit the 16-bit record fields. The
        /// point's Lable must be a key of lblDictionary.
        /// </summary>
        public bool ShiftOnePoint(double LoCenter, double LaCenter, byte BitsPerCoord, Dictionary<string, int> lblDictionary)
        {
            ShpPoint point = Points[currentIndex];
            currentIndex++;

            int longitudeDelta = LorroTroHelper.TryToInt32(point.Vertex.X, BitsPerCoord, extentWidthLimitation) - LorroTroHelper.TryToInt32(LoCenter, BitsPerCoord, extentWidthLimitation);
            int latitudeDelta = LorroTroHelper.TryToInt32(point.Vertex.Y, BitsPerCoord, extentWidthLimitation) - LorroTroHelper.TryToInt32(LaCenter, BitsPerCoord, extentWidthLimitation);
            if (longitudeDelta < short.MinValue || longitudeDelta > short.MaxValue || latitudeDelta < short.MinValue || latitudeDelta > short.MaxValue)
            {
                return false;
            }

            LabelOffset = lblDictionary[point.Lable];
            LongitudeDelta = (short)longitudeDelta;
            LatitutdeDelta = (short)latitudeDelta;
            return true;
        }
    }
}
