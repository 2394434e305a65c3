using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The file allocation table of a LorroTro file: one 512-byte block per section, between the
    /// column name blocks and the first sub-file. A block holds a flag byte (1), the sub-file name
    /// (8 characters, space padded), the section type (3 characters: Tpa for RGN, Tpb for TRE, Tpc
    /// for labels) and the section's first 512-byte block number (int), as LorroTroHeaderWriter
    /// writes them.
    /// </summary>
    internal class LorroTroFileFAT
    {
        private const int blockSize = 512;

        private List<SubFileInfo> subFileInfos;

        /// <summary>
        /// One entry per sub-file, in the order the table names them first.
        /// </summary>
        public List<SubFileInfo> SubFileInfos
        {
            get { return subFileInfos; }
        }

        public LorroTroFileFAT()
        {
            subFileInfos = new List<SubFileInfo>();
        }

        /// <summary>
        /// An encrypted table is decrypted with the password. A block that is not a section entry,
        /// as a wrong password leaves it, makes the file incorrect.
        /// </summary>
        public void Read(Stream stream, int firstSubFileOffset, bool isEncrypted, Encoding encoding, int columnNameBlockCount, string password)
        {
            int fatOffset = blockSize + columnNameBlockCount * blockSize;
            int fatLength = firstSubFileOffset - fatOffset;
            if (fatLength <= 0 || fatLength % blockSize != 0)
            {
                throw new Exception("The File is incorrect!");
            }

            stream.Seek(fatOffset, SeekOrigin.Begin);
            BinaryReader reader = new BinaryReader(stream);
            byte[] fatBytes = reader.ReadBytes(fatLength);
            if (fatBytes.Length != fatLength)
            {
                throw new Exception("The File is incorrect!");
            }
            if (isEncrypted)
            {
                TinyGeoFileEncryptor encryptor = new TinyGeoFileEncryptor(password);
                fatBytes = encryptor.GetDecryptedBytes(fatBytes, 0, fatBytes.Length);
            }

            int nameLength = encoding.GetByteCount(new string(' ', 8));
            int typeLength = encoding.GetByteCount("Tpa");
            subFileInfos = new List<SubFileInfo>();
            for (int blockStart = 0; blockStart < fatBytes.Length; blockStart += blockSize)
            {
                if (fatBytes[blockStart] != 1)
                {
                    throw new Exception("The File is incorrect!");
                }
                string name = encoding.GetString(fatBytes, blockStart + 1, nameLength).TrimEnd(' ');
                string type = encoding.GetString(fatBytes, blockStart + 1 + nameLength, typeLength);
                int offset = BitConverter.ToInt32(fatBytes, blockStart + 1 + nameLength + typeLength) * blockSize;

                SubFileInfo subFileInfo = subFileInfos.Find(p => p.SubFileName == name);
                if (subFileInfo == null)
                {
                    subFileInfo = new SubFileInfo();
                    subFileInfo.SubFileName = name;
                    subFileInfos.Add(subFileInfo);
                }
                switch (type)
                {
                    case "Tpa":
                        subFileInfo.RGNOffset = offset;
                        break;
                    case "Tpb":
                        subFileInfo.TREOffset = offset;
                        break;
                    case "Tpc":
                        subFileInfo.LabelOffset = offset;
                        break;
                    default:
                        throw new Exception("The File is incorrect!");
                }
            }
        }
    }
}
