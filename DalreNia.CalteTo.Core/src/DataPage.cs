/*
 * Holds one page of an R-tree file as an in-memory byte buffer. The buffer has a page header at
 * offset 0, a record set header right after it, and a slot table written backward from the
 * buffer's end. A page is either decoded from existing bytes, reading both headers, or laid out
 * fresh by InitForEmptyPage. SetLevel and SetPageNo rewrite their header in the buffer at once and
 * set isDirty, and Flush then passes on to the base page. The base versions of record access,
 * insertion and capacity return empty results or do nothing.
 */
using System;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    internal class DataPage : RTPage
    {
        /// <summary>
        /// The record set header is counted as one record, so pageHeader.recordCount is one higher
        /// than the number of real records; GetRecordCount subtracts this.
        /// </summary>
        protected const int RECSETHEADER_CORRECTION = 1;
        protected const string ERR_PAGEHEADER = "Page header can't be read";

        protected PageHeader pageHeader;
        protected RecordSetHeader recordSetHeader;
        /// <summary>
        /// Position of the record iteration; IsEof compares it with GetRecordCount.
        /// </summary>
        protected int cursor;

        /// <summary>
        /// Base version stores nothing and returns false.
        /// </summary>
        internal virtual bool InsertRecord(Record rec)
        {
            return false;
        }

        internal virtual void DeleteRecord(int idx)
        {
        }

        public override bool Flush()
        {
            bool result = false;
            // Page number 0 is refused with an exception before base.Flush runs, so the page is
            // never flushed under that number.
            if (this.pageNumber == 0)
            {
                throw new InvalidOperationException("DataPage's pageNo can't be zero!");
            }
            result = base.Flush();
            return result;
        }

        public DataPage(RtreeFile rtFile, UInt32 pageNo, Gist_Ext_Id extId)
            : base(rtFile, pageNo, extId)
        {
            // The page header is decoded from offset 0 and the record set header from offset
            // pageHeaderSize; both Read results are ignored.
            ReadPageHeader();
            ReadRecordSetHeader();
        }

        public DataPage(RtreeFile rtFile, Gist_Ext_Id extId) : base(rtFile, extId)
        {
            // A new page is not read from anything; it gets a zeroed buffer with its initial
            // headers and slots.
            InitForEmptyPage();
        }

        public PageHeader PageHeader
        {
            get { return this.pageHeader; }
            set { this.pageHeader = value; }
        }

        internal UInt16 GetLevel()
        {
            return this.recordSetHeader.level;
        }

        internal void SetLevel(UInt16 level)
        {
            // The change is written into the buffer right away, which also marks the page dirty.
            this.recordSetHeader.level = level;
            this.WriteRecordSetHeader();
        }

        internal void SetPageNo(UInt32 pageNo)
        {
            // Both the header's pageId and the pageNumber field get the value, which keeps them
            // equal, and the page header is rewritten at once.
            this.pageHeader.pageId = pageNo;
            this.pageNumber = pageNo;
            this.WritePageHeader();
        }

        internal void InitForEmptyPage()
        {
            this.pageSize = rTreeFile.PageSize;
            this.arrayBuffer = new byte[this.pageSize];

            // Any earlier stream, reader and writer are closed and replaced, since they wrap the
            // previous buffer.
            if (memoryStream != null)
            {
                memoryStream.Close();
            }
            memoryStream = new MemoryStream(arrayBuffer, true);

            if (m_Reader != null)
            {
                m_Reader.Close();
            }
            if (m_Writer != null)
            {
                m_Writer.Close();
            }
            m_Reader = new BinaryReader(memoryStream);
            m_Writer = new BinaryWriter(memoryStream);

            int slotSize = this.slotSize;

            // Fresh layout: one counted record (the record set header), data ending right after
            // it, and two slots reserved at the buffer's end. With, say, a 4096-byte page, a
            // 16-byte page header, an 8-byte record set header and 4-byte slots, pageFreeSpace is
            // 4096 - 16 - 8 - 8 = 4064.
            this.pageHeader.pageId = pageNumber;
            this.recordSetHeader.root = 1;
            this.recordSetHeader.level = 1;
            this.pageHeader.recordCount = 1;
            this.pageHeader.endDataOffset = (UInt16)this.recordSetHeaderSize;
            this.pageHeader.pageFreeSpace = (UInt16)(this.pageSize - this.pageHeaderSize - this.pageHeader.endDataOffset - slotSize * 2);
            this.pageHeader.placeHolder = 0xF0F0F0F;

            this.m_Writer.BaseStream.Seek(0, SeekOrigin.Begin);
            this.pageHeader.Write(m_Writer);
            this.recordSetHeader.Write(m_Writer);

            // Slots are stored backward from the buffer's end; the last slotSize bytes get an
            // empty slot with offset 0 and length 0.
            this.m_Writer.BaseStream.Seek(-slotSize, SeekOrigin.End);
            Slot slot;
            slot.offset = 0;
            slot.length = 0;
            slot.Write(m_Writer);

            // The second slot from the end describes the record set header, with offset 0 and the
            // header's size as length.
            this.m_Writer.BaseStream.Seek(-slotSize * 2, SeekOrigin.End);
            slot.offset = 0;
            slot.length = (UInt16)this.recordSetHeaderSize;
            slot.Write(m_Writer);
            this.isDirty = true;
        }

        public int GetRecordCount()
        {
            // A fresh page has recordCount 1, so this yields 0.
            int n = pageHeader.recordCount - RECSETHEADER_CORRECTION;
            return n;
        }

        public bool ReadPageHeader()
        {
            this.m_Reader.BaseStream.Seek(0, SeekOrigin.Begin);
            bool result = pageHeader.Read(m_Reader);
            return result;
        }

        public bool WritePageHeader()
        {
            this.m_Writer.BaseStream.Seek(0, SeekOrigin.Begin);
            bool result = pageHeader.Write(m_Writer);
            this.isDirty = true;
            return result;
        }

        public bool ReadRecordSetHeader()
        {
            this.m_Reader.BaseStream.Seek(this.pageHeaderSize, SeekOrigin.Begin);
            bool result = this.recordSetHeader.Read(m_Reader);
            return result;
        }

        public bool WriteRecordSetHeader()
        {
            this.m_Writer.BaseStream.Seek(this.pageHeaderSize, SeekOrigin.Begin);
            bool result = this.recordSetHeader.Write(m_Writer);
            this.isDirty = true;
            return result;
        }

        public virtual Record GetFirstRecord()
        {
            return null;
        }

        public virtual Record GetNextRecord()
        {
            return null;
        }

        public bool IsEof()
        {
            // End is reached when the page holds no records or the cursor equals the record count.
            int rc = GetRecordCount();
            if (rc == 0)
                return true;
            else if (cursor == rc)
                return true;
            return false;
        }

        public virtual Record GetRecord(int idx)
        {
            return null;
        }

        internal virtual int GetMaxRecordCount()
        {
            return 0;
        }

        public override string Dump()
        {
            String output = "";
            return output;
        }

        /// <summary>
        /// Base version returns an all-zero rectangle.
        /// </summary>
        public virtual RECTANGLE_D GetMBB()
        {
            return new RECTANGLE_D(0.0, 0.0, 0.0, 0.0);
        }

        public UInt32 GetFreePageNo()
        {
            // Integer division of the file length by the page size; a 40960-byte file with
            // 4096-byte pages gives 10, the count of whole pages in the file.
            UInt32 ret = (UInt32)(this.fileStream.Length / this.pageSize);
            return ret;
        }

        internal virtual bool UpdateEntry(Entry ent, int idx)
        {
            return false;
        }
    }
}
