/*
 * Turns a sub-file name into an 8-character, space-padded StringBuilder and records the file
 * number taken from the name, its type and a fixed block size.
 */
using System;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    internal class ShifterLorroTroFAT
    {
        #region Class Level Variables
        private string _subfiletype;
        private StringBuilder _subfilename;
        private ushort _blocksize;
        private int _subfilenumber;
        #endregion

        #region Properties
        public string SubFileType
        {
            get { return _subfiletype; }
            private set { _subfiletype = value; }
        }
        public StringBuilder SubFileName
        {
            get { return _subfilename; }
            private set { _subfilename = value; }
        }
        public ushort BlockSize
        {
            get { return _blocksize; }
            private set { _blocksize = value; }
        }
        public int SubFileNumber
        {
            get { return _subfilenumber; }
            private set { _subfilenumber = value; }
        }
        #endregion

        #region Public Methods
        public void Shift(StringBuilder name, string type)
        {
            SubFileName = HandleName(name);
            SubFileType = type;
            BlockSize = 2 << 8; // 512
        }
        #endregion

        #region Private Methods
        private StringBuilder HandleName(StringBuilder Name)
        {
            Int32 count = (Int32)Name.Length;
            // The number is read from the fourth character onward. A name shorter than 3
            // characters, or one with non-digits after that point, makes this line throw.
            SubFileNumber = Convert.ToInt32(Name.ToString().Substring(3));
            // Setting Length to 8 truncates a longer name and pads a shorter one, and the loop
            // then sets the added characters to spaces. For example, "ABC12" gives number 12 and
            // "ABC12" followed by three spaces. The caller's builder is changed in place and
            // returned.
            Name.Length = 8;
            for (int i = count; i < 8; i++)
            {
                Name[i] = Convert.ToChar(32);
            }
            return Name;
        }
        #endregion
    }
}
