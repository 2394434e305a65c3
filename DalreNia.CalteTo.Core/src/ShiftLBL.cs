/*
 * Turns a list of file-like names into a label table. Each name loses everything from its last '.'
 * onward and gains a trailing NUL character. LBLDictionary maps each original name to the byte
 * offset of its shortened string within all the strings encoded back to back, and DataLength is
 * the total byte count. DataOffset is fixed at 8.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    internal class ShiftLBL
    {
        #region Properties

        public uint DataOffset { get; private set; }

        public UInt32 DataLength { get; private set; }

        public List<string> LBLDatas { get; set; }

        public Dictionary<string, int> LBLDictionary { get; private set; }

        #endregion

        #region Constructor

        public ShiftLBL()
        {
            DataOffset = 8;
            LBLDictionary = new Dictionary<string, int>();
            LBLDatas = new List<string>();
        }

        #endregion

        #region Functions

        public void SetLBLData(List<string> lbls, Encoding encoding)
        {
            foreach (var item in lbls)
            {
                // A name with no '.' makes LastIndexOf return -1, so Substring throws
                // ArgumentOutOfRangeException.
                LBLDatas.Add(item.Substring(0, item.LastIndexOf(".")) + "\0");
            }

            setDataDictory(lbls, encoding);
        }

        private void setDataDictory(List<string> lbls, Encoding encoding)
        {
            // Example in ASCII: "ab.txt" and "c.d" become "ab\0" (3 bytes) and "c\0" (2 bytes),
            // giving offsets 0 and 3 and a DataLength of 5.
            Int32 offset = 0;
            for (int i = 0; i < LBLDatas.Count; i++)
            {
                // A duplicate name makes Dictionary.Add throw ArgumentException.
                LBLDictionary.Add(lbls[i], offset);
                byte[] textBytes = encoding.GetBytes(LBLDatas[i]);
                offset += textBytes.Length;
            }

            DataLength = (uint)offset;
        }
        #endregion
    }
}
