/*
 * Stores one R-tree entry as a record header, a RECTANGLE_D and a uint data value, and serializes
 * it as those fields followed by a fixed uint marker. The geometric tests and the area are handed
 * to the stored rectangle, whose methods normalize it in place.
 */
using System;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    internal class RectangleRecord : Record
    {
        protected RECTANGLE_D rectangle_D;

        public RectangleRecord()
            : base()
        {
            return;
        }

        public RectangleRecord(RecordHeader rh, RECTANGLE_D rt, int idx)
        {
            this.recordHeader = rh;
            this.rectangle_D = rt;
            // The index becomes the record's data value.
            this.data = (uint)idx;
        }

        public RECTANGLE_D Rectangle_D
        {
            get { return this.rectangle_D; }
            set { this.rectangle_D = value; }
        }

        internal override bool Read(BinaryReader r, bool isFloat)
        {
            bool result = true;
            result = this.recordHeader.Read(r);
            result = result ? this.rectangle_D.Read(r, isFloat) : result;
            data = r.ReadUInt32();
            uint placeHolder = r.ReadUInt32();
            // The trailing uint must equal the value Write emits, and any other value throws, so a
            // read at the wrong offset or with the wrong isFloat stops here.
            if (placeHolder != 0xF0F0F0F)
                throw new InvalidOperationException("Read and write not equal!");
            return result;
        }

        internal override bool Write(BinaryWriter w, bool isFloat)
        {
            bool result = true;
            result = this.recordHeader.Write(w);
            // RECTANGLE_D.Write normalizes the stored field in place before writing it.
            result = result ? this.rectangle_D.Write(w, isFloat) : result;
            w.Write(data);
            uint placeHolder = 0xF0F0F0F;
            w.Write(placeHolder);
            return result;
        }

        internal override bool IsContained(RECTANGLE_D rect)
        {
            return this.rectangle_D.IsContained(rect);
        }

        internal override bool IsContains(RECTANGLE_D rect)
        {
            return this.rectangle_D.IsContains(rect);
        }

        internal override bool IsOverlaps(RECTANGLE_D rect)
        {
            return this.rectangle_D.IsOverlaps(rect);
        }

        internal override int GetSize(bool isFloat)
        {
            // Must match the bytes Write emits: the header, 16 or 32 bytes for the rectangle, 4
            // for data and 4 for the marker, so with doubles the total is RecordHeader.GetSize() +
            // 40.
            int result = RecordHeader.GetSize() + RECTANGLE_D.GetSize(isFloat) + sizeof(uint) + sizeof(uint);

            return result;
        }

        internal override RECTANGLE_D GetRectangle()
        {
            // Returns a copy of the struct, so changes made to it do not reach this record.
            return this.rectangle_D;
        }

        internal override double GetArea()
        {
            return this.rectangle_D.GetArea();
        }

        public override string ToString()
        {
            String result = String.Format(System.Globalization.CultureInfo.InvariantCulture, "RECORD_HEADER: {0}", this.recordHeader);
            result += "\r\n";
            result += String.Format(System.Globalization.CultureInfo.InvariantCulture, "RECTANGLE_D: {0}", this.rectangle_D);
            result += "\r\n";
            result += String.Format(System.Globalization.CultureInfo.InvariantCulture, "Data: {0}", this.data);
            return result;
        }
    }
}
