using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Date and time parts of a field value. TZFlag 0 means unknown, 1 local time and 100 GMT;
    /// each step above or below 100 is a quarter hour east or west of GMT.
    /// </summary>
    internal class OGRField_Date : ICloneable
    {
        public short Year;
        public byte Month;
        public byte Day;
        public byte Hour;
        public byte Minute;
        public byte Second;
        public byte TZFlag;

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
