using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for CustomColumnFetchEventArgs event.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class CustomColumnFetchEventArgs : EventArgs
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private string columnName;

        [System.Reflection.Obfuscation(Exclude = true)]
        private string id;

        /// <summary>
        /// Handlers return a result only through ColumnValue; ColumnName and Id are read-only.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private string columnValue;

        public CustomColumnFetchEventArgs(string columnName, string id)
        {
            this.columnName = columnName;
            this.id = id;
            // Starts as an empty string, so if no handler sets a value the result is empty rather
            // than null.
            this.columnValue = string.Empty;
        }

        /// <summary>
        /// Gets the name of the column.
        /// </summary>
        public string ColumnName
        {
            get
            {
                return columnName;
            }
        }

        /// <summary>
        /// Gets the id of tha record.
        /// </summary>
        public string Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Gets and sets the column value.
        /// </summary>
        public string ColumnValue
        {
            get
            {
                return columnValue;
            }
            set
            {
                columnValue = value;
            }
        }
    }
}
