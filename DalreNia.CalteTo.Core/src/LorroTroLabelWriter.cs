using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Writes a sub-file's label temp file: an 8-byte header (the data offset, 8, and the data
    /// length, both uint), then every label as NUL-terminated text in the given encoding, in the
    /// order whose offsets ShiftLBL recorded, padded to 512-byte blocks.
    /// </summary>
    internal class LorroTroLabelWriter
    {
        private ExpandBinaryWriter lblWriter;

        public LorroTroLabelWriter(string output)
        {
            FileStream lblFile = new FileStream(output, FileMode.Create);
            lblWriter = new ExpandBinaryWriter(lblFile);
        }

        public void WriteLBL(ShiftLBL shiftLBL, Encoding encoding)
        {
            lblWriter.Write(shiftLBL.DataOffset);
            lblWriter.Write(shiftLBL.DataLength);
            foreach (string label in shiftLBL.LBLDatas)
            {
                lblWriter.Write(encoding.GetBytes(label));
            }
        }

        public void Close()
        {
            lblWriter.Flush();
        }

        /// <summary>
        /// Pads the file to whole 512-byte blocks and closes it.
        /// </summary>
        public void AddLastBytes()
        {
            lblWriter.BaseStream.Seek(0, SeekOrigin.End);
            int restLength = (int)(512 - lblWriter.BaseStream.Length % 512);
            if (restLength != 512)
            {
                lblWriter.WriteBytes(0, restLength);
            }
            lblWriter.Close();
        }
    }
}
