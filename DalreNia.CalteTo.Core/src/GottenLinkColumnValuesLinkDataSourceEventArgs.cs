using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for the <see cref="SqlServerSpatialLink.GottenLinkColumnValues"/>.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = false, StripAfterObfuscation = true, ApplyToMembers = true)]
    public class GottenLinkColumnValuesLinkDataSourceEventArgs :  EventArgs
    {
        [Obfuscation]
        private Collection<string> linkColumnNames;
        [Obfuscation]
        private Dictionary<string, string> linkColumnValues;

        /// <summary>
        /// Initializes a new instance of the <see cref="GottenLinkColumnValuesLinkDataSourceEventArgs"/> class.
        /// </summary>
        public GottenLinkColumnValuesLinkDataSourceEventArgs() :this(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GottenLinkColumnValuesLinkDataSourceEventArgs"/> class.
        /// </summary>
        /// <param name="linkColumnNames">User created link column names.</param>
        /// <param name="linkColumnValues">User created link column values.</param>
        public GottenLinkColumnValuesLinkDataSourceEventArgs(IEnumerable<string> linkColumnNames, Dictionary<String, String> linkColumnValues)
        {
            // Copies the caller's names into a new collection; a null argument gives an empty one.
            this.linkColumnNames = new Collection<string>();
            if (linkColumnNames != null)
            {
                foreach (var item in linkColumnNames)
                {
                    this.linkColumnNames.Add(item);
                }
            }

            // Copied into a new dictionary with default key comparison, so a comparer on the
            // source dictionary is not kept; keys stay unique because they come from a dictionary.
            this.linkColumnValues = new Dictionary<string, string>();
            if (linkColumnValues != null)
            {
                foreach (var item in linkColumnValues)
                {
                    this.linkColumnValues.Add(item.Key, item.Value);
                 }
            }
        }

        /// <summary>
        /// Gets the link column names.
        /// </summary>
        /// <value>The link column names.</value>
        public Collection<string> LinkColumnNames
        {
            // Both properties return the live collections; handlers may change them in place.
            get { return linkColumnNames; }
        }

        /// <summary>
        /// Gets the link column values
        /// </summary>
        /// <value>The link column values.</value>
        public Dictionary<string, string> LinkColumnValues
        {
            get
            {
                return linkColumnValues;
            }
        }
    }
}
