using System;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Page 0 of an R-tree index file. It holds the file header: a 32-byte description, the
    /// extension id, the free page id, the page size, the float flag (each a little-endian uint)
    /// and a 32-byte extension name. The rest of the page is zero.
    /// </summary>
    [Serializable]
    internal class HeaderPage : RTPage
    {
        private const int textLength = 32;
        private const int headerLength = textLength + 4 * 4 + textLength;

        private FileHeader fileHeader;

        public HeaderPage(RtreeFile rtFile)
            : base(rtFile)
        {
        }

        public HeaderPage(RtreeFile rtFile, uint pageNo, Gist_Ext_Id extId)
            : base(rtFile, pageNo, extId)
        {
        }

        public FileHeader FileHeader
        {
            get { return fileHeader; }
            set { fileHeader = value; }
        }

        /// <summary>
        /// Reads the header from the start of the file. A file too short to hold it gives false
        /// and leaves the header empty.
        /// </summary>
        public bool Read()
        {
            fileHeader = default(FileHeader);
            if (fileStream == null || fileStream.Length < headerLength)
            {
                return false;
            }

            fileStream.Seek(0, SeekOrigin.Begin);
            using (BinaryReader reader = new BinaryReader(fileStream, Encoding.ASCII, true))
            {
                fileHeader.descriptionString = ReadText(reader);
                fileHeader.extensionId = reader.ReadUInt32();
                fileHeader.freePageId = reader.ReadUInt32();
                fileHeader.pageSize = reader.ReadUInt32();
                fileHeader.isFloat = reader.ReadUInt32() != 0;
                fileHeader.extensionName = ReadText(reader);
            }
            return true;
        }

        /// <summary>
        /// Writes the header as a whole page at the start of the file, so that page 1 begins at
        /// one page size.
        /// </summary>
        public bool Write()
        {
            if (fileStream == null)
            {
                return false;
            }

            byte[] page = new byte[Math.Max(rTreeFile.PageSize, headerLength)];
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream(page), Encoding.ASCII))
            {
                WriteText(writer, fileHeader.descriptionString);
                writer.Write(fileHeader.extensionId);
                writer.Write(fileHeader.freePageId);
                writer.Write(fileHeader.pageSize);
                writer.Write(fileHeader.isFloat ? 1u : 0u);
                WriteText(writer, fileHeader.extensionName);
            }

            fileStream.Seek(0, SeekOrigin.Begin);
            fileStream.Write(page, 0, page.Length);
            fileStream.Flush();
            return true;
        }

        public override string Dump()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ext: {1} page size: {2} float: {3}",
                (fileHeader.descriptionString ?? string.Empty).TrimEnd('\0'), fileHeader.extensionId, fileHeader.pageSize, fileHeader.isFloat);
        }

        /// <summary>
        /// The text up to and including its first NUL, which is how the names are kept in memory.
        /// </summary>
        private static string ReadText(BinaryReader reader)
        {
            byte[] bytes = reader.ReadBytes(textLength);
            int end = Array.IndexOf(bytes, (byte)0);
            if (end < 0)
            {
                return Encoding.ASCII.GetString(bytes);
            }
            return Encoding.ASCII.GetString(bytes, 0, end) + "\0";
        }

        private static void WriteText(BinaryWriter writer, string text)
        {
            byte[] bytes = new byte[textLength];
            if (text != null)
            {
                Encoding.ASCII.GetBytes(text, 0, Math.Min(text.Length, textLength), bytes, 0);
            }
            writer.Write(bytes);
        }
    }
}
