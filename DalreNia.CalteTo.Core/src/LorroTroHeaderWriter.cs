/*
 * Builds a container file. WriteHeader writes a fixed 512-byte header block, then the label column
 * names padded to whole 512-byte blocks, then one 512-byte table entry per sub-file giving the
 * block where that sub-file starts. WriteRGN, WriteTRE and WriteLBL each append a temp file at the
 * writer's current position and then delete it. The start values assume the sub-files follow the
 * header directly and in list order. WriteHeader opens each sub-file's temp file to measure it, so
 * those files must still exist when it runs.
 */
using System;
using System.IO;

using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    internal class LorroTroHeaderWriter
    {
        private string lorroTroFilePathName;
        private ExpandBinaryWriter writer;

        /// <summary>
        /// FileMode.Create replaces any existing file. Any failure while opening it is rethrown as
        /// a plain Exception, and the original error is not kept.
        /// </summary>
        public LorroTroHeaderWriter(string lorroTroFilePathName)
        {
            try
            {
                this.lorroTroFilePathName = lorroTroFilePathName;
                var s = new FileStream(lorroTroFilePathName, FileMode.Create, FileAccess.Write);
                this.writer = new ExpandBinaryWriter(s);
            }
            catch (Exception)
            {
                throw new Exception("Create LorroTro File Failed");
            }
        }

        public void WriteHeader(List<ShifterLorroTroFAT> shifterLorroTroFATs, LorroTroParameters lorroTroParameters, double extentWidthLimitation, TinyGeoFileType type)
        {
            // Seeking back by the current position returns to offset 0, so the header always
            // overwrites the start of the file.
            this.writer.BaseStream.Seek(-this.writer.BaseStream.Position, SeekOrigin.Current);

            this.writer.Write(Convert.ToByte(0));

            this.writer.Write(Convert.ToByte(5));

            this.writer.Write(Convert.ToInt32(0));


            //Get the field info bytes

            string lblColumnKey = "";
            // Every name is followed by '|', including the last, so the names a and b give "a|b|".
            foreach (string lblColumn in lorroTroParameters.LblColumnNames)
            {
                lblColumnKey = lblColumnKey.Insert(lblColumnKey.Length, lblColumn + "|");
            }
            byte[] lblBytes = lorroTroParameters.Encoding.GetBytes(lblColumnKey);
            // There is always at least one block: 100 bytes give 1 block plus 412 zero bytes,
            // while exactly 512 bytes give 2 blocks plus 512 zero bytes.
            int lblPoints = (lblBytes.Length / 512) + 1;
            int FATItemCount = shifterLorroTroFATs.Count + lblPoints;

            // The header size counts the fixed block plus one block per table entry and label
            // block. For example, 2 sub-files and 1 label block give 512 + 3*512 = 2048.
            this.writer.Write(Convert.ToInt32(512 + FATItemCount * 512));
            this.writer.Write(Convert.ToDouble(extentWidthLimitation));
            this.writer.Write(Convert.ToInt32(lorroTroParameters.Encoding.CodePage));
            this.writer.Write(Convert.ToInt32(lblBytes.Length));
            this.writer.Write(Convert.ToByte(type));

            // The fields so far take 1+1+4+4+8+4+4+1 = 27 bytes, so 485 zeros complete the first
            // 512-byte block.
            this.writer.WriteBytes(0, 485);
            this.writer.Write(lblBytes);
            this.writer.WriteBytes(0, 512 * lblPoints - lblBytes.Length);

            // The first start block is the header size divided by the first sub-file's BlockSize,
            // rounded up, so 2048 bytes with BlockSize 512 give 4. An empty list throws here.
            int startPart = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(512 + FATItemCount * 512) / Convert.ToDouble(shifterLorroTroFATs[0].BlockSize)));

            foreach (ShifterLorroTroFAT shifterLorroTroFAT in shifterLorroTroFATs)
            {
                WriteEachFATBlock(shifterLorroTroFAT, startPart, lorroTroParameters.Encoding);
                // The temp file's name is the container path with SubFileType and SubFileNumber
                // appended. Its length in 512-byte units, truncated, moves the next start block
                // forward.
                using (FileStream tempFile = new FileStream(lorroTroFilePathName + shifterLorroTroFAT.SubFileType + shifterLorroTroFAT.SubFileNumber, FileMode.Open))
                {
                    startPart = startPart + Convert.ToInt32((int)tempFile.Length / 512);
                }
            }
        }

        /// <summary>
        /// The entry fills exactly 512 bytes only when the name and type encode to 11 bytes
        /// together, because the flag, the start value and the padding take 501.
        /// </summary>
        void WriteEachFATBlock(ShifterLorroTroFAT shifterLorroTroFAT, int startPart, System.Text.Encoding encoding)
        {
            this.writer.Write(Convert.ToByte(1));
            this.writer.Write(encoding.GetBytes(shifterLorroTroFAT.SubFileName.ToString()));
            this.writer.Write(encoding.GetBytes(shifterLorroTroFAT.SubFileType));
            this.writer.Write(Convert.ToInt32(startPart));
            this.writer.WriteBytes(0, 496);
        }

       

        /// <summary>
        /// Copies in 512-byte reads until the end of the file. The last read may return fewer
        /// bytes, and they are written without padding. A failure to open the file becomes a
        /// SystemException, and the temp file is deleted only after its reader is closed.
        /// </summary>
        public void WriteRGN(string rgnTempPath)
        {
           


            FileStream rgnFileStream;
            BinaryReader rgnReader;
            try
            {
                rgnFileStream = new FileStream(rgnTempPath, FileMode.Open);
                rgnReader = new BinaryReader(rgnFileStream);


            }
            catch
            {
                throw new SystemException("Open tpa File Failed");
            }
            while (rgnReader.BaseStream.Position < rgnReader.BaseStream.Length)
            {
                this.writer.Write(rgnReader.ReadBytes(512));
                
            }
            rgnReader.Close();
            System.IO.File.Delete(rgnTempPath);
        }

        /// <summary>
        /// Follows the same copy, close and delete steps as WriteRGN, for the tree temp file.
        /// </summary>
        public void WriteTRE(string treTempPath)
        {
           
            FileStream treFileStream;
            BinaryReader treReader;
            try
            {
                treFileStream = new FileStream(treTempPath, FileMode.Open);
                treReader = new BinaryReader(treFileStream);


            }
            catch
            {
                throw new SystemException("Open tpb File Failed");
            }
            while (treReader.BaseStream.Position < treReader.BaseStream.Length)
            {
                this.writer.Write(treReader.ReadBytes(512));
                
            }
            treReader.Close();
            System.IO.File.Delete(treTempPath);
        }

        /// <summary>
        /// Follows the same copy, close and delete steps as WriteRGN, for the label temp file.
        /// </summary>
        public void WriteLBL(string lblTempPath)
        {
            FileStream lblFileStream;
            BinaryReader lblReader;
            try
            {
                lblFileStream = new FileStream(lblTempPath, FileMode.Open);
                lblReader = new BinaryReader(lblFileStream);

            }
            catch
            {
                throw new SystemException("Open tpc File Failed");
            }
            while (lblReader.BaseStream.Position < lblReader.BaseStream.Length)
            {
                this.writer.Write(lblReader.ReadBytes(512));
            }
            lblReader.Close();
            System.IO.File.Delete(lblTempPath);
        }

        public void Close()
        {
            // Flushes buffered bytes before closing, so the last appended data reaches the file.
            this.writer.Flush();
            this.writer.Close();
        }
    }
}
