using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for the GettingLinkColumnValues event.
    /// </summary>
    [Serializable]
    public class GettingLinkColumnValuesLinkDataSourceEventArgs : System.ComponentModel.CancelEventArgs
    {
        [Obfuscation]
        private Dictionary<string, string> linkColumnValues;
        [Obfuscation]
        private Collection<string> linkColumnNames;

        /// <summary>
        /// Initializes a new instance of the <see cref="GettingLinkColumnValuesLinkDataSourceEventArgs"/> class.
        /// </summary>
        public GettingLinkColumnValuesLinkDataSourceEventArgs()
            : this(null, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GettingLinkColumnValuesLinkDataSourceEventArgs"/> class.
        /// </summary>
        /// <param name="linkColumnNames">The specified link column names to get.</param>
        /// <param name="linkColumnValues"><see ref="Dictionary&lt;TKey,TValue&gt;">Dictionary</see> contains a collection of keys and values.</param>
        public GettingLinkColumnValuesLinkDataSourceEventArgs(IEnumerable<string> linkColumnNames, Dictionary<string, string> linkColumnValues)
        {
            // Entries are copied into a new dictionary, so handlers can add or remove values
            // without touching the caller's dictionary. A null argument gives an empty dictionary.
            this.linkColumnValues = new Dictionary<string, string>();
            if (linkColumnValues != null)
            {
                foreach (KeyValuePair<string, string> pair in linkColumnValues)
                {
                    this.linkColumnValues.Add(pair.Key, pair.Value);
                }
            }

            // Names are copied the same way, and a null argument gives an empty collection.
            // Duplicate names are kept, because a Collection does not reject them.
            this.linkColumnNames = new Collection<string>();
            if (linkColumnNames != null)
            {
                foreach (string linkColumnNameString in linkColumnNames)
                {
                    this.linkColumnNames.Add(linkColumnNameString);
                }
            }
        }

        /// <summary>
        /// Gets the dictionary of link column names and values.
        /// </summary>
        public Dictionary<string, string> LinkColumnValues
        {
            get { return linkColumnValues; }
        }

        /// <summary>
        /// Gets the collection of names of the link columns.
        /// </summary>
        public Collection<string> LinkColumnNames
        {
            get { return linkColumnNames; }
        }
    }
}
