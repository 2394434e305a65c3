using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The event arguments passed with ResolvingDuplicateLinkColumns event.
    /// </summary>
    [Serializable]
    public class ResolvingDuplicateLinkColumnsLinkDataSourceEventArgs : EventArgs
    {
        [System.Reflection.Obfuscation()]
        private Collection<string> sourceColumnNames;
        [System.Reflection.Obfuscation()]
        private string currentColumnName;


        /// <summary>
        /// Initializes a new instance of the ResolvingDuplicateLinkColumnsLinkDataSourceEventArgs class.
        /// </summary>
        public ResolvingDuplicateLinkColumnsLinkDataSourceEventArgs()
            : this(null, string.Empty)
        { }

        /// <summary>
        /// Initializes a new instance of the ResolvingDuplicateLinkColumnsLinkDataSourceEventArgs class. 
        /// </summary>
        /// <param name="sourceColumnNames">Indicates existing column names.</param>
        /// <param name="currentColumnName">Indicates current column name.</param>
        public ResolvingDuplicateLinkColumnsLinkDataSourceEventArgs(IEnumerable<string> sourceColumnNames, string currentColumnName)
        {
            this.currentColumnName = currentColumnName;

            // Copies the caller's names into a new collection, so later changes to that sequence
            // do not reach this instance. A null sequence gives an empty collection, never null.
            this.sourceColumnNames = new Collection<string>();
            if (sourceColumnNames != null)
            {
                foreach (string item in sourceColumnNames)
                {
                    this.sourceColumnNames.Add(item);
                }
            }
        }

        /// <summary>
        /// Gets or sets the collection of existing column names.
        /// </summary>
        public Collection<string> SourceColumnNames
        {
            get
            {
                return sourceColumnNames;
            }
            // Stores the given collection itself, so it can be null or shared with the caller.
            set
            {
                sourceColumnNames = value;
            }
        }

        /// <summary>
        /// Gets or sets the current column name.
        /// </summary>
        public string CurrentColumnName
        {
            get
            {
                return currentColumnName;
            }
            set
            {
                currentColumnName = value;
            }
        }
    }
}
