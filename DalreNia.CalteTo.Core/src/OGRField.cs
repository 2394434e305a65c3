using System;
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The value of one attribute field; which member holds it depends on the field type, and
    /// Set tells whether a value was assigned at all.
    /// </summary>
    internal class OGRField : ICloneable
    {
        public bool Set;
        public int Integer;
        public double Real;
        public string Str;
        public OGRField_Date Date = new OGRField_Date();
        public List<int> IntegerList;
        public List<double> RealList;
        public List<string> StringList;
        public List<byte> Binary;

        /// <summary>
        /// The copy has its own date and lists, so changing one value leaves the other alone.
        /// </summary>
        public object Clone()
        {
            OGRField poField = (OGRField)MemberwiseClone();
            poField.Date = (OGRField_Date)Date.Clone();
            if (IntegerList != null) poField.IntegerList = new List<int>(IntegerList);
            if (RealList != null) poField.RealList = new List<double>(RealList);
            if (StringList != null) poField.StringList = new List<string>(StringList);
            if (Binary != null) poField.Binary = new List<byte>(Binary);
            return poField;
        }
    }
}
