using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Base class of LinkDataSource the represents a collection of attribute from DataSource.
    /// </summary>
    /// <remarks>
    /// A LinkDataSource has three basic functionalities: 
    /// 1.Opening and closing spatial data source connections 
    /// 2.Specifying where the source of spatial data sits 
    /// 3.Retrieving table column definitions and spatial data
    /// </remarks>
    [Serializable]
    public abstract class LinkDataSource
    {
        /// <summary>
        /// Not serialized, so a deserialized source always starts closed and must be opened again.
        /// </summary>
        [NonSerialized]
        private bool isOpen;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkDataSource"/> class.
        /// </summary>
        protected LinkDataSource()
        {
            // A new source is enabled unless this is turned off.
            isEnabled = true;
        }

        /// <summary>
        /// Occurs before the method GetLinkColumnValues is done.
        /// </summary>
        public event EventHandler<GettingLinkColumnValuesLinkDataSourceEventArgs> GettingLinkColumnValues;

        /// <summary>
        /// Occurs when the method GetLinkColumnValues is done.
        /// </summary>
        public event EventHandler<GottenLinkColumnValuesLinkDataSourceEventArgs> GottenLinkColumnValues;

        /// <summary>
        /// Occurs before resolving duplicate link columns. You have the opportunity to specify the link column to use.
        /// </summary>
        public event EventHandler<ResolvingDuplicateLinkColumnsLinkDataSourceEventArgs> ResolvingDuplicateLinkColumns;

        /// <summary>
        /// Gets or sets whether the LinkDataSource is enable.
        /// </summary>
        [Obfuscation]
        private bool isEnabled;

        /// <summary>
        /// Gets or sets whether the LinkDataSource is enable.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of LinkDataSource.
        /// </summary>
        [Obfuscation]
        private string name;

        /// <summary>
        /// Gets or sets the name of LinkDataSource.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets whether the datasource is open.
        /// </summary>
        public bool IsOpen
        {
            get { return IsOpenCore; }
        }

        /// <summary>
        /// Opens the data source connection.
        /// </summary>
        protected virtual bool IsOpenCore
        {
            get
            {
                return isOpen;
            }
            set
            {
                isOpen = true;
            }
        }

        /// <summary>
        /// Opens the data source connection.
        /// </summary>
        public void Open()
        {
            // The open state is set before OpenCore runs, so it already reads as open while
            // OpenCore executes. A second call to Open does nothing.
            if (!IsOpenCore)
            {
                IsOpenCore = true;
                OpenCore();
            }
        }

        /// <summary>
        /// Closes the data source connection and resets any properties it may have retrieved from the data source.
        /// </summary>
        public void Close()
        {
            // The flag is cleared before CloseCore runs. Calling Close on a source that is already
            // closed does nothing.
            if (isOpen)
            {
                isOpen = false;
                CloseCore();
            }
        }

        /// <summary>
        /// Gets or sets the feature source link column name.
        /// </summary>
        private string featureSourceLinkColumnName;

        /// <summary>
        /// Gets or sets the feature source link column name.
        /// </summary>
        public string FeatureSourceLinkColumnName
        {
            get { return featureSourceLinkColumnName; }
            set { featureSourceLinkColumnName = value; }
        }

        /// <summary>
        /// Gets or sets the link data source link column name.
        /// </summary>
        private string dataSourceLinkColumnName;


        /// <summary>
        /// Gets or sets the link data source link column name.
        /// </summary>
        public string DataSourceLinkColumnName
        {
            get { return dataSourceLinkColumnName; }
            set { dataSourceLinkColumnName = value; }
        }

        /// <summary>
        /// Retrieves a collection of feature source columns that describe the structure of the link datasource.
        /// </summary>
        /// <returns>Collection of feature source columns that describe the structure of the featuresource.</returns>
        public Collection<FeatureSourceColumn> GetColumns()
        {
            Collection<FeatureSourceColumn> columns = GetColumnsCore();
            return columns;
        }

        /// <summary>
        /// Gets column collection.
        /// </summary>
        /// <returns>Column collection.</returns>
        /// <remarks>Subclass which can obtain an exact schema information of the feature source should override this method.</remarks>
        protected virtual Collection<FeatureSourceColumn> GetColumnsCore()
        {
            return new Collection<FeatureSourceColumn>();
        }

        /// <summary>
        /// Collection of names of all columns in the current featuresource.
        /// </summary>
        /// <returns>Collection of names of all columns.</returns>
        public Collection<string> GetColumnNames()
        {
            Collection<string> columnNames = new Collection<string>();
            foreach (FeatureSourceColumn column in GetColumns())
            {
                columnNames.Add(column.ColumnName);
            }

            return columnNames;
        }

        /// <summary>
        /// Get all the column values.
        /// </summary>
        /// <returns>All the column values.</returns>
        public Collection<Collection<string>> GetAllColumnValues()
        {
            // Each inner collection holds a row's values in the dictionary's enumeration order,
            // and the column names are dropped. Callers that need names should use
            // GetAllColumnValuesCore.
            Collection<Collection<string>> allColumnValues = new Collection<Collection<string>>();
            Collection<Dictionary<string, string>> dictionaries = GetAllColumnValuesCore();
            foreach (Dictionary<string, string> dictionary in dictionaries)
            {
                Collection<string> columnValues = new Collection<string>();
                foreach (var valuePair in dictionary)
                {
                    columnValues.Add(valuePair.Value);
                }

                allColumnValues.Add(columnValues);
            }

            return allColumnValues;
        }

        /// <summary>
        /// Get all the column values.
        /// </summary>
        /// <returns>All the column values.</returns>
        protected abstract Collection<Dictionary<string, string>> GetAllColumnValuesCore();

        /// <summary>
        /// Gets link column values from this datasource based on current value. 
        /// </summary>
        /// <param name="linkColumnValues">Current data source link column value.</param>
        /// <param name="returningColumnNames">Column names from DataSource.</param>
        /// <returns>Link column values</returns>
        public Dictionary<string, string> GetLinkColumnValues(Dictionary<string, string> linkColumnValues, IEnumerable<string> returningColumnNames)
        {
            Dictionary<string, string> returnDictionary = new Dictionary<string, string>();

            // An empty list of returning columns gives back an empty dictionary and raises no
            // events. The list must not be null, because Count() is called on it.
            if (returningColumnNames.Count() == 0)
                return returnDictionary;

            // Handlers receive copies of the values and names. They may edit them or set Cancel.
            // If they cancel, an empty dictionary is returned.
            GettingLinkColumnValuesLinkDataSourceEventArgs gettingArgs = new GettingLinkColumnValuesLinkDataSourceEventArgs(returningColumnNames, linkColumnValues);
            OnGettingLinkColumnValues(gettingArgs);
            if (!gettingArgs.Cancel)
            {
                returnDictionary = GetLinkColumnValuesCore(gettingArgs.LinkColumnValues, gettingArgs.LinkColumnNames);
                GottenLinkColumnValuesLinkDataSourceEventArgs gottenArgs = new GottenLinkColumnValuesLinkDataSourceEventArgs(gettingArgs.LinkColumnNames, returnDictionary);
                OnGottenLinkColumnValues(gottenArgs);

                // The result is rebuilt from the Gotten event's dictionary, so changes made by
                // those handlers are what callers get.
                returnDictionary.Clear();

                foreach (KeyValuePair<string, string> linkColumnValue in gottenArgs.LinkColumnValues)
                {
                    // A returned column counts as a duplicate when its name already appears in the
                    // caller's incoming values. A handler can supply the name to store it under.
                    // If no name is given, the value is dropped. For example, an incoming "NAME"
                    // plus a returned "NAME" could be stored as "NAME2".
                    if (linkColumnValues.ContainsKey(linkColumnValue.Key))
                    {
                        // resolving dup link columns
                        ResolvingDuplicateLinkColumnsLinkDataSourceEventArgs resolvingDuplicateLinkColumnsLinkDataSourceEventArgs =
                            new ResolvingDuplicateLinkColumnsLinkDataSourceEventArgs(gettingArgs.LinkColumnValues.Keys, linkColumnValue.Key);
                        OnResolvingDuplicateLinkColumns(resolvingDuplicateLinkColumnsLinkDataSourceEventArgs);

                        if (!string.IsNullOrEmpty(resolvingDuplicateLinkColumnsLinkDataSourceEventArgs.CurrentColumnName))
                        {
                            returnDictionary[resolvingDuplicateLinkColumnsLinkDataSourceEventArgs.CurrentColumnName] = linkColumnValue.Value;
                        }
                    }
                    else
                    {
                        returnDictionary[linkColumnValue.Key] = linkColumnValue.Value;
                    }
                }
            }

            return returnDictionary;
        }

        /// <summary>
        /// Collects the names written inside square brackets, and ignores any text outside them.
        /// For example, "[STATE]_[CITY]" gives {"STATE", "CITY"}.
        /// </summary>
        internal static Collection<string> GetRequiredSourceColumnNames(string linkColumnName)
        {
            Collection<string> returnCollection = new Collection<string>();
            for (int i = 0; i < linkColumnName.Length; i++)
            {
                string columnName = string.Empty;

                if (linkColumnName[i] == '[')
                {
                    i++;

                    while (linkColumnName[i] != ']')
                    {
                        columnName += linkColumnName[i];
                        i++;
                    }

                    returnCollection.Add(columnName);
                }
            }

            return returnCollection;
        }

        /// <summary>
        /// Gets link column values from this datasource based on current value. 
        /// </summary>
        /// <param name="linkColumnValues">Current data source link column value.</param>
        /// <param name="returningColumnNames">Column names from DataSource.</param>
        /// <returns>Link column values</returns>
        protected virtual Dictionary<string, string> GetLinkColumnValuesCore(Dictionary<string, string> linkColumnValues, IEnumerable<string> returningColumnNames)
        {
            Dictionary<string, string> returnDictionary = new Dictionary<string, string>();

            Collection<Dictionary<string, string>> rows = GetAllColumnValuesCore();
            // With no rows there is nothing to match, so an empty result is returned.
            if (rows.Count == 0)
                return returnDictionary;

            // Each "[key]" in the link expression is replaced by the feature's value for that key.
            // For example, "[STATE]_[CITY]" with STATE=TX and CITY=Austin becomes "TX_Austin".
            // Text without brackets stays as written.
            string featureSourceColumnName = FeatureSourceLinkColumnName;
            foreach (KeyValuePair<string, string> linkColumnValue in linkColumnValues)
            {
                featureSourceColumnName = featureSourceColumnName.Replace("[" + linkColumnValue.Key + "]", linkColumnValue.Value);
            }

            foreach (Dictionary<string, string> row in rows)
            {
                string linkColumnName = DataSourceLinkColumnName;
                foreach (KeyValuePair<string, string> columnValue in row)
                {
                    linkColumnName = linkColumnName.Replace("[" + columnValue.Key + "]", columnValue.Value);
                }

                // Matching ignores case. When several rows match, later rows overwrite earlier
                // ones, so the last matching row wins. Each returning column must exist in the
                // row, or the indexer throws KeyNotFoundException.
                if (featureSourceColumnName.Equals(linkColumnName, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (string returningColumnName in returningColumnNames)
                    {
                        returnDictionary[returningColumnName] = row[returningColumnName];
                    }
                }
            }

            return returnDictionary;
        }


        /// <summary>
        /// Opens the data source connection.
        /// </summary>
        protected virtual void OpenCore()
        {
        }

        /// <summary>
        /// Closes the data source connection.
        /// </summary>
        protected virtual void CloseCore()
        {
        }

        /// <summary>
        /// Called when method GetLinkColumnValues is about to be done.
        /// </summary>
        /// <param name="e"> Provides data for the GettingLinkColumnValues event.</param>
        protected virtual void OnGettingLinkColumnValues(GettingLinkColumnValuesLinkDataSourceEventArgs e)
        {
            // The delegate is copied to a local first, so an unsubscribe between the null check
            // and the call cannot leave a null delegate to invoke.
            EventHandler<GettingLinkColumnValuesLinkDataSourceEventArgs> handler = GettingLinkColumnValues;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Called when method GetLinkColumnValues is done.
        /// </summary>
        /// <param name="e">Provides data for the GottenLinkColumnValues event.</param>
        protected virtual void OnGottenLinkColumnValues(GottenLinkColumnValuesLinkDataSourceEventArgs e)
        {
            EventHandler<GottenLinkColumnValuesLinkDataSourceEventArgs> handler = GottenLinkColumnValues;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Called before resolving duplicate link columns. You have the opportunity to specify the link column to use.
        /// </summary>
        /// <param name="e">Provides data for the ResolvingDuplicateLinkColumns event.</param>
        protected virtual void OnResolvingDuplicateLinkColumns(ResolvingDuplicateLinkColumnsLinkDataSourceEventArgs e)
        {
            EventHandler<ResolvingDuplicateLinkColumnsLinkDataSourceEventArgs> handler = ResolvingDuplicateLinkColumns;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private static void CheckLinkDataSourceIsOpen(bool isOpen)
        {
            if (!isOpen)
                throw new InvalidOperationException("The LinkDataSource is not open. Please call the Open method before calling this method.");
        }
    }
}
