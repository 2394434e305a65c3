using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// One cell of a grid: the X and Y of its center and its value. Two cells with the same
    /// center and value are equal and hash alike, so a grid's hash changes when a value does.
    /// </summary>
    [Serializable]
    public class GridCell
    {
        private double centerX;
        private double centerY;
        private double value;

        public GridCell()
            : this(0, 0, 0)
        {
        }

        public GridCell(double centerX, double centerY, double value)
        {
            this.centerX = centerX;
            this.centerY = centerY;
            this.value = value;
        }

        public double CenterX
        {
            get { return centerX; }
            set { centerX = value; }
        }

        public double CenterY
        {
            get { return centerY; }
            set { centerY = value; }
        }

        public double Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public override bool Equals(object obj)
        {
            GridCell other = obj as GridCell;
            return other != null && other.centerX.Equals(centerX) && other.centerY.Equals(centerY) && other.value.Equals(value);
        }

        public override int GetHashCode()
        {
            return centerX.GetHashCode() ^ (centerY.GetHashCode() * 31) ^ (value.GetHashCode() * 17);
        }
    }
}
