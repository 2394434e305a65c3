using System;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A leaf record of a point index: the record header, the point, then the uint data value
    /// (the block of the feature id in the .ids file).
    /// </summary>
    internal class PointRecord : Record
    {
        protected RTreePoint point;

        public PointRecord()
            : base()
        {
        }

        public PointRecord(RecordHeader rh, RTreePoint pt, int idx)
        {
            this.recordHeader = rh;
            this.point = pt;
            this.data = (uint)idx;
        }

        internal override RTreePoint GetPoint()
        {
            return this.point;
        }

        internal override RECTANGLE_D GetRectangle()
        {
            return new RECTANGLE_D(point.X, point.Y, point.X, point.Y);
        }

        internal override bool Read(BinaryReader r, bool isFloat)
        {
            bool result = this.recordHeader.Read(r);
            result = this.point.Read(r, isFloat) && result;
            data = r.ReadUInt32();
            return result;
        }

        internal override bool Write(BinaryWriter w, bool isFloat)
        {
            bool result = this.recordHeader.Write(w);
            result = this.point.Write(w, isFloat) && result;
            w.Write(data);
            return result;
        }

        /// <summary>
        /// A point lies in a rectangle when the rectangle holds it, edges included.
        /// </summary>
        internal override bool IsContained(RECTANGLE_D rect)
        {
            return rect.IsContains(this.point);
        }

        /// <summary>
        /// A point holds only a rectangle that has shrunk to that same point.
        /// </summary>
        internal override bool IsContains(RECTANGLE_D rect)
        {
            rect.Normalize();
            return rect.leftBottomPoint.IsEquals(this.point) && rect.rightTopPoint.IsEquals(this.point);
        }

        internal override bool IsOverlaps(RECTANGLE_D rect)
        {
            return rect.IsContains(this.point);
        }

        internal override int GetSize(bool isFloat)
        {
            return RecordHeader.GetSize() + RTreePoint.GetSize(isFloat) + sizeof(uint);
        }

        internal override double GetArea()
        {
            return 0;
        }

        public override string ToString()
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "RECORD_HEADER: {0}\r\n{1}Data: {2}", this.recordHeader, this.point, this.data);
        }
    }
}
