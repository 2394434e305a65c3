using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Describes one column of a feature source: its name, the name of its type and its maximum
    /// length.
    /// </summary>
    [Serializable]
    public class FeatureSourceColumn
    {
        private string columnName;
        private string typeName;
        private int maxLength;

        /// <summary>
        /// Creates a column with the given name, of type "String" and no maximum length (0).
        /// </summary>
        public FeatureSourceColumn(string columnName)
            : this(columnName, "String", 0)
        {
        }

        public FeatureSourceColumn(string columnName, string typeName, int maxLength)
        {
            this.columnName = columnName;
            this.typeName = typeName;
            this.maxLength = maxLength;
        }

        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }

        public string TypeName
        {
            get { return typeName; }
            set { typeName = value; }
        }

        public int MaxLength
        {
            get { return maxLength; }
            set { maxLength = value; }
        }
    }
}
