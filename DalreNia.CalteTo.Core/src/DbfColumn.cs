using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A column of a dBase (.dbf) file. For a column with decimals, Length counts the digits
    /// before the decimal point, and the width of the field (MaxLength) adds the decimals and
    /// the separator: Length 8 with DecimalLength 3 is 12 characters wide.
    /// </summary>
    [Serializable]
    public class DbfColumn : FeatureSourceColumn
    {
        [Obfuscation(Exclude = true)]
        private DbfColumnType columnType;
        [Obfuscation(Exclude = true)]
        private int length;
        [Obfuscation(Exclude = true)]
        private int decimalLength;

        public DbfColumn(string columnName, DbfColumnType columnType, int length, int decimalLength)
            : base(columnName, columnType.ToString(), length)
        {
            if (decimalLength != 0 && (columnType == DbfColumnType.Character || columnType == DbfColumnType.String))
            {
                throw new ArgumentException(ExceptionDescription.DecimalLengthInValidForStringColumnType, "decimalLength");
            }

            this.columnType = columnType;
            this.length = length;
            this.decimalLength = decimalLength;
            UpdateMaxLength();
        }

        public DbfColumnType ColumnType
        {
            get { return columnType; }
            set
            {
                columnType = value;
                TypeName = value.ToString();
            }
        }

        public int Length
        {
            get { return length; }
            set
            {
                length = value;
                UpdateMaxLength();
            }
        }

        public int DecimalLength
        {
            get { return decimalLength; }
            set
            {
                decimalLength = value;
                UpdateMaxLength();
            }
        }

        private void UpdateMaxLength()
        {
            MaxLength = decimalLength > 0 ? length + decimalLength + 1 : length;
        }
    }
}
