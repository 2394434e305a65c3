using System;
using System.Reflection;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a source of link records.
    /// </summary>
    [Serializable]
    public class LinkSource : IDataSourceLinkable
    {
        [Obfuscation]
        private string id;
        [Obfuscation]
        private Collection<LinkSource> linkSources;
        [Obfuscation]
        private string linkExpression;
        [Obfuscation]
        private Collection<string> linkExpressions;
        [Obfuscation]
        private LinkRecords records;

        /// <summary>
        /// Initializes a new instance of the LinkSource class.
        /// </summary>
        public LinkSource()
        {
            // Each instance gets a new GUID as its Id, and nothing shown changes it afterward.
            id = Guid.NewGuid().ToString();
            linkSources = new Collection<LinkSource>();
            linkExpressions = new Collection<string>();
        }

        /// <summary>
        /// Gets the records in this LinkSource.
        /// </summary>
        public LinkRecords Records
        {
            get
            {
                // Every read of Records calls Reset first, so each caller gets the records back in
                // their reset state.
                records.Reset();
                return records;
            }
            // The records field starts null. A derived class must set it before Name, IsOpen,
            // Open, Close or column access is used, since all of them dereference it.
            protected set { records = value; }
        }

        /// <summary>
        /// Gets the Id of this LinkSource.
        /// </summary>
        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Gets and sets the string name value of this LinkSource.
        /// </summary>
        public string Name
        {
            get { return records.Name; }
            set { records.Name = value; }
        }

        /// <summary>
        /// Gets whether this LinkSource is open or closed.
        /// </summary>
        public bool IsOpen
        {
            get { return records.IsOpen; }
        }

        /// <summary>
        /// Gets the linking expressions which determine how LinkSource records are joined against the related data source records.
        /// </summary>
        public Collection<string> LinkExpressions
        {
            get { return linkExpressions; }
        }

        /// <summary>
        /// Gets the LinkSources that are linked to this LinkSource.
        /// </summary>
        public Collection<LinkSource> LinkSources
        {
            get { return linkSources; }
        }

        /// <summary>
        /// Gets a Collection of strings that represents the column names that will not be returned when the GetColumns method is called.
        /// </summary>
        public Collection<string> ColumnNamesToExclude
        {
            get { return records.ColumnNamesToExclude; }
        }

        /// <summary>
        /// Gets or sets whether the drawing cache of the current LinkSource is enabled.
        /// </summary>
        public bool IsDrawingCacheEnabled
        {
            get { return records.IsDrawingCacheEnabled; }
            set { records.IsDrawingCacheEnabled = value; }
        }

        /// <summary>
        /// Opens the LinkSource and allows access to its records.
        /// </summary>
        public void Open()
        {
            // Opening an open source does nothing. Records are opened before OpenCore so that an
            // override can already use them.
            if (!IsOpen)
            {
                records.Open();
                OpenCore();
            }
        }

        /// <summary>
        /// When overridden in a derived class, opens the LinkSource.
        /// </summary>
        protected virtual void OpenCore() { }

        /// <summary>
        /// Closes the LinkSource and disallows access to its records.
        /// </summary>
        public void Close()
        {
            // Closing a closed source does nothing. Records are closed before CloseCore runs.
            if (IsOpen)
            {
                records.Close();
                CloseCore();
            }
        }

        /// <summary>
        /// When overridden in a derived class, closes the LinkSource.
        /// </summary>
        protected virtual void CloseCore() { }

        /// <summary>
        /// Returns the names of the columns in the LinkSource.
        /// </summary>
        /// <returns>
        /// A collection of column names.
        /// </returns>
        public Collection<string> GetColumnNames()
        {
            // Column names come through the virtual core method, so a derived class can replace
            // the list the records give.
            return GetColumnNamesCore();
        }

        /// <summary>
        /// When overridden in a derived class, returns the names of the columns in the DataSource.
        /// </summary>
        protected virtual Collection<string> GetColumnNamesCore()
        {
            return records.GetColumnNames();
        }

        /// <summary>
        /// An open source is closed before geoserializing, so it is written in the closed state.
        /// </summary>
        [OnGeoserializing]
        private void OnGeoserializing()
        {
            if (IsOpen)
            {
                Close();
            }
        }
    }
}
