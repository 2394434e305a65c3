using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a LinkSource record.
    /// </summary>
    [Serializable]
    [Obfuscation]
    public class LinkRecord
    {
        [Obfuscation]
        private int recordIndex;
        [Obfuscation]
        private Dictionary<string, object> requireColumnValues;
        [Obfuscation]
        private LinkRecords source;
        [Obfuscation]
        private Collection<string> displayColumnNames;

        /// <summary>
        /// Initializes a new instance of the LinkRecord class.
        /// </summary>
        public LinkRecord()
            : this(0, null)
        { }

        /// <summary>
        /// Initializes a new instance of the LinkRecord class with the specified recordIndex and source.
        /// </summary>
        public LinkRecord(int recordIndex, LinkRecords source)
        {
            // The parameterless constructor passes index 0 and a null source.
            this.recordIndex = recordIndex;
            this.source = source;
            // Column names are compared with ordinal ignore-case, so "Name" and "NAME" are the
            // same key.
            requireColumnValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            displayColumnNames = new Collection<string>();
        }

        /// <summary>
        /// Gets or sets the index of this LinkSource record.
        /// </summary>
        public int RecordIndex
        {
            get { return recordIndex; }
            set { recordIndex = value; }
        }

        /// <summary>
        /// Gets or sets the LinkRecords for this record.
        /// </summary>
        public LinkRecords Source
        {
            get { return source; }
            set { source = value; }
        }

        /// <summary>
        /// Gets or sets the value of the specified column in this record.
        /// </summary>
        /// <returns>The value stored for the column name, compared case-insensitively.</returns>
        public object this[string key]
        {
            // Reading a column that was never set throws KeyNotFoundException. Setting a column
            // adds it or overwrites it.
            get { return requireColumnValues[key]; }
            set { requireColumnValues[key] = value; }
        }

        internal Collection<string> DisplayColumnNames
        {
            get { return displayColumnNames; }
        }
    }
}
