/*
 * Turns one R-tree subdivision, which has a real-valued box and centre, into the integer fields of
 * a subdivision record. Shift does all the work, and the properties stay zero until it is called.
 * Conversions go through LorroTroHelper, using the subdivision's accuracy and the extent
 * limitation given to the constructor.
 */
namespace DalreNia.CalteTo.Core
{
    internal class ShifterTRESubdivision
    {
        private double extentWidthLimitation;
        private int featureDataOffset;
        private byte objectType;
        private int longitudeCenter;
        private int latitudeCenter;
        private ushort width;
        private ushort height;

        public int FeatureDataOffset
        {
            get { return featureDataOffset; }
            private set { featureDataOffset = value; }
        }
        public byte ObjectType
        {
            get { return objectType; }
            private set { objectType = value; }
        }
        public int LongitudeCenter
        {
            get { return longitudeCenter; }
            private set { longitudeCenter = value; }
        }
        public int LatitudeCenter
        {
            get { return latitudeCenter; }
            private set { latitudeCenter = value; }
        }
        public ushort Width
        {
            get { return width; }
            private set { width = value; }
        }
        public ushort Height
        {
            get { return height; }
            private set { height = value; }
        }
        public ShifterTRESubdivision(double extentWidthLimitation)
        {
            this.extentWidthLimitation = extentWidthLimitation;
        }
        public void Shift(int featureDataOffset, byte objectType, ShifterRTreeSubdivision subdivision)
        {
            if (featureDataOffset > int.MaxValue)
            {
                throw new System.Exception("");
            }
            FeatureDataOffset = featureDataOffset;
            ObjectType = objectType;
            // Y grows upward, so height is the upper-left Y minus the lower-right Y.
            double SubdivisionWidth = subdivision.SubBox.LowerRightPoint.X - subdivision.SubBox.UpperLeftPoint.X;
            double SubdivisionHeight = subdivision.SubBox.UpperLeftPoint.Y - subdivision.SubBox.LowerRightPoint.Y;

            ushort objWidth = 0;
            ushort objHeight = 0;

            objWidth = LorroTroHelper.TryToUInt16(SubdivisionWidth, subdivision.Accuracy, extentWidthLimitation);
            objHeight = LorroTroHelper.TryToUInt16(SubdivisionHeight, subdivision.Accuracy, extentWidthLimitation);

            // Stored as half the converted size plus one, using integer division: a converted
            // width of 101 gives 50 + 1 = 51, and 100 also gives 51. Even 65535 gives 32768, which
            // still fits a ushort.
            Width = (ushort)(objWidth / 2 + 1);
            Height = (ushort)(objHeight / 2 + 1);


            // The centre is converted from the subdivision's own real centre values, not from the
            // box corners.
            LongitudeCenter = LorroTroHelper.TryToInt32Center(subdivision.LongitudeCenterReal, subdivision.Accuracy, extentWidthLimitation);
            LatitudeCenter = LorroTroHelper.TryToInt32Center(subdivision.LatitudeCenterReal, subdivision.Accuracy, extentWidthLimitation);
        }
    }
}
