using System;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The record store shared by leaf and inner pages. Records are written one after another
    /// behind the record set header; their slots (offset from the end of the page header, and
    /// length) grow backward from the end of the page. The last slot of the page stays empty and
    /// the one before it describes the record set header, so record i has slot i + 1, at
    /// pageSize - slotSize * (i + 3).
    /// </summary>
    [Serializable]
    internal abstract class RecordPage : DataPage
    {
        protected RecordPage(RtreeFile rtFile, uint pageNo, Gist_Ext_Id extId)
            : base(rtFile, pageNo, extId)
        {
        }

        protected RecordPage(RtreeFile rtFile, Gist_Ext_Id extId)
            : base(rtFile, extId)
        {
        }

        /// <summary>
        /// An empty record of the kind this page holds, to be read into.
        /// </summary>
        protected abstract Record CreateRecord();

        private int RecordSize
        {
            get { return CreateRecord().GetSize(IsFloat); }
        }

        internal override int GetMaxRecordCount()
        {
            int space = pageSize - pageHeaderSize - recordSetHeaderSize - slotSize * alignedSlotCount;
            return space / (RecordSize + slotSize);
        }

        public override Record GetRecord(int idx)
        {
            if (idx < 0 || idx >= GetRecordCount())
            {
                throw new ArgumentOutOfRangeException("idx", ourOfRangeErrorMessage);
            }

            Slot slot = ReadSlot(idx);
            m_Reader.BaseStream.Seek(pageHeaderSize + slot.offset, SeekOrigin.Begin);
            Record record = CreateRecord();
            record.Read(m_Reader, IsFloat);
            return record;
        }

        /// <summary>
        /// The cursor counts the records handed out, so it equals the record count once the last
        /// one has been read.
        /// </summary>
        public override Record GetFirstRecord()
        {
            cursor = 0;
            return GetNextRecord();
        }

        public override Record GetNextRecord()
        {
            if (cursor >= GetRecordCount())
            {
                return null;
            }
            Record record = GetRecord(cursor);
            cursor++;
            return record;
        }

        internal override bool InsertRecord(Record rec)
        {
            int size = rec.GetSize(IsFloat);
            if (pageHeader.pageFreeSpace < size + slotSize)
            {
                return false;
            }

            m_Writer.BaseStream.Seek(pageHeaderSize + pageHeader.endDataOffset, SeekOrigin.Begin);
            rec.Write(m_Writer, IsFloat);

            Slot slot;
            slot.offset = pageHeader.endDataOffset;
            slot.length = (ushort)size;
            m_Writer.BaseStream.Seek(pageSize - slotSize * (pageHeader.recordCount + alignedSlotCount), SeekOrigin.Begin);
            slot.Write(m_Writer);

            pageHeader.recordCount++;
            pageHeader.endDataOffset = (ushort)(pageHeader.endDataOffset + size);
            pageHeader.pageFreeSpace = (ushort)(pageHeader.pageFreeSpace - size - slotSize);
            return WritePageHeader();
        }

        /// <summary>
        /// The page is rebuilt from the records that remain, so the data stays packed; the page
        /// number and level are kept.
        /// </summary>
        internal override void DeleteRecord(int idx)
        {
            int count = GetRecordCount();
            if (idx < 0 || idx >= count)
            {
                throw new ArgumentOutOfRangeException("idx", ourOfRangeErrorMessage);
            }

            Record[] remaining = new Record[count - 1];
            for (int i = 0, j = 0; i < count; i++)
            {
                if (i != idx)
                {
                    remaining[j++] = GetRecord(i);
                }
            }

            ushort level = GetLevel();
            InitForEmptyPage();
            SetLevel(level);
            foreach (Record record in remaining)
            {
                InsertRecord(record);
            }
        }

        /// <summary>
        /// Rewrites record idx in place; the new record has the same size as the old one.
        /// </summary>
        internal override bool UpdateEntry(Entry ent, int idx)
        {
            if (idx < 0 || idx >= GetRecordCount())
            {
                return false;
            }

            Slot slot = ReadSlot(idx);
            m_Writer.BaseStream.Seek(pageHeaderSize + slot.offset, SeekOrigin.Begin);
            ent.Write(m_Writer, IsFloat);
            isDirty = true;
            return true;
        }

        /// <summary>
        /// The union of the records' rectangles, or the all-zero rectangle of an empty page.
        /// </summary>
        public override RECTANGLE_D GetMBB()
        {
            int count = GetRecordCount();
            if (count == 0)
            {
                return base.GetMBB();
            }

            RECTANGLE_D mbb = GetRecord(0).GetRectangle();
            for (int i = 1; i < count; i++)
            {
                mbb = mbb.GetUnionMbb(GetRecord(i).GetRectangle());
            }
            return mbb;
        }

        public override string Dump()
        {
            StringBuilder output = new StringBuilder();
            output.AppendLine(pageHeader.ToString());
            for (int i = 0; i < GetRecordCount(); i++)
            {
                output.AppendLine(GetRecord(i).ToString());
            }
            return output.ToString();
        }

        private Slot ReadSlot(int idx)
        {
            Slot slot = new Slot();
            m_Reader.BaseStream.Seek(pageSize - slotSize * (idx + 1 + alignedSlotCount), SeekOrigin.Begin);
            slot.Read(m_Reader);
            return slot;
        }
    }
}
