using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents an easy data source from which to link data from DBF file.
    /// </summary>
    [Serializable]
    internal class DbfLinkDataSource : LinkDataSource
    {
        #region Fields

        /// <summary>
        /// Encoding, the open reader and the lookup index are not serialized, so after
        /// deserialization they are null and Encoding must be set again before OpenCore is called.
        /// </summary>
        [NonSerialized]
        private Encoding encoding;
        [NonSerialized]
        private GeoDbf geoDbf;
        [NonSerialized]
        private Dictionary<string, int> recordDictionary;

        /// <summary>
        /// Only the path and culture travel with a serialized instance.
        /// </summary>
        [Obfuscation]
        private string dbfPathFileName;
        [Obfuscation]
        private CultureInfo cultureInfo;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DbfLinkDataSource"/> class.
        /// </summary>
        public DbfLinkDataSource()
            : this(string.Empty, Encoding.Default, CultureInfo.CurrentCulture)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DbfLinkDataSource"/> class.
        /// </summary>
        /// <param name="dbfPathFileName">Specifies the file path of the dbf.</param>
        public DbfLinkDataSource(string dbfPathFileName)
            : this(dbfPathFileName, Encoding.Default, CultureInfo.CurrentCulture)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DbfLinkDataSource"/> class.
        /// </summary>
        /// <param name="dbfPathFileName">Specifies the file path of the dbf.</param>
        /// <param name="encoding">Specifies the encoding used to open the dbf.</param>
        /// <param name="cultureInfo">Specifies the CultureInfo setting used to open the dbf.</param>
        public DbfLinkDataSource(string dbfPathFileName, Encoding encoding, CultureInfo cultureInfo)
        {
            this.dbfPathFileName = dbfPathFileName;
            this.encoding = encoding;
            this.cultureInfo = cultureInfo;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the FileName of the DBF to query.
        /// </summary>
        /// <value>The dbf path filename.</value>
        public string DbfPathFileName
        {
            get { return dbfPathFileName; }
            set { dbfPathFileName = value; }
        }

        /// <summary>
        /// Gets or sets the Encoding to use when reading the DBF.
        /// </summary>
        /// <value>The encoding.</value>
        public Encoding Encoding
        {
            get { return encoding; }
            set { encoding = value; }
        }

        /// <summary>
        /// Gets or sets the CultureInfo settings when reading the DBF.
        /// </summary>
        /// <value>The culture info.</value>
        public CultureInfo CultureInfo
        {
            get { return cultureInfo; }
            set { cultureInfo = value; }
        }

        #endregion

        /// <summary>
        /// Opens the data source.
        /// </summary>
        protected override void OpenCore()
        {
            base.OpenCore();
            // The table is always opened read-only, and each open makes a new reader, so a
            // reopened source never reuses a closed one.
            geoDbf = new GeoDbf(dbfPathFileName, DbfReadWriteMode.ReadOnly, encoding, cultureInfo);
            geoDbf.Open();
        }

        /// <summary>
        /// Closes the data source.
        /// </summary>
        protected override void CloseCore()
        {
            // CloseCore assumes OpenCore ran first; geoDbf is null otherwise and Close would
            // throw.
            base.CloseCore();
            geoDbf.Close();
            geoDbf = null;
            // The index is dropped with the reader so the next open rebuilds it from the file as
            // it is then.
            recordDictionary = null;
        }

        /// <summary>
        /// Gets the feature source columns.
        /// </summary>
        /// <returns>A Collection of feature source columns.</returns>
        protected override Collection<FeatureSourceColumn> GetColumnsCore()
        {
            Collection<FeatureSourceColumn> columns = new Collection<FeatureSourceColumn>();
            // DBF column and record numbers start at 1 here, so the loop runs from 1 up to and
            // including ColumnCount.
            for (int i = 1; i <= geoDbf.ColumnCount; i++)
            {
                DbfColumn column = geoDbf.GetColumn(i);
                columns.Add(new FeatureSourceColumn(column.ColumnName, column.TypeName, column.MaxLength));
            }
            return columns;
        }

        /// <summary>
        /// Gets all values from each column.
        /// </summary>
        /// <returns>A collection of dictionary including all column names and values.</returns>
        protected override Collection<Dictionary<string, string>> GetAllColumnValuesCore()
        {
            Collection<Dictionary<string, string>> records = new Collection<Dictionary<string, string>>();
            // Every record is read into memory as strings, one dictionary per row, so the cost
            // grows with rows times columns.
            for (int i = 1; i <= geoDbf.RecordCount; i++)
            {
                Dictionary<string, string> columnDictionary = new Dictionary<string, string>();
                for (int j = 1; j <= geoDbf.ColumnCount; j++)
                {
                    string columnName = geoDbf.GetColumnName(j);
                    // Add throws if two columns share a name, since dictionary keys must be
                    // unique.
                    columnDictionary.Add(columnName, geoDbf.ReadFieldAsString(i, columnName));
                }
                records.Add(columnDictionary);
            }
            return records;
        }

        /// <summary>
        /// Gets all values from each column.
        /// </summary>
        /// <returns>A collection of dictionary including column names and values.</returns>
        protected override Dictionary<string, string> GetLinkColumnValuesCore(Dictionary<string, string> linkColumnValues, IEnumerable<string> returningColumnNames)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();

            // FeatureSourceLinkColumnName is a template; each "[key]" in it is replaced by that
            // key's value, e.g. "[STATE]-[CITY]" with STATE=TX and CITY=Austin gives "TX-Austin".
            string targetName = FeatureSourceLinkColumnName;
            foreach (var item in linkColumnValues)
            {
                targetName = targetName.Replace("[" + item.Key + "]", item.Value);
            }

            // The index is built lazily on the first lookup after an open and reused until close.
            if (recordDictionary == null)
            {
                BuildIndex();
            }

            if (recordDictionary != null)
            {
                // A key with no matching row yields an empty result rather than an error.
                if (recordDictionary.ContainsKey(targetName))
                {
                    Dictionary<string, string> recordValues = GetRecordValues(recordDictionary[targetName]);

                    foreach (string columnName in returningColumnNames)
                    {
                        string columnValueString = string.Empty;
                        // A requested column that is absent from the record makes the indexer
                        // throw KeyNotFoundException, not return null.
                        if (recordValues[columnName] != null)
                        {
                            columnValueString = recordValues[columnName].ToString();
                        }
                        results[columnName] = columnValueString;
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Column names are compared ignoring case here, unlike the exact-case lookups used
        /// elsewhere.
        /// </summary>
        private void CheckColumnExists()
        {
            bool isExisted = false;
            for (int i = 1; i <= geoDbf.ColumnCount; i++)
            {
                if (geoDbf.GetColumnName(i).Equals(FeatureSourceLinkColumnName, StringComparison.OrdinalIgnoreCase))
                {
                    isExisted = true;
                    break;
                }
            }
            if (!isExisted)
            {
                throw new Exception("Target column name not exists in dbf.");
            }
        }

        private Dictionary<string, string> GetRecordValues(int rowNumber)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();

            foreach (string columnName in GetColumnNames())
            {
                results[columnName] = geoDbf.ReadFieldAsString(rowNumber, columnName);
            }

            return results;
        }

        /// <summary>
        /// Builds a map from each row's expanded DataSourceLinkColumnName template to its 1-based
        /// row number.
        /// </summary>
        private void BuildIndex()
        {
            recordDictionary = new Dictionary<string, int>();

            string tempString = string.Empty;
            for (int i = 1; i <= geoDbf.RecordCount; i++)
            {
                // The template is reset for each row, and every column's "[name]" is replaced with
                // that row's value.
                tempString = DataSourceLinkColumnName;
                foreach (string columnName in GetColumnNames())
                {
                    string columnValue = geoDbf.ReadFieldAsString(i, columnName);
                    tempString = tempString.Replace("[" + columnName + "]", columnValue);
                }
                // When several rows expand to the same key, the first row wins and later ones are
                // ignored.
                if (!recordDictionary.ContainsKey(tempString))
                {
                    recordDictionary[tempString] = i;
                }
            }
        }
    }
}
