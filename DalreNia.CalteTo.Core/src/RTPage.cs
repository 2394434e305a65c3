using System;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
#if !REMOVE_RTREE_CODE
    [Serializable]
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal abstract class RTPage
    {
        internal const int alignedSlotCount = 2;
        internal const string ourOfRangeErrorMessage = "Index out of range";

        [Obfuscation(Exclude = true)]
        internal readonly int pageHeaderSize = 16;

        [Obfuscation(Exclude = true)]
        internal readonly int recordSetHeaderSize = 8;

        [Obfuscation(Exclude = true)]
        internal readonly int slotSize = 4;

        [NonSerialized]
        protected MemoryStream memoryStream;
        [Obfuscation(Exclude = true)]
        protected byte[] arrayBuffer;
        [NonSerialized]
        protected Stream fileStream;
        [Obfuscation(Exclude = true)]
        protected RtreeFile rTreeFile;
        [Obfuscation(Exclude = true)]
        protected uint pageNumber;
        [Obfuscation(Exclude = true)]
        protected Gist_Ext_Id extensionId;
        [NonSerialized]
        protected BinaryReader m_Reader;
        [NonSerialized]
        protected BinaryWriter m_Writer;
        [Obfuscation(Exclude = true)]
        protected bool isDirty;
        [Obfuscation(Exclude = true)]
        public int pageSize;
        [Obfuscation(Exclude = true)]
        private bool isFloat;

        public RTPage(RtreeFile rtFile, Gist_Ext_Id extId)
        {
            rTreeFile = rtFile;
            fileStream = rtFile.GetFileStream();
            extensionId = extId;
            isFloat = rtFile.IsFloat;
        }

        public RTPage(RtreeFile rtFile, uint pageNo, Gist_Ext_Id extId)
        {
            rTreeFile = rtFile;
            extensionId = extId;
            fileStream = rtFile.GetFileStream();
            if (fileStream == null)
            {
                System.Console.WriteLine();
            }
            pageNumber = pageNo;
            isFloat = rtFile.IsFloat;
            Load();
        }

        public RTPage(RtreeFile rtFile, uint pageNo)
        {
            rTreeFile = rtFile;
            fileStream = rtFile.GetFileStream();
            pageNumber = pageNo;
            isFloat = rtFile.IsFloat;
            Load();
        }

        public RTPage(RtreeFile rtFile)
        {
            rTreeFile = rtFile;
            fileStream = rtFile.GetFileStream();
            isFloat = rtFile.IsFloat;
        }

        internal void Load()
        {
            pageSize = rTreeFile.PageSize;
            arrayBuffer = new byte[pageSize];

            if (memoryStream != null) memoryStream.Close();
            memoryStream = new MemoryStream(arrayBuffer, true);

            fileStream.Seek(pageNumber * pageSize, SeekOrigin.Begin);
            fileStream.Read(arrayBuffer, 0, pageSize);

            if (m_Reader != null) m_Reader.Close();
            if (m_Writer != null) m_Writer.Close();

            m_Reader = new BinaryReader(memoryStream);
            m_Writer = new BinaryWriter(memoryStream);
        }

        public uint PageNo
        {
            get { return pageNumber; }
            set { pageNumber = value; }
        }

        public void SetModified()
        {
            isDirty = true;
        }

        public virtual bool Flush()
        {
            bool status = false;

            if (fileStream == null) return status;

            if (!isDirty) return status;

            fileStream.Seek(pageNumber * pageSize, SeekOrigin.Begin);
            fileStream.Write(arrayBuffer, 0, pageSize);
            fileStream.Flush();
            status = true;
            return status;
        }

        public Stream GetFileStream()
        {
            return fileStream;
        }

        public Gist_Ext_Id GetFileType()
        {
            return extensionId;
        }

        public RtreeFile GetRtreeFile()
        {
            return rTreeFile;
        }

        public bool IsFloat
        {
            get
            {
                return isFloat;
            }
        }

        public abstract string Dump();

        internal void Close()
        {
            if (fileStream != null)
            {
                fileStream.Close();
            }
            if (memoryStream != null)
            {
                memoryStream.Close();
            }
            if (memoryStream != null)
            {
                m_Reader.Close();
            }
            if (memoryStream != null)
            {
                m_Writer.Close();
            }
        }
    }
#endif
}
