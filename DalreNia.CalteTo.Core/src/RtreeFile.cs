/*
 * Manages the one stream behind an R-tree index file: it creates a new file, opens an existing
 * one, and flushes, closes or copies it. Create writes the header page and an empty leaf at page
 * 1. It then closes the file and reopens it through Open, so both paths end with the header read
 * back from disk. Open gets its stream from OpenStream, which first lets a caller's delegate
 * supply an alternate stream and only then falls back to the file on disk. The isOpen flag gates
 * header reads and writes, flushing and the root lookup, and the page objects are handed this
 * instance.
 */
using System;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class RtreeFile
    {
        /// <summary>
        /// These strings are written into the header. Open compares the description exactly,
        /// trailing null included, and rejects any file whose description differs.
        /// </summary>
        private const string pointType = "rt_point_ext\0";
        private const string rectangleType = "rt_rect_ext\0";
        private const string descriptionString = "Gist data file\0";

        private const string fileNullErrorString = "File name cannot be null";
        private const string fileNotExistErrorString = "File does not exist";

        [Obfuscation(Exclude = true)]
        private HeaderPage headerPage;
        [NonSerialized]
        private Stream fileStream;
        [Obfuscation(Exclude = true)]
        private bool isOpen;
        [Obfuscation(Exclude = true)]
        private bool isReadOnly;
        [Obfuscation(Exclude = true)]
        private bool isFloat;
        /// <summary>
        /// Zero means not yet set. Both creation and opening fall back to 8192, and GetPageCount
        /// divides the stream length by this value.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Int32 pageSize;

        public RtreeFile()
        { }

        public Int32 PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }

        public bool IsFloat { get { return isFloat; } }

        /// <summary>
        /// File.Create truncates any existing file with this name. The isFloat argument goes only
        /// into the header; the field is set when Open reads the header back.
        /// </summary>
        public bool Create(String fileName, Gist_Ext_Id extId, RtreeSpatialIndex.OpenStreamLoadingDelegate openStreamLoadingDelegate, bool isFloat)
        {
            bool bOk = true;
            if(fileName == null)
            {
                throw new ArgumentNullException("fileName", fileNullErrorString);
            }

            fileStream = File.Create(fileName);
            InitFileHeader(extId, isFloat);
            // This must be set before WriteFileHeader, which returns false while the file is not
            // marked open.
            isOpen = true;

            WriteFileHeader();
            // Page 0 holds the header, so the first data page, the root, is page 1.
            LeafPage leafPage = new LeafPage(this, 1, extId);
            leafPage.InitForEmptyPage();
            leafPage.Flush();

            // Re open the file after creat the file
            if(bOk)
            {
                // Close flushes and disposes the stream. Reopening writable then reads the header
                // from disk, so pageSize and isFloat come from what was just written.
                Close();
                Open(fileName, false, openStreamLoadingDelegate);

            }

            return bOk;
        }

        private void InitFileHeader(Gist_Ext_Id extId, bool isFloat)
        {
            // For example, if PageSize was never assigned, the file is created with 8192-byte
            // pages and that value is stored in the header.
            if(pageSize == 0)
            {
                pageSize = 8192;
            }

            headerPage = new HeaderPage(this, 0, extId);

            FileHeader fileHeader = default(FileHeader);
            fileHeader.descriptionString = descriptionString;
            fileHeader.extensionId = (UInt32)extId;
            fileHeader.freePageId = 0;
            fileHeader.pageSize = (UInt32)pageSize;
            fileHeader.isFloat = isFloat;

            // Only the two known extension ids get a name; any other id leaves extensionName at
            // its default.
            if(extId == Gist_Ext_Id.rt_point_ext_id)
            {
                fileHeader.extensionName = pointType;
            }

            if(extId == Gist_Ext_Id.rt_rect_ext_id)
            {
                fileHeader.extensionName = rectangleType;
            }

            headerPage.FileHeader = fileHeader;
        }

        public bool Open(string fileName, bool isReadOnly, RtreeSpatialIndex.OpenStreamLoadingDelegate openStreamLoadingEvent)
        {
            bool bOk = false;

            if(fileName == null)
            {
                throw new ArgumentNullException("fileName", fileNullErrorString);
            }

            // An instance that is already open returns true without looking at the name or mode,
            // and it keeps its earlier stream.
            if(isOpen)
            {
                return true;
            }

            FileAccess fileAccess = FileAccess.ReadWrite;

            if(isReadOnly)
            {
                fileAccess = FileAccess.Read;
            }

            // This is null when no alternate stream is supplied and the file does not exist; Open
            // then returns false and stays closed.
            fileStream = OpenStream(fileName, FileMode.Open, fileAccess, openStreamLoadingEvent);

            if(fileStream != null)
            {
                isOpen = true;

                headerPage = new HeaderPage(this);

                bOk = ReadFileHeader();
                // This check runs whatever ReadFileHeader returned, so a header that cannot be
                // read or does not match ends in this exception.
                if(headerPage.FileHeader.descriptionString != descriptionString)
                {
                    // Not a proper data file.
                    throw new FileLoadException(ExceptionDescription.IndexFileIsInvalid);
                }

                if(bOk)
                {
                    if(0 == headerPage.FileHeader.pageSize)
                    {
                        pageSize = 8192;
                    }
                    else
                    {
                        pageSize = (Int32)headerPage.FileHeader.pageSize;
                    }
                }
                // Both values are taken even when the header read failed.
                isFloat = headerPage.FileHeader.isFloat;
                this.isReadOnly = isReadOnly;

            }
            return bOk;
        }

        public bool Close()
        {
            bool bOk = true;

            // Closing an instance that was never opened or is already closed returns false instead
            // of throwing.
            if(fileStream == null)
            {
                // File is never opened.
                bOk = false;
                return bOk;
            }

            if(!isOpen)
            {
                bOk = false;
                return bOk;
            }
            // Flush does nothing for read-only files, so only writable streams are flushed before
            // disposal.
            Flush();
            fileStream.Close();
            fileStream.Dispose();
            fileStream = null;
            isOpen = false;

            return bOk;
        }

        public bool Flush()
        {
            bool bOk = true;

            if(!isOpen || IsReadOnly())
            {
                bOk = false;
                return bOk;
            }

            fileStream.Flush();
            return bOk;
        }

        public bool IsReadOnly()
        {
            return isReadOnly;
        }

        public bool ReadFileHeader()
        {
            bool bOk = true;

            if(!isOpen)
            {
                return false;
            }

            bOk = headerPage.Read();

            return bOk;
        }

        public bool WriteFileHeader()
        {
            bool bOk = true;

            if(!isOpen)
            {
                return false;
            }

            if(isReadOnly)
            {
                return false;
            }

            bOk = headerPage.Write();

            return bOk;
        }

        public Stream GetFileStream()
        {
            return fileStream;
        }

        internal MemoryStream GetMemoryStream()
        {
            // The whole file is copied into memory after seeking to the start. The source stream's
            // position is therefore moved, and the copy is a snapshot.
            int streamLength = (int)fileStream.Length;
            byte[] byteFileStream = new byte[streamLength];
            fileStream.Seek(0, SeekOrigin.Begin);
            fileStream.Read(byteFileStream, 0, streamLength);
            MemoryStream fileMemoryStream = new MemoryStream(byteFileStream);
            return fileMemoryStream;
        }

        public Gist_Ext_Id GetFileType()
        {
            Gist_Ext_Id gistExtId;

            // Extension id 0 maps to points, and every other value maps to rectangles.
            if(headerPage.FileHeader.extensionId == 0)
            {
                gistExtId = Gist_Ext_Id.rt_point_ext_id;
            }
            else
            {
                gistExtId = Gist_Ext_Id.rt_rect_ext_id;
            }
            return gistExtId;
        }

        internal DataPage GetRootNodePage()
        {
            if(!isOpen)
            {
                return null;
            }

            DataPage dataPage;
            int pageCount = GetPageCount();
            // A page count of 2 means only the header and the root exist, so the root is a leaf.
            // For example, a 16384-byte file with 8192-byte pages gives 2 and a LeafPage.
            if(pageCount == 2)
            {
                dataPage = new LeafPage(this, 1, GetFileType());
            }
            else
            {
                dataPage = new ChildPage(this, 1, GetFileType());
            }

            return dataPage;
        }

        internal int GetPageCount()
        {
            // Integer division ignores a partial trailing page.
            int count = ((Int32)fileStream.Length) / pageSize;
            return count;
        }

        public Stream OpenStream(String FileName, FileMode FileMode, FileAccess FileAccess, RtreeSpatialIndex.OpenStreamLoadingDelegate openStreamLoadingDelegate)
        {

            Stream stream = null;

            StreamLoadingEventArgs e = new StreamLoadingEventArgs(FileName, "IDX File", stream, FileMode, FileAccess);
            // The delegate is called on every open, so it must not be null. It can set
            // AlternateStream to replace the file on disk.
            openStreamLoadingDelegate.Invoke(e);

            if(e.AlternateStream == null)
            {
                // go and get it normally

                if(File.Exists(FileName))
                {
                    // FileShare.ReadWrite lets other handles read and write the same file while
                    // this stream is open.
                    stream = new FileStream(FileName, FileMode, FileAccess,
                        FileShare.ReadWrite);
                }
            }
            else
            {
                stream = e.AlternateStream;
            }

            return stream;
        }
    }
}
