/*
 * Holds a fixed page header of six integer fields. Read and Write transfer the fields in the same
 * order, 16 bytes in all, through BinaryReader and BinaryWriter, so the two must stay in step with
 * each other and with any file that stores these headers.
 */
using System;
using System.Drawing.Imaging;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    internal struct PageHeader
    {
        public uint pageId;
        public ushort pageFreeSpace;
        public ushort endDataOffset;
        public ushort recordCount;
        public ushort vacantRecordCount;
        public uint placeHolder;

        public void Init()
        {
            pageId = 0;
            pageFreeSpace = 0;
            endDataOffset = 0;
            recordCount = 0;
            vacantRecordCount = 0;
            placeHolder = 0xf0f0f0F;
        }

        public bool Read(System.IO.BinaryReader r)
        {
            // Init runs first so every field has a default. Both Read and Write always return true
            // here; a short stream shows up as an exception from the reader instead.
            Init();
            bool ok = true;
            pageId = r.ReadUInt32();
            pageFreeSpace = r.ReadUInt16();
            endDataOffset = r.ReadUInt16();
            recordCount = r.ReadUInt16();
            vacantRecordCount = r.ReadUInt16();
            placeHolder = r.ReadUInt32();

            return ok;
        }

        public bool Write(System.IO.BinaryWriter w)
        {
            bool ok = true;

            w.Write(pageId);
            w.Write(pageFreeSpace);
            w.Write(endDataOffset);
            w.Write(recordCount);
            w.Write(vacantRecordCount);
            w.Write(placeHolder);

            return ok;
        }


        public override string ToString()
        {
            // The record count is shown minus one, so a header with recordCount 5 prints
            // "RecordCount: 4".
            string s = String.Format(System.Globalization.CultureInfo.InvariantCulture, "pId: {0} space: {1} end {2} RecordCount: {3} vacant: {4} fill1: {5}",
                pageId, pageFreeSpace, endDataOffset, recordCount - 1, vacantRecordCount, placeHolder);

            return s;
        }
    }
}
