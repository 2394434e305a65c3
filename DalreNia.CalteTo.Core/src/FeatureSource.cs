using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using NetTopologySuite.Geometries;
using System.Reflection;
using NetTopologySuite;
using System.Runtime.Serialization;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Base class with the properties and method used to work with a spatial data source.
    /// </summary>
    [Serializable]
    public abstract class FeatureSource : IDataSourceLinkable
    {
        internal static readonly string FilterSeparator = "||||";

        [Obfuscation(Exclude = true)]
        private const int maximumLoopCount = 100;
        [Obfuscation(Exclude = true)]
        private const int progressDrawingRaisingFrenquency = 200;
        [Obfuscation(Exclude = true)]
        private string id;
        [Obfuscation(Exclude = true)]
        private int progressDrawingRaisedCount;
        [Obfuscation(Exclude = true)]
        private bool isOpen;
        [Obfuscation(Exclude = true)]
        private bool isInTransaction;
        [Obfuscation(Exclude = true)]
        private bool isTransactionLive;
        [Obfuscation(Exclude = true)]
        private TransactionBuffer transactionBuffer;
        [Obfuscation(Exclude = true)]
        private Collection<FeatureSourceColumn> featureSourceColumns;
        [Obfuscation(Exclude = true)]
        private Collection<string> featureIdsToExclude;
        [Obfuscation(Exclude = true)]
        private Projection projection;
        [Obfuscation(Exclude = true)]
        private FeatureCache geoCache;
        [Obfuscation(Exclude = true)]
        private int maxRecordsToDraw;
        [Obfuscation]
        private Collection<LinkDataSource> linkDataSources;
        [Obfuscation(Exclude = true)]
        private bool canModifyColumnStructure;
        [NonSerialized]
        private Collection<LinkSource> linkSources;
        [Obfuscation]
        private string linkSourcesString;
        [Obfuscation]
        private Collection<string> linkExpressions;
        [Obfuscation]
        private Collection<string> filters;

        /// <summary>
        /// Occurs while the features in the selected extent are being returned.
        /// </summary>
        public event EventHandler<DrawingProgressChangedEventArgs> DrawingProgressChanged;
        /// <summary>
        /// Occurs when a link filter is being applied.
        /// </summary>
        public event EventHandler<ApplyingFiltersFeatureSourceEventArgs> ApplyingFilters;
        /// <summary>
        /// Occurs when a link filter finishes applying.
        /// </summary>
        public event EventHandler<AppliedFiltersFeatureSourceEventArgs> AppliedFilters;

        /// <summary>
        /// Abstract method with which to return all the features.
        /// </summary>
        /// <remarks>
        /// If you previously opened the FeatureSource, then all of the features in the database are returned. The columns returned
        /// include the column names supplied in returningColumnNames.
        /// </remarks>
        /// <param name="returningColumnNames">A Collection of column names to return with the record.</param>
        /// <returns>A Collection of returned feature records.</returns>
        protected abstract Collection<Feature> GetAllFeaturesCore(IEnumerable<string> returningColumnNames);

        /// <summary>
        /// Empty initializer.
        /// </summary>
        protected FeatureSource()
        {
            id = Guid.NewGuid().ToString();
            progressDrawingRaisedCount = 0;

            geoCache = new FeatureCache();
            transactionBuffer = new TransactionBuffer();
            
            featureIdsToExclude = new Collection<string>();
            linkDataSources = new Collection<LinkDataSource>();
            linkSources = new Collection<LinkSource>();
            linkExpressions = new Collection<string>();
            filters = new Collection<string>();
        }

        /// <summary>
        /// Occurs when the column value of the requested feature needs to be retrieved outside the FeatureSource.
        /// </summary>
        public event EventHandler<CustomColumnFetchEventArgs> CustomColumnFetch;
        /// <summary>
        /// Occurs when a transaction is commit.
        /// </summary>
        public event EventHandler<CommittingTransactionEventArgs> CommittingTransaction;
        /// <summary>
        /// Occurs when a transaction finishes.
        /// </summary>
        public event EventHandler<CommittedTransactionEventArgs> CommittedTransaction;
        /// <summary>
        /// Occurs when the feature source is being opened.
        /// </summary>
        public event EventHandler<OpeningFeatureSourceEventArgs> OpeningFeatureSource;
        /// <summary>
        /// Occurs when the feature source is opened.
        /// </summary>
        public event EventHandler<OpenedFeatureSourceEventArgs> OpenedFeatureSource;
        /// <summary>
        /// Occurs when the feature source is being closed.
        /// </summary>
        public event EventHandler<ClosingFeatureSourceEventArgs> ClosingFeatureSource;
        /// <summary>
        /// Occurs when the feature source is closed.
        /// </summary>
        public event EventHandler<ClosedFeatureSourceEventArgs> ClosedFeatureSource;

        /// <summary>
        /// Occurs when the column value of the requested feature needs to be retrieved outside the feature source.
        /// </summary>
        /// <param name="e">CustomColumnFetchEventArgs object with information about the column being fetched.</param>
        protected virtual void OnCustomColumnFetch(CustomColumnFetchEventArgs e)
        {
            if (CustomColumnFetch != null)
            {
                CustomColumnFetch(this, e);
            }
        }

        /// <summary>
        /// Occurs when a transaction is commit.
        /// </summary>
        /// <param name="e">CommittingTransactionEventArgs object with information about the transaction being commit.</param>
        protected virtual void OnCommittingTransaction(CommittingTransactionEventArgs e)
        {
            if (CommittingTransaction != null)
            {
                CommittingTransaction(this, e);
            }
        }

        /// <summary>
        /// Occurs when the transaction finishes.
        /// </summary>
        /// <param name="e">CommittedTransactionEventArgs object with information about the transaction that just committed.</param>
        protected virtual void OnCommittedTransaction(CommittedTransactionEventArgs e)
        {
            if (CommittedTransaction != null)
            {
                CommittedTransaction(this, e);
            }
        }

        /// <summary>
        /// Occurs when the feature source is being opened.
        /// </summary>
        /// <param name="e">OpeningFeatureSourceEventArgs object with information about the feature source being opened.</param>
        protected virtual void OnOpeningFeatureSource(OpeningFeatureSourceEventArgs e)
        {
            if (OpeningFeatureSource != null)
            {
                OpeningFeatureSource(this, e);
            }
        }

        /// <summary>
        /// Occurs when the feature source is opened.
        /// </summary>
        /// <param name="e">OpenedFeatureSourceEventArgs object with information about the feature source opened.</param>
        protected virtual void OnOpenedFeatureSource(OpenedFeatureSourceEventArgs e)
        {
            if (OpenedFeatureSource != null)
            {
                OpenedFeatureSource(this, e);
            }
        }

        /// <summary>
        /// Occurs when the feature source is being closed.
        /// </summary>
        /// <param name="e">ClosingFeatureSourceEventArgs object with information about the feature source being closed.</param>
        protected virtual void OnClosingFeatureSource(ClosingFeatureSourceEventArgs e)
        {
            if (ClosingFeatureSource != null)
            {
                ClosingFeatureSource(this, e);
            }
        }

        /// <summary>
        /// Occurs when the feature source is closed.
        /// </summary>
        /// <param name="e">ClosedFeatureSourceEventArgs object with information about the feature source closed.</param>
        protected virtual void OnClosedFeatureSource(ClosedFeatureSourceEventArgs e)
        {
            if (ClosedFeatureSource != null)
            {
                ClosedFeatureSource(this, e);
            }
        }

        /// <summary>
        /// Gets a value that identifies each feature source.
        /// </summary>
        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Returns true if the feature source can execute a SQL query.
        /// </summary>
        public bool CanExecuteSqlQuery
        {
            get { return CanExecuteSqlQueryCore; }
        }

        /// <summary>
        /// Virtual property that indicates whether the feature source can execute a SQL query.
        /// </summary>
        protected virtual bool CanExecuteSqlQueryCore
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the feature source is currently open.
        /// </summary>
        public bool IsOpen
        {
            get { return IsOpenCore; }
        }

        /// <summary>
        /// Indicates whether the feature source is open.
        /// </summary>
        protected virtual bool IsOpenCore
        {
            get { return isOpen; }
            set { isOpen = value; }
        }

        /// <summary>
        /// Indicates whether feature sources can add or delete a column.
        /// </summary>
        public bool CanModifyColumnStructure
        {
            get { return CanModifyColumnStructureCore; }
        }

        /// <summary>
        /// Property that indicates whether a feature source can be modified.
        /// </summary>
        /// <remarks>
        /// The default value is false.
        /// </remarks>
        protected virtual bool CanModifyColumnStructureCore
        {
            get { return canModifyColumnStructure; }
            set { canModifyColumnStructure = value; }
        }

        /// <summary>
        /// Collection of FeatureSourceColumn, which contains the ColumnName, ColumnTypeName, and MaxLength parameters.
        /// </summary>
        protected Collection<FeatureSourceColumn> FeatureSourceColumns
        {
            get { return featureSourceColumns; }
        }

        /// <summary>
        /// Set when a transaction begins and cleared when it ends.
        /// </summary>
        public bool IsInTransaction
        {
            get { return isInTransaction; }
        }

        /// <summary>
        /// Indicates when the transaction is live for the buffers.
        /// </summary>
        public bool IsTransactionLive
        {
            get { return isTransactionLive; }
            set { isTransactionLive = value; }
        }

        /// <summary>
        /// Indicates whether the features can be edited.
        /// </summary>
        /// <remarks>
        /// The default value is false.
        /// </remarks>
        public virtual bool IsEditable
        {
            get { return false; }
        }

        /// <summary>
        /// Represents the coordinate system of the feature source.
        /// </summary>
        public Projection Projection
        {
            get { return projection; }
            set { projection = value; }
        }

        /// <summary>
        /// Caches the features returned for drawing.
        /// </summary>
        public FeatureCache GeoCache
        {
            get { return geoCache; }
            set { geoCache = value; }
        }

        /// <summary>
        /// Exclude some features id when the feature source read features.
        /// </summary>
        public Collection<string> FeatureIdsToExclude
        {
            get { return featureIdsToExclude; }
        }

        /// <summary>
        /// Buffers and caches any additions, deletions, or edits being made to the database.
        /// </summary>
        public TransactionBuffer TransactionBuffer
        {
            get { return transactionBuffer; }
            set { transactionBuffer = value; }
        }

        /// <summary>
        /// Limits the number of records returned at one time. Use a value between 0 and int.MaxValue. The default is 0, which is unlimited.
        /// </summary>
        public int MaxRecordsToDraw
        {
            get { return maxRecordsToDraw; }
            set { maxRecordsToDraw = value; }
        }

        /// <summary>
        /// Exposes the external data source as a collection.
        /// </summary>
        public Collection<LinkDataSource> LinkDataSources
        {
            get { return linkDataSources; }
        }

        /// <summary>
        /// Exposes the LinkSource of the FeatureSource.
        /// </summary>
        public Collection<LinkSource> LinkSources
        {
            get { return linkSources; }
        }

        /// <summary>
        /// Exposes the LinkExpression of the Feature source.
        /// </summary>
        public Collection<string> LinkExpressions
        {
            get { return linkExpressions; }
        }

        /// <summary>
        /// Filters applied when link column values are retrieved.
        /// </summary>
        public Collection<string> Filters
        {
            get { return filters; }
        }

        /// <summary>
        /// Executes a SQL statement.
        /// </summary>
        /// <param name="sqlStatement">A string containing the SQL statement you want to execute.</param>
        /// <returns>An integer value corresponding to the number of features updated or deleted. 
        /// Returns -1 for SELECT statements; returns -1 if rollback occurs.</returns>
        public int ExecuteNonQuery(string sqlStatement)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNullOrEmpty(sqlStatement, "sqlStatement");
            Validators.CheckFeatureSourceCanExecuteSqlQuery(CanExecuteSqlQuery);

            return ExecuteNonQueryCore(sqlStatement);
        }

        /// <summary>
        /// Main implementation method for the ExecuteNonQuery public method.
        /// </summary>
        /// <param name="sqlStatement">A string containing the SQL statement you want to execute.</param>
        /// <returns>An integer value indicating the number of features updated. Returns -1 for SELECT statements or if rollback occurs.</returns>
        protected virtual int ExecuteNonQueryCore(string sqlStatement)
        {
            throw new InvalidOperationException(ExceptionDescription.FeatureSourceCanNotExecuteSqlQuery);
        }

        /// <summary>
        /// Returns all the features whose value in the specified columnName is equal to the specified columnValue.
        /// </summary>
        /// <remarks>
        /// This is especially useful for obtaining a spatial object reference based on the value of a database table field.
        /// </remarks>
        /// <param name="columnName">A string value containing the column name you want to return.</param>
        /// <param name="columnValue">A string value containing the value you want to compare.</param>
        /// <param name="returningColumnType">A <see cref="ReturningColumnsType"/> enumeration value indicating the type of column to return.</param>
        /// <see cref="ReturningColumnsType"/>
        /// <returns>A Collection of features whose value equals the passed argument columnValue for the requested column.</returns>
        public Collection<Feature> GetFeaturesByColumnValue(string columnName, string columnValue, ReturningColumnsType returningColumnType)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNullOrEmpty(columnName, "columnName");
            Validators.CheckReturningColumnNamesTypeIsValid(returningColumnType, "returningColumnType");

            Collection<string> returningColumnNamesCollection = GetReturningColumnNames(returningColumnType);
            Collection<Feature> features = GetFeaturesByColumnValue(columnName, columnValue, returningColumnNamesCollection);

            return features;
        }

        /// <summary>
        /// Returns all the features whose value in the specified columnName is equal to the specified columnValue.
        /// </summary>
        /// <param name="columnName">A String value containing the column name you want to return.</param>
        /// <param name="columnValue">A String value containing the value you want to compare.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection of returned feature records.</returns>
        public Collection<Feature> GetFeaturesByColumnValue(string columnName, string columnValue, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNullOrEmpty(columnName, "columnName");
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");

            var originalColumnNames = FeatureSource.SplitColumnNames(returningColumnNames);
            var columnNames = GetColumnNamesInsideFeatureSource(originalColumnNames);
            var fieldNamesOutsideOfSource = GetColumnNamesOutsideFeatureSource(originalColumnNames);

            var features = GetFeaturesByColumnValueCore(columnName, columnValue, columnNames);
            features = RaiseCustomColumnFetchEvent(features, fieldNamesOutsideOfSource);

            if (HasComplicateFields(returningColumnNames))
            {
                features = ReplaceColumnValues(features, returningColumnNames);
            }

            Collection<Feature> returnFeatures = new Collection<Feature>(features);
            if (IsInTransaction && IsTransactionLive)
            {
                returnFeatures = CommitTransactionBufferOnFeatures(features, transactionBuffer, columnName, columnValue);
            }
            returnFeatures = RaiseCustomColumnFetchEvent(returnFeatures, fieldNamesOutsideOfSource, true);

            if (Projection != null)
            {
                returnFeatures = ConvertToExternalProjection(returnFeatures);
            }

            RemoveEmptyAndExcludeFeatures(returnFeatures);
            return returnFeatures;
        }

        private static Collection<Feature> CommitTransactionBufferOnFeatures(Collection<Feature> features, TransactionBuffer transactionBuffer, string columnName, string columnValue)
        {
            Dictionary<string, Feature> featuresDictionary = GetFeaturesDictionaryFromCollecion(features);

            //Add Buffer            
            foreach (var featurePair in transactionBuffer.AddBuffer)
            {
                if (featurePair.Value.ColumnValues.ContainsKey(columnName) && featurePair.Value.ColumnValues[columnName] == columnValue && !featuresDictionary.ContainsKey(featurePair.Key))
                {
                    featuresDictionary.Add(featurePair.Key, featurePair.Value);
                }
            }

            //Edit Buffer
            foreach (var featurePair in transactionBuffer.EditBuffer)
            {
                if (featuresDictionary.ContainsKey(featurePair.Key))
                {
                    if (featuresDictionary[featurePair.Key].ColumnValues[columnName] == featurePair.Value.ColumnValues[columnName])
                    {
                        featuresDictionary[featurePair.Key] = featurePair.Value;
                    }
                    else
                    {
                        featuresDictionary.Remove(featurePair.Key);
                    }
                }
            }

            //Delete Buffer
            foreach (var featureId in transactionBuffer.DeleteBuffer)
            {
                if (featuresDictionary.ContainsKey(featureId))
                {
                    featuresDictionary.Remove(featureId);
                }
            }

            return new Collection<Feature>(new List<Feature>(featuresDictionary.Values));
        }

        /// <summary>
        /// Returns all the features whose value in the specified columnName is equal to the specified columnValue.
        /// </summary>
        /// <param name="columnName">A String value containing the column name you want to return.</param>
        /// <param name="columnValue">A String value containing the value you want to compare.</param>
        /// <returns>A Collection of returned feature records.</returns>
        public Collection<Feature> GetFeaturesByColumnValue(string columnName, string columnValue)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNullOrEmpty(columnName, "columnName");

            Collection<Feature> features = GetFeaturesByColumnValue(columnName, columnValue, new string[] { columnName });
            return features;
        }

        /// <summary>
        /// Returns all the features whose value in the specified columnName is equal to the specified columnValue.
        /// </summary>
        /// <param name="columnName">A String value containing the column name you want to return.</param>
        /// <param name="columnValue">A String value containing the value you want to compare.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection of returned feature records.</returns>
        protected virtual Collection<Feature> GetFeaturesByColumnValueCore(string columnName, string columnValue, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNullOrEmpty(columnName, "columnName");
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");

            Collection<Feature> returnFeatures = new Collection<Feature>();

            //Add the columnName which required for filter features, 
            List<string> returningColumnNamesCollection = new List<string>(returningColumnNames);

            //Add the columnName if they do not already exist
            if (!returningColumnNamesCollection.Contains(columnName))
            {
                returningColumnNamesCollection.Add(columnName);
            }

            Collection<Feature> features = GetAllFeaturesCore(returningColumnNamesCollection);
            for (int i = 0; i < features.Count; i++)
            {
                if (features[i].GetWellKnownBinary() != null)
                {
                    if (features[i].ColumnValues.TryGetValue(columnName, out string value) && string.CompareOrdinal(value, columnValue) == 0)
                    {
                        returnFeatures.Add(features[i]);
                    }
                }
            }

            return returnFeatures;
        }

        /// <summary>
        /// Executes a SQL statement that returns a single value.
        /// The query must return a single numeric value, such as a count or average.
        /// </summary>
        /// <param name="sqlStatement">A string containing the SQL statement to execute.</param>
        /// <returns>A single value result from the executed SQL query.</returns>
        public object ExecuteScalar(string sqlStatement)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNullOrEmpty(sqlStatement, "sqlStatement");
            Validators.CheckFeatureSourceCanExecuteSqlQuery(CanExecuteSqlQuery);

            return ExecuteScalarCore(sqlStatement);
        }

        /// <summary>
        /// Main implementation method for the ExecuteScalar public method. 
        /// ExecuteScalar takes a single value that results from a SQL aggregate function, such as a count or average.
        /// </summary>
        /// <param name="sqlStatement">A string containing the SQL statement to execute.</param>
        /// <returns>A single value result from the executed SQL query.</returns>
        protected virtual object ExecuteScalarCore(string sqlStatement)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNullOrEmpty(sqlStatement, "sqlStatement");
            Validators.CheckFeatureSourceCanExecuteSqlQuery(CanExecuteSqlQuery);

            DataTable queryResult = ExecuteQuery(sqlStatement);

            object returnValue = null;

            if (queryResult.Rows.Count > 0)
            {
                returnValue = queryResult.Rows[0][0];
            }

            return returnValue;
        }

        /// <summary>
        /// Executes a SQL statement and returns a System.Data.DataTable.
        /// </summary>
        /// <remarks>
        /// The ExecuteQuery() method uses the datasource's query capabilities.
        /// </remarks>
        /// <param name="sqlStatement">A string containing the SQL statement to execute.</param>
        /// <returns>A DataTable containing the results of the query.</returns>
        public DataTable ExecuteQuery(string sqlStatement)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNullOrEmpty(sqlStatement, "sqlStatement");
            Validators.CheckFeatureSourceCanExecuteSqlQuery(CanExecuteSqlQuery);

            return ExecuteQueryCore(sqlStatement);
        }

        /// <summary>
        /// Main implementation method for the ExecuteQuery() public method. 
        /// </summary>
        /// <exception cref="InvalidOperationException">InvalidOperationException</exception>
        /// <remarks>
        /// ExecuteQuery() uses the SQL SELECT command to return information contained in the database.
        /// </remarks>
        /// <param name="sqlStatement">A string containing the SQL statement to execute.</param>
        /// <returns>A DataTable containing the results of the query.</returns>
        protected virtual DataTable ExecuteQueryCore(string sqlStatement)
        {
            throw new InvalidOperationException(ExceptionDescription.FeatureSourceCanNotExecuteSqlQuery);
        }

        /// <summary>
        /// Returns information about the structure of the spatial database.
        /// </summary>
        /// <remarks>
        /// Columns of the link sources are appended, named with the link source name and the column name.
        /// </remarks>
        /// <returns>Collection of FeatureSourceColumn objects.</returns>
        public Collection<FeatureSourceColumn> GetColumns()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            if (featureSourceColumns == null || CanModifyColumnStructure)
            {
                featureSourceColumns = GetColumnsCore();
                if (LinkSources.Count > 0)
                {
                    var linkSourceList = GetFlatLinkSources();
                    string columnName;
                    foreach (var linkSource in linkSourceList)
                    {
                        linkSource.Open();
                        var columnNames = linkSource.GetColumnNames();
                        foreach (var colName in columnNames)
                        {
                            columnName = linkSource.Name + "." + colName;
                            featureSourceColumns.Add(new FeatureSourceColumn(columnName));
                        }
                    }
                }
            }

            return featureSourceColumns;
        }

        /// <summary>
        /// Returns information about the structure of the feature source.
        /// </summary>
        /// <returns>A collection of FeatureSourceColumn objects containing information about the feature source.</returns>
        protected virtual Collection<FeatureSourceColumn> GetColumnsCore()
        {
            return new Collection<FeatureSourceColumn>();
        }

        /// <summary>
        /// Refreshes the columns.
        /// </summary>
        /// <remarks>
        /// Columns in some feature source formats may change. This method can be used to indicate that the feature source that 
        /// the columns property should be refreshed.
        /// </remarks>
        public void RefreshColumns()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            featureSourceColumns = GetColumnsCore();
        }

        /// <summary>
        /// Returns the number of features contained in the active database layer.
        /// </summary>
        /// <returns>An integer value of the number of features contained in the active database layer.</returns>
        public int GetCount()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            int count = GetCountCore();
            if (IsInTransaction && IsTransactionLive)
            {
                count += transactionBuffer.AddBuffer.Count;
                count -= transactionBuffer.DeleteBuffer.Count;
            }

            if (count < 0) count = 0;


            return count;
        }

        /// <summary>
        /// Main implementation method for the GetCount() public method.
        /// </summary>
        /// <remarks>
        /// GetCount() returns the current number of features in the feature source.
        /// </remarks>
        /// <returns> An integer value corresponding to the current number of features in the feature source.</returns>
        protected virtual int GetCountCore()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            Collection<Feature> features = GetAllFeaturesCore(new string[0]);
            return features.Count;
        }

        /// <summary>
        /// Returns a bounding box object that represents the points farthest north, east, south and west
        /// of the Feature within the feature source's coordinate system.
        /// </summary>
        /// <returns>A bounding box object.</returns>
        public RectangleShape GetBoundingBox()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            RectangleShape boundingBox = GetBoundingBoxCore();
            if (IsInTransaction && IsTransactionLive)
            {
                foreach (Feature feature in transactionBuffer.AddBuffer.Values)
                {
                    boundingBox.ExpandToInclude(feature.GetBoundingBox());
                }
                foreach (Feature feature in transactionBuffer.EditBuffer.Values)
                {
                    boundingBox.ExpandToInclude(feature.GetBoundingBox());
                }
            }

            if (Projection != null) boundingBox = ConvertToExternalProjection(boundingBox);
            return boundingBox;
        }

        /// <summary>
        /// Main implementation method for the GetBoundingBox() public method.
        /// </summary>
        /// <remarks>
        /// This method returns the farthest north, east, south and west points of the Feature in the coordinate system
        /// of the FeatureSource.
        /// </remarks>
        /// <returns>A bounding box object.</returns>
        protected virtual RectangleShape GetBoundingBoxCore()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            Collection<Feature> features = GetAllFeaturesCore(new string[0]);
            RectangleShape boundingBox = new RectangleShape();
            if (features.Count > 0)
            {
                boundingBox = features[0].GetBoundingBox();
            }
            foreach (Feature feature in features)
            {
                boundingBox.ExpandToInclude(feature.GetBoundingBox());
            }

            return boundingBox;
        }


        /// <summary>
        /// Creates a deep copy of a FeatureSource.
        /// </summary>
        /// <remarks>
        /// Use this method to copy a complete object; that is, copy the class itself together with all its memberwise data.
        /// </remarks>
        /// <returns>A copy of a FeatureSource.</returns>
        public FeatureSource CloneDeep()
        {
            Validators.CheckIsOpenedWhenCloneDeep(isOpen);

            return CloneDeepCore();
        }

        /// <summary>
        /// Creates a copy of a FeatureSource.
        /// </summary>
        /// <remarks>
        /// The CloneDeepCore() includes all members of the class whether they are value or reference types.
        /// </remarks>
        /// <returns>A copy of a FeatureSource containing all the value and reference types.</returns>
        protected virtual FeatureSource CloneDeepCore()
        {
            Validators.CheckIsOpenedWhenCloneDeep(isOpen);

            return (FeatureSource)SerializeCloneDeep(this);
        }

        /// <summary>
        /// Establishes a link to the datasource and prepares to request data. 
        /// </summary>
        /// <remarks>
        /// This method must be used prior requesting data to validate further requests.
        /// </remarks>
        public void Open()
        {
            if (!IsOpen)
            {
                OnOpeningFeatureSource(new OpeningFeatureSourceEventArgs());

                isOpen = true;
                OpenCore();

                if (projection != null)
                {
                    projection.Open();
                }

                if (linkDataSources != null)
                {
                    foreach (LinkDataSource linkDataSource in GetEnabledLinkDataSources())
                    {
                        linkDataSource.Open();
                    }
                }

                if (LinkSources != null && LinkSources.Count > 0)
                {
                    foreach (var linkSource in LinkSources)
                    {
                        linkSource.Open();	
                    }
                }

                OnOpenedFeatureSource(new OpenedFeatureSourceEventArgs());
            }
        }

        /// <summary>
        /// Defines the action for the Open method.
        /// </summary>
        protected virtual void OpenCore()
        {
        }

        /// <summary>
        /// Closes a database table. 
        /// </summary>
        /// <remarks>
        /// Closing a database frees up memory space and resets the connection properties.
        /// </remarks>
        public void Close()
        {
            if (IsOpen)
            {
                OnClosingFeatureSource(new ClosingFeatureSourceEventArgs());

                isOpen = false;
                CloseCore();

                OnClosedFeatureSource(new ClosedFeatureSourceEventArgs());
            }
        }

        /// <summary>
        /// Defines the action for the Close method.
        /// </summary>
        /// <remarks>
        /// Closing a database frees up memory space and resets the connection properties.
        /// </remarks>
        protected virtual void CloseCore()
        {
        }

        /// <summary>
        /// Begins a transaction on the database, and allows further editing of the database.
        /// </summary>
        /// <remarks>
        /// If the layer is already editing an exception is thrown.
        /// </remarks>
        public void BeginTransaction()
        {
            Validators.CheckFeatureSourceIsEditable(IsEditable);
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceIsAlreadyInTransaction(IsInTransaction);

            transactionBuffer.Clear();
            isInTransaction = true;
        }

        /// <summary>
        /// Adds the specified feature to the transaction buffer.
        /// </summary>
        /// <remarks>
        /// BeginTransaction must be called before this method.
        /// </remarks>
        /// <see cref="Feature"/>
        /// <param name="feature">The Feature object you want to add.</param>
        /// <returns>The Id string of the Feature object you added.</returns>
        public string AddFeature(Feature feature)
        {
            Validators.CheckFeatureSourceIsEditable(IsEditable);
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceIsInTransaction(IsInTransaction);
            Validators.CheckFeatureIsValid(feature);

            if (projection != null)
            {
                feature = projection.ConvertToInternalProjection(feature);
            }

            transactionBuffer.AddFeature(feature);

            return feature.Id;
        }

        /// <summary>
        /// Uses a <see cref="BaseShape"/> object rather than a Feature to add a feature to the transaction buffer.
        /// Attribute data (ColumnValues) are not added with this method.
        /// </summary>
        /// <param name="shape">The DalreNiaCore shape associated with the feature.</param>
        /// <returns>The Id string of the Feature object created by the method.</returns>
        public string AddFeature(BaseShape shape)
        {
            Validators.CheckFeatureSourceIsEditable(IsEditable);
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceIsInTransaction(IsInTransaction);
            Validators.CheckParameterIsNotNull(shape, "shape");

            return AddFeature(new Feature(shape));
        }

        /// <summary>
        /// Uses a <see cref="BaseShape"/> object and a Dictionary of string keys and values to add a Feature to the transaction buffer.
        /// </summary>
        /// <remarks>
        /// BeginTransaction must be called before this method.
        /// </remarks>
        /// <param name="shape">The DalreNiaCore shape associated with this Feature.</param>
        /// <param name="columnValues">A dictionary of Feature attribute values (ColumnValues) and their names (ColumnNames) for the Feature being added.</param>
        /// <returns>The Id string of the newly added Feature.</returns>
        public string AddFeature(BaseShape shape, IDictionary<string, string> columnValues)
        {
            Validators.CheckFeatureSourceIsEditable(IsEditable);
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceIsInTransaction(IsInTransaction);
            Validators.CheckParameterIsNotNull(shape, "shape");
            Validators.CheckParameterIsNotNull(columnValues, "columnValues");

            return AddFeature(new Feature(shape, columnValues));
        }

        /// <summary>
        /// Adds the deletion of the feature with the specified id to the transaction buffer.
        /// </summary>
        /// <param name="id">The feature's id</param>
        public void DeleteFeature(string id)
        {
            Validators.CheckFeatureSourceIsEditable(IsEditable);
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceIsInTransaction(IsInTransaction);
            Validators.CheckParameterIsNotNull(id, "id");

            transactionBuffer.DeleteFeature(id);
        }

        /// <summary>
        /// Changes the values in a table based on the Feature object selected.
        /// </summary>
        /// <remarks>
        /// BeginTransaction must be called before this method.
        /// </remarks>
        /// <see cref="Feature"/>
        /// <param name="feature">The feature you want to update.</param>
        public void UpdateFeature(Feature feature)
        {
            Validators.CheckFeatureSourceIsEditable(IsEditable);
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceIsInTransaction(IsInTransaction);
            Validators.CheckFeatureIsValid(feature);

            if (projection != null)
            {
                feature = projection.ConvertToInternalProjection(feature);
            }

            transactionBuffer.EditFeature(feature);
        }

        /// <summary>
        /// Updates a row using a BaseShape object.
        /// BeginTransaction must be called before this method.
        /// </summary>
        /// <param name="shape">The BaseShape object used to update the feature.</param>
        public void UpdateFeature(BaseShape shape)
        {
            Validators.CheckFeatureSourceIsEditable(IsEditable);
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceIsInTransaction(IsInTransaction);
            Validators.CheckParameterIsNotNull(shape, "shape");

            UpdateFeature(new Feature(shape));
        }

        /// <summary>
        /// Updates a row using a BaseShape object and a Dictionary of values.
        /// BeginTransaction must be called before this method.
        /// </summary>
        /// <param name="shape">The BaseShape object used to update the feature.</param>
        /// <param name="columnValues">A Dictionary of column name, column value pairs containing the values to use to update the feature.</param>
        public void UpdateFeature(BaseShape shape, IDictionary<string, string> columnValues)
        {
            Validators.CheckFeatureSourceIsEditable(IsEditable);
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceIsInTransaction(IsInTransaction);
            Validators.CheckParameterIsNotNull(shape, "shape");

            UpdateFeature(new Feature(shape, columnValues));
        }

        /// <summary>
        /// Cancels the edits made in the current transaction.
        /// </summary>
        public void RollbackTransaction()
        {
            Validators.CheckFeatureSourceIsEditable(IsEditable);
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceIsInTransaction(IsInTransaction);

            isInTransaction = false;
            transactionBuffer.Clear();
        }

        /// <summary>
        /// Saves editing to the database.
        /// </summary>
        /// <returns>A TransactionResult object containing the result of the transaction.</returns>
        public TransactionResult CommitTransaction()
        {
            Validators.CheckFeatureSourceIsEditable(IsEditable);
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceIsInTransaction(IsInTransaction);

            CommittingTransactionEventArgs args = new CommittingTransactionEventArgs(transactionBuffer);
            args.Cancel = false;
            OnCommittingTransaction(args);
            TransactionResult transactionEditResult = new TransactionResult();
            if (args.Cancel)
            {
                transactionEditResult.TransactionResultStatus = TransactionResultStatus.Cancel;
            }
            else
            {
                transactionEditResult = CommitTransactionCore(transactionBuffer);
                isInTransaction = false;

                OnCommittedTransaction(new CommittedTransactionEventArgs(transactionBuffer));
                transactionBuffer.Clear();
            }

            return transactionEditResult;
        }

        /// <summary>
        /// Saves editing to the store table.
        /// </summary>
        /// <param name="transactions">The transaction buffer that represents the current state of the feature source.</param>
        /// <returns>A TransactionResult with the results of the transaction.</returns>
        protected virtual TransactionResult CommitTransactionCore(TransactionBuffer transactions)
        {
            throw new NotSupportedException(ExceptionDescription.EditingNotSupported);
        }

        /// <summary>
        /// Adds a column to the database.
        /// </summary>
        /// <remarks>
        /// This method uses the current transaction for the new database column.
        /// </remarks>
        /// <param name="featureSourceColumn">A FeatureSourceColumn object that represents the column you want to add.</param>
        public void AddColumn(FeatureSourceColumn featureSourceColumn)
        {
            Validators.CheckCanModifyColumnStructure(canModifyColumnStructure);
            Validators.CheckFeatureSourceIsEditable(IsEditable);
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceIsInTransaction(IsInTransaction);

            transactionBuffer.AddColumn(featureSourceColumn);
        }

        /// <summary>
        /// Deletes a column from the database.
        /// </summary>
        /// <param name="columnName">The name of the column you want to delete.</param>
        public void DeleteColumn(string columnName)
        {
            Validators.CheckCanModifyColumnStructure(canModifyColumnStructure);
            Validators.CheckFeatureSourceIsEditable(IsEditable);
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceIsInTransaction(IsInTransaction);

            transactionBuffer.DeleteColumn(columnName);
        }

        /// <summary>
        /// Updates a database column's name, type, or length.
        /// </summary>
        /// <param name="columnName">The name of the column you want to update.</param>
        /// <param name="newFeatureSourceColumn">A FeatureSourceColumn object that represents the new column to use in the update.</param>
        public void UpdateColumn(string columnName, FeatureSourceColumn newFeatureSourceColumn)
        {
            Validators.CheckCanModifyColumnStructure(canModifyColumnStructure);
            Validators.CheckFeatureSourceIsEditable(IsEditable);
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceIsInTransaction(IsInTransaction);

            transactionBuffer.UpdateColumn(columnName, newFeatureSourceColumn);
        }

        /// <summary>
        /// Returns the features contained in the dataset as a Collection.
        /// </summary>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection of Feature objects.</returns>
        public Collection<Feature> GetAllFeatures(IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(returningColumnNames, "columnNames");
            
            //Strip off Multifield parts of names
            Collection<string> originalColumnNames = FeatureSource.SplitColumnNames(returningColumnNames);

            //Get column names we'll need to retrieve from the feature source
            Collection<string> columnNamesInsideFeatuerSource = GetColumnNamesInsideFeatureSource(originalColumnNames);

            Collection<string> fieldNamesOutsideOfSource = GetColumnNamesOutsideFeatureSource(originalColumnNames);

            Collection<Feature> returnFeatures = ApplyLinkColumnValues(columnNamesInsideFeatuerSource, cns => GetAllFeaturesCore(cns), Filters);

            returnFeatures=  RaiseCustomColumnFetchEvent(returnFeatures, fieldNamesOutsideOfSource);

            if (HasComplicateFields(returningColumnNames))
            {
                returnFeatures = ReplaceColumnValues(returnFeatures, returningColumnNames);
            }

            returnFeatures = ApplyTransactionLive(returnFeatures);

            if (Projection != null)
            {
                returnFeatures = ConvertToExternalProjection(returnFeatures);
            }

            RemoveEmptyAndExcludeFeatures(returnFeatures);
            return returnFeatures;
        }

        internal Collection<Feature> RaiseCustomColumnFetchEvent(Collection<Feature> sourceFeatures, Collection<string> fieldNamesOutsideOfSource, bool forceRaiseEvent = false)
        {
            if (forceRaiseEvent || fieldNamesOutsideOfSource.Count > 0)
            {
                for (var i = 0; i < sourceFeatures.Count; i++)
                {
                    var sourceFeature = sourceFeatures[i];
                    if (sourceFeature == null)
                        continue;
                    sourceFeature = sourceFeature.CloneDeep();

                    LinkColumnValuesByDataSource(sourceFeature, fieldNamesOutsideOfSource);

                    foreach (var fieldName in fieldNamesOutsideOfSource)
                    {
                        var eventArgs = new CustomColumnFetchEventArgs(fieldName, sourceFeature.Id);
                        OnCustomColumnFetch(eventArgs);

                        if (!sourceFeature.ColumnValues.ContainsKey(eventArgs.ColumnName))
                        {
                            sourceFeature.ColumnValues.Add(fieldName, eventArgs.ColumnValue);
                        }
                    }

                    sourceFeatures[i] = sourceFeature;
                }
            }

            return sourceFeatures;
        }

        internal void LinkColumnValuesByDataSource(Feature feature, IEnumerable<string> fieldNamesOutsideOfSource)
        {
            LinkDataSource[] linkDataSources = GetEnabledLinkDataSources();

            if (feature != null && linkDataSources.Length > 0)
            {
                Collection<string> dataSourceColumns = new Collection<string>();

                if (fieldNamesOutsideOfSource != null)
                {
                    foreach (var columnName in fieldNamesOutsideOfSource)
                    {
                        dataSourceColumns.Add(columnName);
                    }
                }

                Dictionary<string, string> columnValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                Dictionary<string, string> linkColumnValues;
                foreach (LinkDataSource linkDataSource in linkDataSources)
                {
                    columnValues.Clear();
                    foreach (var kvp in feature.ColumnValues)
                    {
                        columnValues.Add(kvp.Key, kvp.Value);
                    }

                    linkColumnValues = linkDataSource.GetLinkColumnValues(columnValues, dataSourceColumns.Distinct());

                    foreach (var kvp in linkColumnValues)
                    {
                        feature.ColumnValues[kvp.Key] = kvp.Value;
                    }
                }
            }
        }

        private LinkDataSource[] GetEnabledLinkDataSources()
        {
            LinkDataSource[] linkDataSources = LinkDataSources.Where(l => l.IsEnabled && !String.IsNullOrEmpty(l.FeatureSourceLinkColumnName) && !String.IsNullOrEmpty(l.DataSourceLinkColumnName)).ToArray();
            return linkDataSources;
        }

        private Collection<Feature> ApplyTransactionLive(Collection<Feature> sourceFeatures)
        {
            if (IsInTransaction && IsTransactionLive)
            {
                Dictionary<string, Feature> dictionary = GetFeaturesDictionaryFromCollecion(sourceFeatures);

                //Add Buffer
                foreach (Feature feature in transactionBuffer.AddBuffer.Values)
                {
                    dictionary.Add(feature.Id, feature);
                }

                //Edit Buffer
                foreach (Feature feature in transactionBuffer.EditBuffer.Values)
                {
                    if (dictionary.ContainsKey(feature.Id))
                    {
                        dictionary.Remove(feature.Id);
                    }
                    dictionary.Add(feature.Id, feature);
                }

                //Delete Buffer
                foreach (string id in transactionBuffer.DeleteBuffer)
                {
                    if (dictionary.ContainsKey(id))
                    {
                        dictionary.Remove(id);
                    }
                }

                sourceFeatures = GetFeaturesCollectionFromDictionary(dictionary);
            }
            return sourceFeatures;
        }


        /// <summary>
        /// Returns a collection of features using a ReturningColumnsType enumeration.
        /// </summary>
        /// <param name="returningColumnNamesType">A ReturningColumnsType object defining whether to return no system values, all system values, or some</param>
        /// <returns>A collection of Feature objects.</returns>
        public Collection<Feature> GetAllFeatures(ReturningColumnsType returningColumnNamesType)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckReturningColumnNamesTypeIsValid(returningColumnNamesType, "returningColumnNamesType");

            Collection<string> columnNamesCollection = GetReturningColumnNames(returningColumnNamesType);
            return GetAllFeatures(columnNamesCollection);
        }

        /// <summary>
        /// <para>
        /// Returns all features that are entirely outside the specified bounding box.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="boundingBox">A RectangleShape object.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection of Feature objects that are outside the specified bounding box.</returns>
        public Collection<Feature> GetFeaturesOutsideBoundingBox(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            Validators.CheckParameterIsValid(boundingBox, "boundingBox");

            RectangleShape projectedBoundingBox = boundingBox;
            if (Projection != null) projectedBoundingBox = Projection.ConvertToInternalProjection(boundingBox);

            //Convert new field to original fields
            Collection<string> originalColumnNames = FeatureSource.SplitColumnNames(returningColumnNames);

            //Determine which fields are inside the feature source and which come from outside it
            Collection<string> columnNamesInsideFeatuerSource = GetColumnNamesInsideFeatureSource(originalColumnNames);
            Collection<string> fieldNamesOutsideOfSource = GetColumnNamesOutsideFeatureSource(originalColumnNames);

            //Get features first from source, then from link data source.
            Collection<Feature> returnFeatures = GetFeaturesOutsideBoundingBoxCore(projectedBoundingBox, columnNamesInsideFeatuerSource);
            returnFeatures = RaiseCustomColumnFetchEvent(returnFeatures, fieldNamesOutsideOfSource);
            if (HasComplicateFields(returningColumnNames))
            {
                returnFeatures = ReplaceColumnValues(returnFeatures, returningColumnNames);
            }

            if (IsInTransaction && IsTransactionLive)
            {
                //add buffer
                foreach (Feature feature in transactionBuffer.AddBuffer.Values)
                {
                    if (!projectedBoundingBox.Contains(feature.GetBoundingBox()))
                    {
                        returnFeatures.Add(feature);
                    }
                }

                //edit buffer
                Dictionary<string, Feature> dictionary = new Dictionary<string, Feature>();
                if (transactionBuffer.EditBuffer.Count > 0 || transactionBuffer.DeleteBuffer.Count > 0)
                {
                    dictionary = GetFeaturesDictionaryFromCollecion(returnFeatures);
                }
                foreach (Feature feature in transactionBuffer.EditBuffer.Values)
                {
                    if (!projectedBoundingBox.Contains(feature.GetBoundingBox()) && dictionary.ContainsKey(feature.Id))
                    {
                        Feature oldFeature = dictionary[feature.Id];
                        returnFeatures.Remove(oldFeature);
                        returnFeatures.Add(feature);
                    }
                }

                //delete buffer
                foreach (string id in transactionBuffer.DeleteBuffer)
                {
                    if (dictionary.ContainsKey(id))
                    {
                        if (!projectedBoundingBox.Contains(dictionary[id].GetBoundingBox()) && dictionary.ContainsKey(id))
                        {
                            Feature oldFeature = dictionary[id];
                            returnFeatures.Remove(oldFeature);
                        }
                    }
                }
            }

            if (Projection != null)
            {
                returnFeatures = ConvertToExternalProjection(returnFeatures);
            }

            RemoveEmptyAndExcludeFeatures(returnFeatures);
            return returnFeatures;
        }

        /// <summary>
        /// <para>
        /// Returns all features that are entirely outside the specified bounding box.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="boundingBox">A RectangleShape object.</param>
        /// <param name="returningColumnNamesType">A ReturningColumnsType object defining whether to return no system values, all system values, or some</param>
        /// <returns>A Collection of Feature objects that are outside the specified bounding box.</returns>
        public Collection<Feature> GetFeaturesOutsideBoundingBox(RectangleShape boundingBox, ReturningColumnsType returningColumnNamesType)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckReturningColumnNamesTypeIsValid(returningColumnNamesType, "returningColumnNamesType");

            Collection<string> columnNamesCollection = GetReturningColumnNames(returningColumnNamesType);
            return GetFeaturesOutsideBoundingBox(boundingBox, columnNamesCollection);
        }

        /// <summary>
        /// <para>
        /// Returns all features that are entirely outside the specified bounding box.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="boundingBox">A RectangleShape object.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection of Feature objects that are outside the specified bounding box.</returns>
        protected virtual Collection<Feature> GetFeaturesOutsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            Validators.CheckParameterIsValid(boundingBox, "boundingBox");

            Collection<Feature> returnFeatures = GetAllFeaturesCore(returningColumnNames);
            Collection<Feature> resultFeatures = new Collection<Feature>();

            foreach (Feature feature in returnFeatures)
            {
                if (!boundingBox.Contains(feature.GetBoundingBox()))
                {
                    resultFeatures.Add(feature);
                }
            }

            return resultFeatures;
        }

        /// <summary>
        /// <para>
        /// Returns all features that are entirely within or crossing the specified bounding box.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="boundingBox">A RectangleShape object.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection of Feature objects that are inside the specified bounding box.</returns>
        public Collection<Feature> GetFeaturesInsideBoundingBox(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            Validators.CheckParameterIsValid(boundingBox, "boundingBox");
            RectangleShape projectedBoundingBox = new RectangleShape(boundingBox.UpperLeftPoint.X, boundingBox.UpperLeftPoint.Y, boundingBox.LowerRightPoint.X, boundingBox.LowerRightPoint.Y);

            if (Projection != null) projectedBoundingBox = ConvertToInternalProjectionCall(boundingBox);

            //Convert new fields to original fields
            Collection<string> originalColumnNames = FeatureSource.SplitColumnNames(returningColumnNames);

            //Determine which fields are inside the feature source and which come from outside it
            Collection<string> columnNamesInsideFeatuerSource = GetColumnNamesInsideFeatureSource(originalColumnNames);
            Collection<string> fieldNamesOutsideOfSource = GetColumnNamesOutsideFeatureSource(originalColumnNames);

            //Get features first from source, then from link data source.
            Collection<Feature> returnFeatures = GetFeaturesInsideBoundingBoxCore(projectedBoundingBox, columnNamesInsideFeatuerSource);
            returnFeatures = RaiseCustomColumnFetchEvent(returnFeatures, fieldNamesOutsideOfSource);
            if (HasComplicateFields(returningColumnNames))
            {
                returnFeatures = ReplaceColumnValues(returnFeatures, returningColumnNames);
            }

            if (IsInTransaction && IsTransactionLive)
            {
                //Add buffer
                foreach (Feature feature in transactionBuffer.AddBuffer.Values)
                {
                    if (projectedBoundingBox.Intersects(feature.GetBoundingBox()))
                    {
                        returnFeatures.Add(feature);
                    }
                }

                //Edit Buffer
                Dictionary<string, Feature> dictionary = new Dictionary<string, Feature>();
                if (transactionBuffer.EditBuffer.Count > 0 || transactionBuffer.DeleteBuffer.Count > 0)
                {
                    dictionary = GetFeaturesDictionaryFromCollecion(returnFeatures);
                }
                foreach (Feature feature in transactionBuffer.EditBuffer.Values)
                {
                    bool isContainsThisFeatureInArea = projectedBoundingBox.Intersects(feature.GetBoundingBox());
                    if (isContainsThisFeatureInArea)
                    {
                        if (dictionary.ContainsKey(feature.Id))
                        {
                            Feature oldFeature = dictionary[feature.Id];
                            returnFeatures.Remove(oldFeature);
                        }

                        returnFeatures.Add(feature);
                    }
                    else if (!isContainsThisFeatureInArea && dictionary.ContainsKey(feature.Id))
                    {
                        Feature oldFeature = dictionary[feature.Id];
                        returnFeatures.Remove(oldFeature);
                    }
                }

                //Delete Buffer
                foreach (string id in transactionBuffer.DeleteBuffer)
                {
                    if (dictionary.ContainsKey(id))
                    {
                        if (projectedBoundingBox.Intersects(dictionary[id].GetBoundingBox()) && dictionary.ContainsKey(id))
                        {
                            Feature oldFeature = dictionary[id];
                            returnFeatures.Remove(oldFeature);
                        }
                    }
                }
            }

            if (Projection != null)
            {
                returnFeatures = ConvertToExternalProjection(returnFeatures);
            }
            RemoveEmptyAndExcludeFeatures(returnFeatures);
            return returnFeatures;
        }

        /// <summary>
        /// <para>
        /// Returns all features that are entirely within or crossing the specified bounding box.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="boundingBox">A RectangleShape object.</param>
        /// <param name="returningColumnNamesType">A ReturningColumnsType object defining whether to return no system values, all system values, or some</param>
        /// <returns>A Collection of Feature objects that are inside the specified bounding box.</returns>
        public Collection<Feature> GetFeaturesInsideBoundingBox(RectangleShape boundingBox, ReturningColumnsType returningColumnNamesType)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckReturningColumnNamesTypeIsValid(returningColumnNamesType, "returningColumnNamesType");

            Collection<string> columnNamesCollection = GetReturningColumnNames(returningColumnNamesType);
            return GetFeaturesInsideBoundingBox(boundingBox, columnNamesCollection);
        }

        /// <summary>
        /// <para>
        /// Returns all features that are entirely within or crossing the specified bounding box.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="boundingBox">A RectangleShape object.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection of Feature objects that are inside the specified bounding box.</returns>
        protected virtual Collection<Feature> GetFeaturesInsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            Validators.CheckParameterIsValid(boundingBox, "boundingBox");

            Collection<Feature> returnFeatures = GetAllFeaturesCore(returningColumnNames);
            RemoveEmptyAndExcludeFeatures(returnFeatures);
            Collection<Feature> resultFeatures = new Collection<Feature>();

            RectangleShape featureRectangle = null;
            foreach (Feature feature in returnFeatures)
            {
                featureRectangle = feature.GetBoundingBox();
                if (!boundingBox.IsDisjointed(featureRectangle))
                {
                    resultFeatures.Add(feature);
                }
            }

            return resultFeatures;
        }

        /// <summary>
        /// <para>
        /// Gets the features that fall within the current view; used to create each frame as the end user pans around.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="boundingBox">A RectangleShape object.</param>
        /// <param name="screenWidth">The screen width of the current view.</param>
        /// <param name="screenHeight">The screen height of the current view.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <param name="filters">An IEnumerable collection of filters applied in addition to the feature source's filters.</param>
        /// <returns>A Collection of Feature objects in the current view.</returns>
        public Collection<Feature> GetFeaturesForDrawing(RectangleShape boundingBox, double screenWidth, double screenHeight, IEnumerable<string> returningColumnNames, IEnumerable<string> filters)
        {
            Collection<string> combinedFilterCollection = GetProcessingFilters(filters);
            Collection<Feature> returnFeatures = ApplyLinkColumnValues(returningColumnNames, cns => GetFeaturesForDrawing(boundingBox, screenWidth, screenHeight, cns), combinedFilterCollection);
            return returnFeatures;
        }

        /// <summary>
        /// Raises an event just before specified link filters are applied to the given features.
        /// </summary>
        protected virtual void OnApplyingFilters(ApplyingFiltersFeatureSourceEventArgs e)
        {
            if (ApplyingFilters != null)
            {
                ApplyingFilters(this, e);
            }
        }

        /// <summary>
        /// Raises an event just after specified link filters are applied to the given features.
        /// </summary>
        protected virtual void OnAppliedFilters(AppliedFiltersFeatureSourceEventArgs e)
        {
            if (AppliedFilters != null)
            {
                AppliedFilters(this, e);
            }
        }

        /// <summary>
        /// Applies the link filters to the given features.
        /// </summary>
        /// <param name="features">Features to apply filters to.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <param name="filters">An IEnumerable collection of query strings to apply to features.</param>
        /// <returns>The resulting features after filters are applied.</returns>
        protected virtual Collection<Feature> ApplyFiltersCore(IEnumerable<Feature> features, IEnumerable<string> returningColumnNames, IEnumerable<string> filters)
        {
            //clone the features first.
            Collection<Feature> returnFeatures = new Collection<Feature>(features.Select(f => f.CloneDeep()).ToList());
            Collection<Feature> applyFilteredFeatures = LinkSourceHelper.GetLinkFeatures(returnFeatures, returningColumnNames, filters, this, e => OnApplyingFilters(e), e => OnAppliedFilters(e));
            return applyFilteredFeatures;
        }

        /// <summary>
        /// Gets the features that fall within the current view.
        /// </summary>
        /// <param name="boundingBox">A RectangleShape object.</param>
        /// <param name="screenWidth">The width of the display window where the feature being requested will be drawn.</param>
        /// <param name="screenHeight">The height of the display window where the feature being requested will be drawn.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection of Feature objects in the view.</returns>
        public Collection<Feature> GetFeaturesForDrawing(RectangleShape boundingBox, double screenWidth, double screenHeight, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            Validators.CheckParameterIsValid(boundingBox, "boundingBox");
            Validators.CheckValueIsBiggerThanZero(screenWidth, "screenWidth");
            Validators.CheckValueIsBiggerThanZero(screenHeight, "screenHeight");

            Collection<Feature> returnFeatures = new Collection<Feature>();

            Collection<string> originalColumnNames = FeatureSource.SplitColumnNames(returningColumnNames);
            Collection<string> columnNamesInsideFeatuerSource = GetColumnNamesInsideFeatureSource(originalColumnNames);
            Collection<string> fieldNamesOutsideOfSource = GetColumnNamesOutsideFeatureSource(originalColumnNames);
            if (Projection != null) boundingBox = ConvertToInternalProjectionCall(boundingBox);
            if (geoCache.IsActive)
            {
                returnFeatures = geoCache.GetFeatures(boundingBox);
                if (returnFeatures.Count == 0)
                {
                    returnFeatures = GetFeaturesForDrawingCore(boundingBox, screenWidth, screenHeight, columnNamesInsideFeatuerSource);
                    geoCache.Add(boundingBox, returnFeatures);
                }
            }
            else
            {
                returnFeatures = GetFeaturesForDrawingCore(boundingBox, screenWidth, screenHeight, columnNamesInsideFeatuerSource);
            }

            returnFeatures = RaiseCustomColumnFetchEvent(returnFeatures, fieldNamesOutsideOfSource);
            if (HasComplicateFields(returningColumnNames))
            {
                returnFeatures = ReplaceColumnValues(returnFeatures, returningColumnNames);
            }

            ProcessTransaction(boundingBox, returnFeatures);

            returnFeatures = ConvertToExternalProjectionIfNecessary(returnFeatures);
            RemoveEmptyAndExcludeFeatures(returnFeatures);

            Collection<Feature> maxReturningFeatures = new Collection<Feature>();
            if (returnFeatures.Count > MaxRecordsToDraw && MaxRecordsToDraw != 0)
            {
                for (int i = 0; i < maxRecordsToDraw; i++)
                {
                    maxReturningFeatures.Add(returnFeatures[i]);
                }
                returnFeatures = maxReturningFeatures;
            }

            return returnFeatures;
        }

        internal Collection<Feature> ConvertToExternalProjectionIfNecessary(Collection<Feature> returnFeatures)
        {
            if (Projection != null)
            {
                returnFeatures = ConvertToExternalProjection(returnFeatures);
            }
            return returnFeatures;
        }

        internal void ProcessTransaction(RectangleShape boundingBox, Collection<Feature> returnFeatures, bool needUpdateProjection = false)
        {
            if (IsInTransaction && IsTransactionLive)
            {
                //Add Buffer
                foreach (Feature feature in transactionBuffer.AddBuffer.Values)
                {
                    bool isContainsThisFeatureInArea = boundingBox.Intersects(feature.GetBoundingBox());
                    if (isContainsThisFeatureInArea)
                    {
                        var f = needUpdateProjection ? ConvertToExternalProjection(feature) : feature;
                        returnFeatures.Add(f);
                    }
                }

                //Edit Buffer
                Dictionary<string, Feature> dictionary = new Dictionary<string, Feature>();
                if (transactionBuffer.EditBuffer.Count > 0 || transactionBuffer.DeleteBuffer.Count > 0)
                {
                    dictionary = GetFeaturesDictionaryFromCollecion(returnFeatures);
                }
                foreach (Feature feature in transactionBuffer.EditBuffer.Values)
                {
                    bool isContainsThisFeatureInArea = boundingBox.Intersects(feature.GetBoundingBox());
                    if (isContainsThisFeatureInArea)
                    {
                        if (dictionary.ContainsKey(feature.Id))
                        {
                            Feature oldFeature = dictionary[feature.Id];
                            returnFeatures.Remove(oldFeature);
                        }

                        var f = needUpdateProjection ? ConvertToExternalProjection(feature) : feature;
                        returnFeatures.Add(f);
                    }
                    else if (!isContainsThisFeatureInArea && dictionary.ContainsKey(feature.Id))
                    {
                        Feature oldFeature = dictionary[feature.Id];
                        returnFeatures.Remove(oldFeature);
                    }
                }

                //Delete Buffer
                foreach (string id in transactionBuffer.DeleteBuffer)
                {
                    if (dictionary.ContainsKey(id))
                    {
                        if (boundingBox.Intersects(dictionary[id].GetBoundingBox()) && dictionary.ContainsKey(id))
                        {
                            Feature oldFeature = dictionary[id];
                            returnFeatures.Remove(oldFeature);
                        }
                    }
                }
            }
        }

        internal Collection<Feature> GetWrappingFeaturesLeft(RectangleShape boundingBox, double screenWidth, double screenHeight, IEnumerable<string> returningColumnNames, RectangleShape wrappingExtent)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            Validators.CheckParameterIsValid(boundingBox, "boundingBox");
            Validators.CheckValueIsBiggerThanZero(screenWidth, "screenWidth");
            Validators.CheckValueIsBiggerThanZero(screenHeight, "screenHeight");
            Validators.CheckParameterIsNotNull(wrappingExtent, "wrappingExtent");
            Validators.CheckParameterIsValid(wrappingExtent, "wrappingExtent");

            double lowerRightX = boundingBox.LowerRightPoint.X;
            double upperLeftX = boundingBox.UpperLeftPoint.X;

            if (upperLeftX >= wrappingExtent.LowerLeftPoint.X)
            {
                return new Collection<Feature>();
            }
            else
            {
                if (upperLeftX < wrappingExtent.LowerLeftPoint.X)
                {
                    lowerRightX = wrappingExtent.LowerRightPoint.X;
                    upperLeftX = lowerRightX - (wrappingExtent.LowerLeftPoint.X - upperLeftX);
                }
                RectangleShape recShape = new RectangleShape(upperLeftX, boundingBox.UpperLeftPoint.Y, lowerRightX, boundingBox.LowerRightPoint.Y);
                Collection<Feature> wrappingFeatures = GetFeaturesForDrawing(recShape, screenWidth, screenHeight, returningColumnNames);
                return wrappingFeatures;
            }
        }

        internal Collection<Feature> GetWrappingFeaturesRight(RectangleShape boundingBox, double screenWidth, double screenHeight, IEnumerable<string> returningColumnNames, RectangleShape wrappingExtent)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            Validators.CheckParameterIsValid(boundingBox, "boundingBox");
            Validators.CheckValueIsBiggerThanZero(screenWidth, "screenWidth");
            Validators.CheckValueIsBiggerThanZero(screenHeight, "screenHeight");
            Validators.CheckParameterIsNotNull(wrappingExtent, "wrappingExtent");
            Validators.CheckParameterIsValid(wrappingExtent, "wrappingExtent");

            double lowerRightX = boundingBox.LowerRightPoint.X;
            double upperLeftX = boundingBox.UpperLeftPoint.X;

            if (lowerRightX <= wrappingExtent.LowerRightPoint.X)
            {
                return new Collection<Feature>();
            }
            else
            {
                if (lowerRightX > wrappingExtent.LowerRightPoint.X)
                {
                    upperLeftX = wrappingExtent.LowerLeftPoint.X;
                    lowerRightX = upperLeftX + lowerRightX - wrappingExtent.LowerRightPoint.X;
                }

                RectangleShape recShape = new RectangleShape(upperLeftX, boundingBox.UpperLeftPoint.Y, lowerRightX, boundingBox.LowerRightPoint.Y);
                Collection<Feature> wrappingFeatures = GetFeaturesForDrawing(recShape, screenWidth, screenHeight, returningColumnNames);
                return wrappingFeatures;
            }
        }

        /// <summary>
        /// <para>
        /// Gets the features that fall within the current view; used to create each rendering as the end user pans.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="boundingBox">A RectangleShape object.</param>
        /// <param name="screenWidth">The width of the display window where the feature being requested will be drawn.</param>
        /// <param name="screenHeight">The height of the display window where the feature being requested will be drawn.</param>
        /// <param name="returningColumnNamesType">A ReturningColumnsType object defining whether to return no system values, all system values, or some</param>
        /// <returns>A collection of Feature objects in the view.</returns>
        public Collection<Feature> GetFeaturesForDrawing(RectangleShape boundingBox, double screenWidth, double screenHeight, ReturningColumnsType returningColumnNamesType)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckReturningColumnNamesTypeIsValid(returningColumnNamesType, "returningColumnNamesType");

            Collection<string> columnNamesCollection = GetReturningColumnNames(returningColumnNamesType);
            return GetFeaturesForDrawing(boundingBox, screenWidth, screenHeight, columnNamesCollection);
        }

        protected virtual Collection<Feature> GetFeaturesForDrawingCore(RectangleShape boundingBox, double screenWidth, double screenHeight, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            Validators.CheckParameterIsValid(boundingBox, "boundingBox");
            Validators.CheckValueIsBiggerThanZero(screenWidth, "screenWidth");
            Validators.CheckValueIsBiggerThanZero(screenHeight, "screenHeight");

            return GetFeaturesInsideBoundingBoxCore(boundingBox, returningColumnNames);
        }

        /// <summary>
        /// Executes a query on the table based on a supplied shape and the query type.
        /// </summary>
        /// <param name="targetShape">The shape used to query the database to find a spatial match.</param>
        /// <param name="queryType">A QueryType type value to use for the query.</param>
        /// <see cref="QueryType"/>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A features collection after the spatial query operation.</returns>
        public Collection<Feature> SpatialQuery(BaseShape targetShape, QueryType queryType, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckParameterIsValid(targetShape, "targetShape");
            Validators.CheckQueryTypeIsValid(queryType, "queryType");
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");

            BaseShape projectedTargetShape = targetShape;
            if (Projection != null)
            {
                projectedTargetShape = ConvertToInternalProjection(targetShape);
            }

            //Convert new fields to original fields
            Collection<string> originalColumnNames = SplitColumnNames(returningColumnNames);

            //Determine which fields are inside the feature source and which come from outside it
            Collection<string> columnNamesInsideFeatuerSource = GetColumnNamesInsideFeatureSource(originalColumnNames);
            Collection<string> fieldNamesOutsideOfSource = GetColumnNamesOutsideFeatureSource(originalColumnNames);

            //Get features first from source, then from link data source.
            Collection<Feature> returnFeatures = ApplyLinkColumnValues(columnNamesInsideFeatuerSource, cns => SpatialQueryCore(projectedTargetShape, queryType, cns), Filters);
            returnFeatures = RaiseCustomColumnFetchEvent(returnFeatures,fieldNamesOutsideOfSource);
            
            if (HasComplicateFields(returningColumnNames))
            {
                returnFeatures = ReplaceColumnValues(returnFeatures, returningColumnNames);
            }

            if (IsInTransaction && IsTransactionLive)
            {
                //add buffer
                foreach (Feature feature in transactionBuffer.AddBuffer.Values)
                {
                    if (SpatialQueryIsValid(projectedTargetShape, feature.GetShape(), queryType))
                    {
                        returnFeatures.Add(feature);
                    }
                }

                //edit buffer
                //if isContainsThisFeatureInArea is false should delete feature, means feature's geometry is modified.
                Dictionary<string, Feature> dictionary = new Dictionary<string, Feature>();
                if (transactionBuffer.EditBuffer.Count > 0 || transactionBuffer.DeleteBuffer.Count > 0)
                {
                    dictionary = GetFeaturesDictionaryFromCollecion(returnFeatures);
                }
                foreach (Feature feature in transactionBuffer.EditBuffer.Values)
                {
                    bool isContainsThisFeatureInArea = SpatialQueryIsValid(projectedTargetShape, feature.GetShape(), queryType);
                    if (isContainsThisFeatureInArea)
                    {
                        if (dictionary.ContainsKey(feature.Id))
                        {
                            Feature oldFeature = dictionary[feature.Id];
                            returnFeatures.Remove(oldFeature);
                        }
                        returnFeatures.Add(feature);
                    }
                    else if (!isContainsThisFeatureInArea && dictionary.ContainsKey(feature.Id))
                    {
                        Feature oldFeature = dictionary[feature.Id];
                        returnFeatures.Remove(oldFeature);
                    }
                }

                //delete buffer
                foreach (string id in transactionBuffer.DeleteBuffer)
                {
                    if (dictionary.ContainsKey(id))
                    {
                        Feature feature = dictionary[id];
                        returnFeatures.Remove(feature);
                    }
                }
            }

            if (Projection != null)
            {
                returnFeatures = ConvertToExternalProjection(returnFeatures);
            }
            RemoveEmptyAndExcludeFeatures(returnFeatures);
            return returnFeatures;
        }

        /// <summary>
        /// Executes a query on the table based on a supplied shape and the query type.
        /// </summary>
        /// <param name="targetShape">The shape used to query the database to find a spatial match.</param>
        /// <param name="queryType">A QueryType type value to use for the query.</param>
        /// <see cref="QueryType"/>
        /// <param name="returningColumnNamesType">A ReturningColumnsType object defining whether to return no system values, all system values, or some</param>
        /// <returns>A features collection after the spatial query operation.</returns>
        public Collection<Feature> SpatialQuery(BaseShape targetShape, QueryType queryType, ReturningColumnsType returningColumnNamesType)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckReturningColumnNamesTypeIsValid(returningColumnNamesType, "returningColumnNamesType");

            Collection<string> columnNamesCollection = GetReturningColumnNames(returningColumnNamesType);
            return SpatialQuery(targetShape, queryType, columnNamesCollection);
        }

        /// <summary>
        /// Executes a query on the table based on a supplied Feature and the query type.
        /// </summary>
        /// <param name="feature">The Feature used to query the database to find a spatial match.</param>
        /// <param name="queryType">A QueryType type value to use for the query.</param>
        /// <see cref="QueryType"/>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A features collection after the spatial query operation.</returns>
        public Collection<Feature> SpatialQuery(Feature feature, QueryType queryType, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(feature, "feature");
            Validators.CheckParameterIsNotNull(queryType, "queryType");
            Validators.CheckQueryTypeIsValid(queryType, "queryType");
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckParameterIsNotNull(feature, "feature");

            BaseShape targetShape = feature.GetShape();

            return SpatialQuery(targetShape, queryType, returningColumnNames);
        }

        /// <summary>
        /// Executes a query on the table based on a supplied Feature and the query type.
        /// </summary>
        /// <param name="feature">The Feature used to query the database to find a spatial match.</param>
        /// <param name="queryType">A QueryType type value to use for the query.</param>
        /// <see cref="QueryType"/>
        /// <param name="returningColumnNamesType">A ReturningColumnsType object defining whether to return no system values, all system values, or some</param>
        /// <returns>A features collection after the spatial query operation.</returns>
        public Collection<Feature> SpatialQuery(Feature feature, QueryType queryType, ReturningColumnsType returningColumnNamesType)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckReturningColumnNamesTypeIsValid(returningColumnNamesType, "returningColumnNamesType");

            Collection<string> columnNamesCollection = GetReturningColumnNames(returningColumnNamesType);
            return SpatialQuery(feature, queryType, columnNamesCollection);
        }

        protected virtual Collection<Feature> SpatialQueryCore(BaseShape targetShape, QueryType queryType, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckParameterIsValid(targetShape, "targetShape");
            Validators.CheckQueryTypeIsValid(queryType, "queryType");
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");

            Collection<Feature> returnFeatures = new Collection<Feature>();

            switch (queryType)
            {
                case QueryType.Contains:
                    returnFeatures = GetFeaturesContains(targetShape, returningColumnNames);
                    break;
                case QueryType.Crosses:
                    returnFeatures = GetFeaturesCrosses(targetShape, returningColumnNames);
                    break;
                case QueryType.Disjoint:
                    returnFeatures = GetFeaturesDisjoint(targetShape, returningColumnNames);
                    break;
                case QueryType.Intersects:
                    returnFeatures = GetFeaturesIntersects(targetShape, returningColumnNames);
                    break;
                case QueryType.TopologicalEqual:
                    returnFeatures = GetFeaturesIsTopologicalEqual(targetShape, returningColumnNames);
                    break;
                case QueryType.Overlaps:
                    returnFeatures = GetFeaturesOverlaps(targetShape, returningColumnNames);
                    break;
                case QueryType.Touches:
                    returnFeatures = GetFeaturesTouches(targetShape, returningColumnNames);
                    break;
                case QueryType.Within:
                    returnFeatures = GetFeaturesWithin(targetShape, returningColumnNames);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("queryType", ExceptionDescription.EnumerationOutOfRange);
            }
            return returnFeatures;
        }

        private Collection<Feature> GetFeaturesContains(BaseShape targetShape, IEnumerable<string> returningColumnNames)
        {
            RectangleShape targetBounding = targetShape.GetBoundingBox();
            Collection<Feature> allBoundingIntersectFeatures = GetFeaturesInsideBoundingBoxCore(targetBounding, returningColumnNames);
            Collection<Feature> resultFeatures = new Collection<Feature>();
            foreach (Feature feature in allBoundingIntersectFeatures)
            {
                if (feature.GetShape().Contains(targetShape))
                {
                    resultFeatures.Add(feature);
                }
            }

            return resultFeatures;
        }

        private Collection<Feature> GetFeaturesCrosses(BaseShape targetShape, IEnumerable<string> returningColumnNames)
        {
            RectangleShape targetBounding = targetShape.GetBoundingBox();
            Collection<Feature> allBoundingIntersectFeatures = GetFeaturesInsideBoundingBoxCore(targetBounding, returningColumnNames);
            Collection<Feature> resultFeatures = new Collection<Feature>();
            foreach (Feature feature in allBoundingIntersectFeatures)
            {
                if (feature.GetShape().Crosses(targetShape))
                {
                    resultFeatures.Add(feature);
                }
            }

            return resultFeatures;
        }

        private Collection<Feature> GetFeaturesDisjoint(BaseShape targetShape, IEnumerable<string> returningColumnNames)
        {
            RectangleShape targetBounding = targetShape.GetBoundingBox();
            Collection<Feature> allBoundingIntersectFeatures = GetFeaturesOutsideBoundingBoxCore(targetBounding, returningColumnNames);
            Collection<Feature> resultFeatures = new Collection<Feature>();
            foreach (Feature feature in allBoundingIntersectFeatures)
            {
                if (feature.GetShape().IsDisjointed(targetShape))
                {
                    resultFeatures.Add(feature);
                }
            }

            return resultFeatures;
        }

        private Collection<Feature> GetFeaturesIntersects(BaseShape targetShape, IEnumerable<string> returningColumnNames)
        {
            RectangleShape targetBounding = targetShape.GetBoundingBox();
            Collection<Feature> allBoundingIntersectFeatures = GetFeaturesInsideBoundingBoxCore(targetBounding, returningColumnNames);
            Collection<Feature> resultFeatures = new Collection<Feature>();
            foreach (Feature feature in allBoundingIntersectFeatures)
            {
                if (feature.GetShape().Intersects(targetShape))
                {
                    resultFeatures.Add(feature);
                }
            }

            return resultFeatures;
        }

        private Collection<Feature> GetFeaturesIsTopologicalEqual(BaseShape targetShape, IEnumerable<string> returningColumnNames)
        {
            RectangleShape targetBounding = targetShape.GetBoundingBox();
            Collection<Feature> allBoundingIntersectFeatures = GetFeaturesInsideBoundingBoxCore(targetBounding, returningColumnNames);
            Collection<Feature> resultFeatures = new Collection<Feature>();
            foreach (Feature feature in allBoundingIntersectFeatures)
            {
                if (feature.GetShape().IsTopologicallyEqual(targetShape))
                {
                    resultFeatures.Add(feature);
                }
            }

            return resultFeatures;
        }

        private Collection<Feature> GetFeaturesOverlaps(BaseShape targetShape, IEnumerable<string> returningColumnNames)
        {
            RectangleShape targetBounding = targetShape.GetBoundingBox();
            Collection<Feature> allBoundingIntersectFeatures = GetFeaturesInsideBoundingBoxCore(targetBounding, returningColumnNames);
            Collection<Feature> resultFeatures = new Collection<Feature>();
            foreach (Feature feature in allBoundingIntersectFeatures)
            {
                if (feature.GetShape().Overlaps(targetShape))
                {
                    resultFeatures.Add(feature);
                }
            }

            return resultFeatures;
        }

        private Collection<Feature> GetFeaturesTouches(BaseShape targetShape, IEnumerable<string> returningColumnNames)
        {
            RectangleShape targetBounding = targetShape.GetBoundingBox();
            Collection<Feature> allBoundingIntersectFeatures = GetFeaturesInsideBoundingBoxCore(targetBounding, returningColumnNames);
            Collection<Feature> resultFeatures = new Collection<Feature>();
            foreach (Feature feature in allBoundingIntersectFeatures)
            {
                if (feature.GetShape().Touches(targetShape))
                {
                    resultFeatures.Add(feature);
                }
            }

            return resultFeatures;
        }

        private Collection<Feature> GetFeaturesWithin(BaseShape targetShape, IEnumerable<string> returningColumnNames)
        {
            RectangleShape targetBounding = targetShape.GetBoundingBox();
            Collection<Feature> allBoundingIntersectFeatures = GetFeaturesInsideBoundingBoxCore(targetBounding, returningColumnNames);
            Collection<Feature> resultFeatures = new Collection<Feature>();
            foreach (Feature feature in allBoundingIntersectFeatures)
            {
                if (feature.GetShape().IsWithin(targetShape))
                {
                    resultFeatures.Add(feature);
                }
            }

            return resultFeatures;
        }

        private static bool SpatialQueryIsValid(BaseShape targetShape, BaseShape sourceShape, QueryType queryType)
        {
            bool isValid = false;
            switch (queryType)
            {
                case QueryType.Contains:
                    isValid = sourceShape.Contains(targetShape);
                    break;
                case QueryType.Crosses:
                    isValid = sourceShape.Crosses(targetShape);
                    break;
                case QueryType.Disjoint:
                    isValid = sourceShape.IsDisjointed(targetShape);
                    break;
                case QueryType.Intersects:
                    isValid = sourceShape.Intersects(targetShape);
                    break;
                case QueryType.TopologicalEqual:
                    isValid = sourceShape.IsTopologicallyEqual(targetShape);
                    break;
                case QueryType.Overlaps:
                    isValid = sourceShape.Overlaps(targetShape);
                    break;
                case QueryType.Touches:
                    isValid = sourceShape.Touches(targetShape);
                    break;
                case QueryType.Within:
                    isValid = sourceShape.IsWithin(targetShape);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("queryType", ExceptionDescription.EnumerationOutOfRange);
            }
            return isValid;
        }

        /// <summary>
        /// <para>
        /// Returns a specified maximum number of features nearest to the target shape.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="targetShape">The shape used to determine the spatial relationship.</param>
        /// <param name="unitOfFeatureSource">A GeographyUnit enumeration value for the distance units of the Feature source, i.e. meters, feet, etc. 
        /// For example, a database using a state plane projection could easily have a distance unit of feet.</param>
        /// <param name="maxItemsToFind">Maximum number of features to return.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection of Feature objects representing the closest features to the specified target shape.</returns>
        public Collection<Feature> GetFeaturesNearestTo(BaseShape targetShape, GeographyUnit unitOfFeatureSource, int maxItemsToFind, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckIfInputValueIsBiggerThan(maxItemsToFind, "maxItemsToFind", 0, RangeCheckingInclusion.IncludeValue);
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckParameterIsValid(targetShape, "targetShape");
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckGeographyUnitIsValid(unitOfFeatureSource, "unitOfFeatureSource");

            BaseShape projectedTargetShape = targetShape;
            GeographyUnit geographyUnit = unitOfFeatureSource;
            if (Projection != null)
            {
                geographyUnit = Projection.GetInternalGeographyUnit();
                if (geographyUnit == GeographyUnit.Unknown)
                {
                    throw new InvalidOperationException(ExceptionDescription.ProjectionInternalGeographyIsUnknown);
                }

                projectedTargetShape = ConvertToInternalProjection(targetShape);
            }

            int maxItemsToFindTransaction = maxItemsToFind;
            if (IsInTransaction && IsTransactionLive)
            {
                maxItemsToFindTransaction +=
                    transactionBuffer.DeleteBuffer.Count + transactionBuffer.EditBuffer.Count;
            }

            //Convert new fields to original fields
            Collection<string> originalColumnNames = SplitColumnNames(returningColumnNames);

            //Determine which fields are inside the feature source and which come from outside it
            Collection<string> columnNamesInsideFeatuerSource = GetColumnNamesInsideFeatureSource(originalColumnNames);
            Collection<string> fieldNamesOutsideOfSource = GetColumnNamesOutsideFeatureSource(originalColumnNames);

            //Get features first from source, then from link data source.
            Collection<Feature> returnFeatures = GetFeaturesNearestToCore(projectedTargetShape, geographyUnit, maxItemsToFindTransaction, columnNamesInsideFeatuerSource);
            returnFeatures = RaiseCustomColumnFetchEvent(returnFeatures, fieldNamesOutsideOfSource);
            
            if (HasComplicateFields(returningColumnNames))
            {
                returnFeatures = ReplaceColumnValues(returnFeatures, returningColumnNames);
            }

            if (IsInTransaction && IsTransactionLive)
            {
                //merge transaction features.
                Dictionary<string, Feature> dictionary = GetFeaturesDictionaryFromCollecion(returnFeatures);

                //Add Buffer
                foreach (Feature feature in transactionBuffer.AddBuffer.Values)
                {
                    dictionary.Add(feature.Id, feature);
                }

                //Edit Buffer
                foreach (Feature feature in transactionBuffer.EditBuffer.Values)
                {
                    if (dictionary.ContainsKey(feature.Id))
                    {
                        dictionary.Remove(feature.Id);
                    }
                    dictionary.Add(feature.Id, feature);
                }

                //Delete Buffer
                foreach (string id in transactionBuffer.DeleteBuffer)
                {
                    if (dictionary.ContainsKey(id))
                    {
                        dictionary.Remove(id);
                    }
                }

                Collection<Feature> originalFeatures = GetFeaturesCollectionFromDictionary(dictionary);
                returnFeatures = GetFeaturesNearestFrom(originalFeatures, projectedTargetShape, geographyUnit, maxItemsToFind);
            }

            RemoveEmptyAndExcludeFeatures(returnFeatures);

            if (Projection != null)
            {
                returnFeatures = ConvertToExternalProjection(returnFeatures);
            }

            return returnFeatures;
        }

        /// <summary>
        /// <para>
        /// Returns a specified maximum number of features nearest to the target shape.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="targetShape">The shape used to determine the spatial relationship.</param>
        /// <param name="unitOfData">A GeographyUnit enumeration value for the distance units of the Feature source, i.e. meters, feet, etc. 
        /// For example, a database using a state plane projection could easily have a distance unit of feet.</param>
        /// <param name="maxItemsToFind">Maximum number of features to return.</param>
        /// <param name="returningColumnNamesType">A ReturningColumnsType object defining whether to return no columns, all columns, or some</param>
        /// <returns>A Collection of Feature objects representing the closest features to the specified target shape.</returns>
        public Collection<Feature> GetFeaturesNearestTo(BaseShape targetShape, GeographyUnit unitOfData, int maxItemsToFind, ReturningColumnsType returningColumnNamesType)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckReturningColumnNamesTypeIsValid(returningColumnNamesType, "returningColumnNamesType");

            Collection<string> columnNamesCollection = GetReturningColumnNames(returningColumnNamesType);
            return GetFeaturesNearestTo(targetShape, unitOfData, maxItemsToFind, columnNamesCollection);
        }

        /// <summary>
        /// <para>
        /// Returns a specified maximum number of features nearest to the target feature.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="targetFeature">The feature used to determine the spatial relationship.</param>
        /// <param name="unitOfData">A GeographyUnit enumeration value for the distance units of the Feature source, i.e. meters, feet, etc. 
        /// For example, a database using a state plane projection could easily have a distance unit of feet.</param>
        /// <param name="maxItemsToFind">Maximum number of features to return.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection of Feature objects representing the closest features to the specified target shape.</returns>
        public Collection<Feature> GetFeaturesNearestTo(Feature targetFeature, GeographyUnit unitOfData, int maxItemsToFind, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckIfInputValueIsBiggerThan(maxItemsToFind, "maxItemsToFind", 0, RangeCheckingInclusion.IncludeValue);
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckGeographyUnitIsValid(unitOfData, "unitOfData");
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");

            BaseShape targetShape = targetFeature.GetShape();

            return GetFeaturesNearestTo(targetShape, unitOfData, maxItemsToFind, returningColumnNames);
        }

        /// <summary>
        /// <para>
        /// Returns a specified maximum number of features nearest to the target feature.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="targetFeature">The feature used to determine the spatial relationship.</param>
        /// <param name="unitOfData">A GeographyUnit enumeration value for the distance units of the Feature source, i.e. meters, feet, etc. 
        /// For example, a database using a state plane projection could easily have a distance unit of feet.</param>
        /// <param name="maxItemsToFind">Maximum number of features to return.</param>
        /// <param name="returningColumnNamesType">A ReturningColumnsType object defining whether to return no columns, all columns, or some</param>
        /// <returns>A Collection of Feature objects representing the closest features to the specified target shape.</returns>
        public Collection<Feature> GetFeaturesNearestTo(Feature targetFeature, GeographyUnit unitOfData, int maxItemsToFind, ReturningColumnsType returningColumnNamesType)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckReturningColumnNamesTypeIsValid(returningColumnNamesType, "returningColumnNamesType");

            Collection<string> columnNamesCollection = GetReturningColumnNames(returningColumnNamesType);
            return GetFeaturesNearestTo(targetFeature, unitOfData, maxItemsToFind, columnNamesCollection);
        }

        /// <summary>
        /// <para>
        /// Returns the features within a specified radius of the target shape sorted from closest to furthest.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="targetShape">The shape used to determine the spatial relationship.</param>
        /// <param name="unitOfData">A GeographyUnit enumeration value for the distance units of the Feature source, i.e. meters, feet, etc. 
        /// For example, a database using a state plane projection could easily have a distance unit of feet.</param>
        /// <param name="maxItemsToFind">Maximum number of features to return, sorted from closest to furthest.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <param name="searchRadius">A double value representing the search radius in which to evaluate features.</param>
        /// <param name="unitOfSearchRadius">A DistanceUnit enumeration value for the unit of distance to use with the passed in searchRadius.</param>
        /// <returns>A Collection of Feature objects representing the closest features to the specified target shape.</returns>
        public Collection<Feature> GetFeaturesNearestTo(BaseShape targetShape, GeographyUnit unitOfData, int maxItemsToFind, IEnumerable<string> returningColumnNames, double searchRadius, DistanceUnit unitOfSearchRadius)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckIfInputValueIsBiggerThan(maxItemsToFind, "maxItemsToFind", 0, RangeCheckingInclusion.IncludeValue);
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckParameterIsValid(targetShape, "targetShape");
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckGeographyUnitIsValid(unitOfData, "unitOfData");

            Collection<Feature> featuresWithinDistance = GetFeaturesWithinDistanceOf(targetShape, unitOfData, unitOfSearchRadius, searchRadius, returningColumnNames);

            Collection<Feature> closestFeaturesWithinRadius = new Collection<Feature>();
            Collection<double> closestFeaturesDistanceToTargeShape = new Collection<double>();

            foreach (Feature featureInDistance in featuresWithinDistance)
            {
                BaseShape shape = featureInDistance.GetShape();
                double distance = targetShape.GetDistanceTo(shape, unitOfData, unitOfSearchRadius);
                if (distance <= searchRadius)
                {
                    int j;
                    for (j = 0; j < closestFeaturesDistanceToTargeShape.Count; j++)
                    {
                        if (closestFeaturesDistanceToTargeShape[j] > distance)
                        {
                            break;
                        }
                    }
                    closestFeaturesDistanceToTargeShape.Insert(j, distance);
                    closestFeaturesWithinRadius.Insert(j, featureInDistance);
                }
            }

            Collection<Feature> returnFeatures = new Collection<Feature>();

            if (closestFeaturesWithinRadius.Count <= maxItemsToFind)
            {
                returnFeatures = closestFeaturesWithinRadius;
            }
            else
            {
                for (int i = 0; i < maxItemsToFind; i++)
                {
                    returnFeatures.Add(closestFeaturesWithinRadius[i]);
                }
            }
            return returnFeatures;
        }

        /// <summary>
        /// <para>
        /// Returns the features within a specified radius of the target feature sorted from closest to furthest.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="targetFeature">The feature used to determine the spatial relationship.</param>
        /// <param name="unitOfData">A GeographyUnit enumeration value for the distance units of the Feature source, i.e. meters, feet, etc. 
        /// For example, a database using a state plane projection could easily have a distance unit of feet.</param>
        /// <param name="maxItemsToFind">Maximum number of features to return, sorted from closest to furthest.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <param name="searchRadius">A double value representing the search radius in which to evaluate features.</param>
        /// <param name="unitOfSearchRadius">A DistanceUnit enumeration value for the unit of distance to use with the passed in searchRadius.</param>
        /// <returns>A Collection of Feature objects representing the closest features to the specified target shape.</returns>
        public Collection<Feature> GetFeaturesNearestTo(Feature targetFeature, GeographyUnit unitOfData, int maxItemsToFind, IEnumerable<string> returningColumnNames, double searchRadius, DistanceUnit unitOfSearchRadius)
        {
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");

            BaseShape targetShape = targetFeature.GetShape();

            return GetFeaturesNearestTo(targetShape, unitOfData, maxItemsToFind, returningColumnNames, searchRadius, unitOfSearchRadius);
        }

        /// <summary>
        /// <para>
        /// Main implementation method for the GetFeaturesNearestTo public method.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="targetShape">The shape used to determine the spatial relationship.</param>
        /// <param name="unitOfData">A GeographyUnit enumeration value for the distance units of the Feature source, i.e. meters, feet, etc. 
        /// For example, a database using a state plane projection could easily have a distance unit of feet.</param>
        /// <param name="maxItemsToFind">Maximum number of features to return.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection of Feature objects representing the closest features to the specified target shape.</returns>
        protected virtual Collection<Feature> GetFeaturesNearestToCore(BaseShape targetShape, GeographyUnit unitOfData, int maxItemsToFind, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckIfInputValueIsBiggerThan(maxItemsToFind, "maxItemsToFind", 0, RangeCheckingInclusion.IncludeValue);
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckParameterIsValid(targetShape, "targetShape");
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckGeographyUnitIsValid(unitOfData, "unitOfData");

            var boundingBox = targetShape.GetBoundingBox();
            if (Math.Abs(boundingBox.Width) < .000001)
            {
                var x = boundingBox.GetCenterPoint().X;
                boundingBox.UpperLeftPoint.X = x - .000001;
                boundingBox.LowerRightPoint.X = x + .000001;
            }

            if (Math.Abs(boundingBox.Height) < .000001)
            {
                var y = boundingBox.GetCenterPoint().Y;
                boundingBox.UpperLeftPoint.Y = y + .000001;
                boundingBox.LowerRightPoint.Y = y - .000001;
            }

            Collection<Feature> possibleFeatures = new Collection<Feature>();
            int itemsCount = GetCountCore();

            if (maxItemsToFind >= itemsCount)
            {
                possibleFeatures = GetAllFeaturesCore(returningColumnNames);
            }
            else
            {
                for (int i = 0; i < maximumLoopCount; i++)
                {
                    if (possibleFeatures.Count >= maxItemsToFind) break;
                    possibleFeatures = GetFeaturesIntersects(boundingBox, returningColumnNames);
                    boundingBox.ScaleUp(progressDrawingRaisingFrenquency);
                }
            }

            Collection<Feature> resultFeatures = GetFeaturesNearestFrom(possibleFeatures, targetShape, unitOfData, maxItemsToFind);
            return resultFeatures;
        }

        internal static Collection<Feature> GetFeaturesNearestFrom(Collection<Feature> possibleResults, BaseShape targetShape, GeographyUnit unitOfData, int maxItemsToFind)
        {
            //Sort
            List<Feature> returnList = new List<Feature>(maxItemsToFind);
            List<double> closestFeatureDistanceToTargeShapes = new List<double>(maxItemsToFind);
            BaseShape currentShape = null;

            double maxDistance = double.MinValue;
            foreach (Feature feature in possibleResults)
            {
                currentShape = feature.GetShape();
                double distance = currentShape.GetDistanceTo(targetShape, unitOfData, DistanceUnit.Meter);
                if (returnList.Count < maxItemsToFind)
                {
                    returnList.Add(feature);
                    closestFeatureDistanceToTargeShapes.Add(distance);
                    if (distance > maxDistance)
                    {
                        maxDistance = distance;
                    }
                }
                else
                {
                    if (distance < maxDistance)
                    {
                        int maxNumberIndex = GetMaxNumberIndex(closestFeatureDistanceToTargeShapes);
                        returnList[maxNumberIndex] = feature;
                        closestFeatureDistanceToTargeShapes[maxNumberIndex] = distance;
                        maxNumberIndex = GetMaxNumberIndex(closestFeatureDistanceToTargeShapes);
                        maxDistance = closestFeatureDistanceToTargeShapes[maxNumberIndex];
                    }
                }
            }

            Collection<Feature> resultFeatures = new Collection<Feature>();
            foreach (Feature feature in returnList)
            {
                resultFeatures.Add(feature);
            }
            return resultFeatures;
        }

        /// <summary>
        /// <para>
        /// Returns the features within a specified distance of the target shape.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="targetShape">The shape used to determine the spatial relationship.</param>
        /// <param name="unitOfData">A GeographyUnit enumeration value for the distance units of the Feature source, i.e. meters, feet, etc. For example, a database using a state plane projection could easily have a distance unit of feet.</param>
        /// <param name="distanceUnit">A DistanceUnit enumeration value for the distance units of the shape which will be used to collect a subset of features to evaluate, i.e. meters, feet, etc.</param>
        /// <param name="distance">The distance within which to evaluate features.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection of Feature objects within the distance of the specified target shape.</returns>
        public Collection<Feature> GetFeaturesWithinDistanceOf(BaseShape targetShape, GeographyUnit unitOfData, DistanceUnit distanceUnit, double distance, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckParameterIsValid(targetShape, "targetShape");
            Validators.CheckGeographyUnitIsValid(unitOfData, "unitOfData");
            Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");

            //Convert new fields to original fields
            Collection<string> originalColumnNames = SplitColumnNames(returningColumnNames);

            //Determine which fields are inside the feature source and which come from outside it
            Collection<string> columnNamesInsideFeatuerSource = GetColumnNamesInsideFeatureSource(originalColumnNames);
            Collection<string> fieldNamesOutsideOfSource = GetColumnNamesOutsideFeatureSource(originalColumnNames);

            BaseShape projectedTargetShape = targetShape;
            GeographyUnit geographyUnit = unitOfData;
            if (Projection != null)
            {
                geographyUnit = Projection.GetInternalGeographyUnit();
                if (geographyUnit == GeographyUnit.Unknown)
                {
                    throw new InvalidOperationException(ExceptionDescription.ProjectionInternalGeographyIsUnknown);
                }

                projectedTargetShape = ConvertToInternalProjection(targetShape);
            }

            Collection<Feature> returnFeatures = GetFeaturesWithinDistanceOfCore(projectedTargetShape, geographyUnit, distanceUnit, distance, columnNamesInsideFeatuerSource);
            returnFeatures = RaiseCustomColumnFetchEvent(returnFeatures, fieldNamesOutsideOfSource);
            
            if (HasComplicateFields(returningColumnNames))
            {
                returnFeatures = ReplaceColumnValues(returnFeatures, returningColumnNames);
            }

            if (IsInTransaction && IsTransactionLive)
            {
                // Add buffer
                BaseShape currentShape = null;
                foreach (Feature feature in transactionBuffer.AddBuffer.Values)
                {
                    currentShape = feature.GetShape();
                    double tempDistance = currentShape.GetDistanceTo(projectedTargetShape, geographyUnit, distanceUnit);
                    if (tempDistance < distance)
                    {
                        returnFeatures.Add(feature);
                    }
                }

                //Edit buffer
                Dictionary<string, Feature> dictionary = new Dictionary<string, Feature>();
                if (transactionBuffer.EditBuffer.Count > 0 || transactionBuffer.DeleteBuffer.Count > 0)
                {
                    dictionary = GetFeaturesDictionaryFromCollecion(returnFeatures);
                }
                foreach (Feature feature in transactionBuffer.EditBuffer.Values)
                {
                    currentShape = feature.GetShape();
                    double tempDistance = currentShape.GetDistanceTo(projectedTargetShape, geographyUnit, distanceUnit);
                    if (tempDistance < distance)
                    {
                        if (dictionary.ContainsKey(feature.Id))
                        {
                            Feature oldFeature = dictionary[feature.Id];
                            returnFeatures.Remove(oldFeature);
                        }
                        returnFeatures.Add(feature);
                    }
                    else if (tempDistance > distance && dictionary.ContainsKey(feature.Id))
                    {
                        Feature oldFeature = dictionary[feature.Id];
                        returnFeatures.Remove(oldFeature);
                    }
                }

                //Delete buffer
                foreach (string id in transactionBuffer.DeleteBuffer)
                {
                    if (dictionary.ContainsKey(id))
                    {
                        BaseShape shape = dictionary[id].GetShape();
                        double tempDistance = shape.GetDistanceTo(projectedTargetShape, geographyUnit, distanceUnit);
                        if (tempDistance < distance && dictionary.ContainsKey(id))
                        {
                            Feature feature = dictionary[id];
                            returnFeatures.Remove(feature);
                        }
                    }
                }
            }

            RemoveEmptyAndExcludeFeatures(returnFeatures);

            if (Projection != null)
            {
                returnFeatures = ConvertToExternalProjection(returnFeatures);
            }
            return returnFeatures;
        }

        /// <summary>
        /// <para>
        /// Returns the features within a specified distance of the target shape.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="targetShape">The shape used to determine the spatial relationship.</param>
        /// <param name="unitOfData">A GeographyUnit enumeration value for the distance units of the Feature source, i.e. meters, feet, etc. For example, a database using a state plane projection could easily have a distance unit of feet.</param>
        /// <param name="distanceUnit">A DistanceUnit enumeration value for the distance units of the shape which will be used to collect a subset of features to evaluate, i.e. meters, feet, etc.</param>
        /// <param name="distance">The distance within which to evaluate features.</param>
        /// <param name="returningColumnNamesType">A ReturningColumnsType object defining whether to return no columns, all columns, or some</param>
        /// <returns>A Collection of Feature objects within the distance of the specified target shape.</returns>
        public Collection<Feature> GetFeaturesWithinDistanceOf(BaseShape targetShape, GeographyUnit unitOfData, DistanceUnit distanceUnit, double distance, ReturningColumnsType returningColumnNamesType)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckReturningColumnNamesTypeIsValid(returningColumnNamesType, "returningColumnNamesType");

            Collection<string> columnNamesCollection = GetReturningColumnNames(returningColumnNamesType);
            return GetFeaturesWithinDistanceOf(targetShape, unitOfData, distanceUnit, distance, columnNamesCollection);
        }

        /// <summary>
        /// <para>
        /// Returns the features within a specified distance of the target feature.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="targetFeature">The feature used to determine the spatial relationship.</param>
        /// <param name="unitOfData">A GeographyUnit enumeration value for the distance units of the Feature source, i.e. meters, feet, etc. For example, a database using a state plane projection could easily have a distance unit of feet.</param>
        /// <param name="distanceUnit">A DistanceUnit enumeration value for the distance units of the shape which will be used to collect a subset of features to evaluate, i.e. meters, feet, etc.</param>
        /// <param name="distance">The distance within which to evaluate features.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection of Feature objects within the distance of the specified target feature.</returns>
        public Collection<Feature> GetFeaturesWithinDistanceOf(Feature targetFeature, GeographyUnit unitOfData, DistanceUnit distanceUnit, double distance, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckGeographyUnitIsValid(unitOfData, "unitOfData");
            Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");

            BaseShape targetShape = targetFeature.GetShape();

            return GetFeaturesWithinDistanceOf(targetShape, unitOfData, distanceUnit, distance, returningColumnNames);
        }

        /// <summary>
        /// <para>
        /// Returns the features within a specified distance of the target feature.
        /// </para>
        /// <para>
        /// This method tests against features with a spatial index if one exists. This is a big performance gain.
        /// </para>
        /// </summary>
        /// <param name="targetFeature">The feature used to determine the spatial relationship.</param>
        /// <param name="unitOfData">A GeographyUnit enumeration value for the distance units of the Feature source, i.e. meters, feet, etc. For example, a database using a state plane projection could easily have a distance unit of feet.</param>
        /// <param name="distanceUnit">A DistanceUnit enumeration value for the distance units of the shape which will be used to collect a subset of features to evaluate, i.e. meters, feet, etc.</param>
        /// <param name="distance">The distance within which to evaluate features.</param>
        /// <param name="returningColumnNamesType">A ReturningColumnsType object defining whether to return no columns, all columns, or some</param>
        /// <returns>A Collection of Feature objects within the distance of the specified target feature.</returns>
        public Collection<Feature> GetFeaturesWithinDistanceOf(Feature targetFeature, GeographyUnit unitOfData, DistanceUnit distanceUnit, double distance, ReturningColumnsType returningColumnNamesType)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckReturningColumnNamesTypeIsValid(returningColumnNamesType, "returningColumnNamesType");

            Collection<string> columnNamesCollection = GetReturningColumnNames(returningColumnNamesType);
            return GetFeaturesWithinDistanceOf(targetFeature, unitOfData, distanceUnit, distance, columnNamesCollection);
        }

        /// <summary>
        /// Main implementation method for the GetFeaturesWithinDistanceOf public method.
        /// </summary>
        /// <param name="targetShape">The shape used to determine the spatial relationship.</param>
        /// <param name="unitOfData">A GeographyUnit enumeration value for the distance units of the Feature source, i.e. meters, feet, etc. 
        /// For example, a database using a state plane projection could easily have a distance unit of feet.</param>
        /// <param name="distanceUnit">A DistanceUnit enumeration value for the distance units of the shape which will be used to collect a subset of features to evaluate, i.e. meters, feet, etc.</param>
        /// <param name="distance">The distance within which to evaluate features.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection of Feature objects within the distance of the specified target shape.</returns>
        protected virtual Collection<Feature> GetFeaturesWithinDistanceOfCore(BaseShape targetShape, GeographyUnit unitOfData, DistanceUnit distanceUnit, double distance, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckParameterIsValid(targetShape, "targetShape");
            Validators.CheckGeographyUnitIsValid(unitOfData, "unitOfData");
            Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");

            RectangleShape targetBoundingBox = targetShape.GetBoundingBox();
            if (Math.Abs(targetBoundingBox.Width) < .000001)
            {
                var x = targetBoundingBox.GetCenterPoint().X;
                targetBoundingBox.UpperLeftPoint.X = x - .000001;
                targetBoundingBox.LowerRightPoint.X = x + .000001;
            }

            if (Math.Abs(targetBoundingBox.Height) < .000001)
            {
                var y = targetBoundingBox.GetCenterPoint().Y;
                targetBoundingBox.UpperLeftPoint.Y = y + .000001;
                targetBoundingBox.LowerRightPoint.Y = y - .000001;
            }

            MultipolygonShape geoBuffer = targetBoundingBox.Buffer(distance, unitOfData, distanceUnit);
            RectangleShape resultBoundingBox = geoBuffer.GetBoundingBox();

            Collection<Feature> returnFeatures = GetFeaturesInsideBoundingBoxCore(resultBoundingBox, returningColumnNames);
            Collection<Feature> resultFeatures = new Collection<Feature>();

            BaseShape currentShape = null;
            foreach (Feature feature in returnFeatures)
            {
                currentShape = feature.GetShape();
                double tempDistance = currentShape.GetDistanceTo(targetShape, unitOfData, distanceUnit);
                if (tempDistance < distance)
                {
                    resultFeatures.Add(feature);
                }
            }

            return resultFeatures;
        }

        /// <summary>
        /// Returns the feature with the ID value specified in the id parameter.
        /// </summary>
        /// <param name="id">The ID of the feature to retrieve.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>The Feature with the specified ID value, or an empty Feature if none is found.</returns>
        public Feature GetFeatureById(string id, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckParameterIsNotNull(id, "id");

            string[] ids = { id };
            
            Collection<string> originalColumnNames = SplitColumnNames(returningColumnNames);
            Collection<string> columnNamesInsideFeatuerSource = GetColumnNamesInsideFeatureSource(originalColumnNames);
            Collection<string> fieldNamesOutsideOfSource = GetColumnNamesOutsideFeatureSource(originalColumnNames);

            Collection<Feature> returnFeatures = GetFeaturesByIdsCore(ids, columnNamesInsideFeatuerSource);
             returnFeatures = RaiseCustomColumnFetchEvent(returnFeatures, fieldNamesOutsideOfSource);
             
            if (HasComplicateFields(returningColumnNames))
            {
                returnFeatures = ReplaceColumnValues(returnFeatures, returningColumnNames);
            }

            Collection<Feature> tempFeatures = new Collection<Feature>(returnFeatures);
            if (IsInTransaction && IsTransactionLive)
            {
                tempFeatures = CommitTransactionBufferOnFeatures(returnFeatures, transactionBuffer, ids);
            }
            
            if (Projection != null)
            {
                tempFeatures = ConvertToExternalProjection(tempFeatures);
            }

            RemoveEmptyAndExcludeFeatures(tempFeatures);

            if (tempFeatures.Count == 0)
            {
                tempFeatures.Add(new Feature());
            }
            Feature returnValue = tempFeatures[0];
            return returnValue;
        }

        /// <summary>
        /// Returns the feature with the specified ID value using system values defined by the ReturningColumnsType object.
        /// </summary>
        /// <param name="id">The ID of the feature to retrieve.</param>
        /// <param name="returningColumnNamesType">A ReturningColumnsType object defining whether to return no system values, all system values, or some</param>
        /// <returns>The Feature with the specified ID value, or an empty Feature if none is found.</returns>
        public Feature GetFeatureById(string id, ReturningColumnsType returningColumnNamesType)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckReturningColumnNamesTypeIsValid(returningColumnNamesType, "returningColumnNamesType");

            Collection<string> columnNamesCollection = GetReturningColumnNames(returningColumnNamesType);
            return GetFeatureById(id, columnNamesCollection);
        }


        /// <summary>
        /// Returns the features with the ID values specified in the ids parameter, applying the given filters.
        /// </summary>
        /// <param name="ids">A string Collection containing the IDs of the features to retrieve.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <param name="filters">An IEnumerable collection of filters applied in addition to the feature source's filters.</param>
        /// <returns>A Collection containing the requested features.</returns>
        public Collection<Feature> GetFeaturesByIds(IEnumerable<string> ids, IEnumerable<string> returningColumnNames, IEnumerable<string> filters)
        {
            Collection<string> combinedFilterCollection = GetProcessingFilters(filters);
            Collection<Feature> returnFeatures = ApplyLinkColumnValues(returningColumnNames, cns => GetFeaturesByIds(ids, cns), combinedFilterCollection);
            return returnFeatures;
        }

        /// <summary>
        /// Returns the features with the ID values specified in the ids parameter.
        /// </summary>
        /// <param name="ids">A string Collection containing the IDs of the features to retrieve.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection containing the requested features.</returns>
        public Collection<Feature> GetFeaturesByIds(IEnumerable<string> ids, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckParameterIsNotNull(ids, "ids");

            Collection<string> originalColumnNames = SplitColumnNames(returningColumnNames);
            Collection<string> columnNamesInsideFeatuerSource = GetColumnNamesInsideFeatureSource(originalColumnNames);
            Collection<string> fieldNamesOutsideOfSource = GetColumnNamesOutsideFeatureSource(originalColumnNames);

            Collection<Feature> returnFeatures = GetFeaturesByIdsCore(ids, columnNamesInsideFeatuerSource);
            returnFeatures = RaiseCustomColumnFetchEvent(returnFeatures, fieldNamesOutsideOfSource);
            
            if (HasComplicateFields(returningColumnNames))
            {
                returnFeatures = ReplaceColumnValues(returnFeatures, returningColumnNames);
            }

            Collection<Feature> returnValues = new Collection<Feature>(returnFeatures);
            if (IsInTransaction && IsTransactionLive)
            {
                returnValues = CommitTransactionBufferOnFeatures(returnFeatures, transactionBuffer, ids);
            }

            returnValues = RaiseCustomColumnFetchEvent(returnValues, fieldNamesOutsideOfSource,true);
            
            if (Projection != null)
            {
                returnValues = ConvertToExternalProjection(returnValues);
            }

            RemoveEmptyAndExcludeFeatures(returnValues);
            return returnValues;
        }

        /// <summary>
        /// Returns the features with the ID values specified in the ids parameter.
        /// </summary>
        /// <param name="ids">A string Collection containing the IDs of the features to retrieve.</param>
        /// <param name="returningColumnNamesType">A ReturningColumnsType object defining whether to return no system values, all system values, or some</param>
        /// <returns>A Collection containing the requested features.</returns>
        public Collection<Feature> GetFeaturesByIds(IEnumerable<string> ids, ReturningColumnsType returningColumnNamesType)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckReturningColumnNamesTypeIsValid(returningColumnNamesType, "returningColumnNamesType");

            Collection<string> columnNamesCollection = GetReturningColumnNames(returningColumnNamesType);
            return GetFeaturesByIds(ids, columnNamesCollection);
        }


        /// <summary>
        /// Returns a bounding box object that indicates the boundaries of the feature with the ID value specified in the id parameter.
        /// </summary>
        /// <param name="id">The ID of the feature to retrieve.</param>
        /// <returns>A bounding box corresponding to the requested feature.</returns>
        public RectangleShape GetBoundingBoxById(string id)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(id, "id");

            RectangleShape boundingBox = GetBoundingBoxByIdCore(id);

            if (Projection != null && boundingBox != null) boundingBox = ConvertToExternalProjection(boundingBox);
            return boundingBox;
        }

        /// <summary>
        /// Returns a bounding box that covers the features with the specified ids.
        /// </summary>
        /// <param name="ids">A string Collection containing the Feature ids for which to find the combined rectangle shape.</param>
        /// <returns>A bounding box.</returns>
        public RectangleShape GetBoundingBoxByIds(IEnumerable<string> ids)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckIEnumerableIsEmptyOrNull(ids);

            RectangleShape boundingBox = null;
            RectangleShape boundingBoxById;
            foreach (string id in ids)
            {
                boundingBoxById = GetBoundingBoxById(id);
                if (boundingBox == null)
                {
                    boundingBox = boundingBoxById;
                }
                else
                {
                    boundingBox.ExpandToInclude(boundingBoxById);
                }
            }
            return boundingBox;
        }

        /// <summary>
        /// Returns the bounding boxes of the features with the specified ids.
        /// </summary>
        /// <param name="ids">A Collection containing the Feature ids for which to find the bounding boxes.</param>
        /// <returns>A Collection containing bounding boxes for each feature specified by the ids parameter.</returns>
        public Collection<RectangleShape> GetBoundingBoxesByIds(IEnumerable<string> ids)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(ids, "ids");

            Collection<RectangleShape> returnValue = new Collection<RectangleShape>();
            RectangleShape boundingBoxById = null;
            foreach (string id in ids)
            {
                boundingBoxById = GetBoundingBoxById(id);
                returnValue.Add(boundingBoxById);
            }
            return returnValue;
        }

        /// <summary>
        /// Main implementation method for the GetBoundingBoxById public method.
        /// </summary>
        /// <param name="id">The ID of the feature to retrieve.</param>
        /// <returns>A bounding box corresponding to the requested feature.</returns>
        protected virtual RectangleShape GetBoundingBoxByIdCore(string id)
        {
            Collection<Feature> list = GetFeaturesByIdsCore(new string[] { id }, new List<string>());
            RectangleShape returnValue = null;
            if (list.Count > 0)
            {
                returnValue = list[0].GetBoundingBox();
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the shape type of the first feature from all features.
        /// </summary>
        /// <returns>A WellKnownType value indicating the first feature type</returns>
        public WellKnownType GetFirstFeaturesWellKnownType()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            return GetFirstFeaturesWellKnownTypeCore();
        }

        /// <summary>
        /// Main implementation method for the GetFirstFeaturesWellKnownType, returns the shape type of the first feature.
        /// </summary>
        /// <returns>A WellKnownType value indicating the first feature type</returns>
        protected virtual WellKnownType GetFirstFeaturesWellKnownTypeCore()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            WellKnownType returnValue = WellKnownType.Invalid;
            Collection<Feature> features = GetAllFeatures(ReturningColumnsType.NoColumns);
            if (features.Count > 0)
            {
                returnValue = features[0].GetWellKnownType();
            }
            return returnValue;
        }

        /// <summary>
        /// Main implementation method for the GetFeaturesByIds public method which uses IEnumerable{string} and a returningColumnNames collection.
        /// </summary>
        /// <param name="ids">A string Collection containing the IDs of the features to retrieve.</param>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A Collection containing the requested features.</returns>
        protected virtual Collection<Feature> GetFeaturesByIdsCore(IEnumerable<string> ids, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(ids, "ids");
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");

            Collection<Feature> features = GetAllFeaturesCore(returningColumnNames);
            Dictionary<string, Feature> dictionary = GetFeaturesDictionaryFromCollecion(features);
            Collection<Feature> resultFeatures = new Collection<Feature>();
            foreach (string id in ids)
            {
                if (dictionary.ContainsKey(id))
                {
                    resultFeatures.Add(dictionary[id]);
                }
            }
            return resultFeatures;
        }

        /// <summary>
        /// Main implementation method to convert a rectangles object to the external projection.
        /// </summary>
        /// <param name="rectangles">A RectangleShape object to convert.</param>
        /// <returns>A collection for RectangleShape objects that contain external projections.</returns>
        protected Collection<RectangleShape> ConvertToExternalProjection(IEnumerable<RectangleShape> rectangles)
        {
            Validators.CheckParameterIsNotNull(rectangles, "rectangles");

            Collection<RectangleShape> returnValue = new Collection<RectangleShape>();
            RectangleShape shape = null;
            foreach (RectangleShape rectangle in rectangles)
            {
                shape = ConvertToExternalProjection(rectangle);
                returnValue.Add(shape);
            }
            return returnValue;
        }

        /// <summary>
        /// Main implementation method to convert a RectangleShape object defined by the internal projection.
        /// </summary>
        /// <param name="rectangles">A RectangleShape object to convert.</param>
        /// <returns>A Collection of RectangleShape obejcts.</returns>
        protected System.Collections.ObjectModel.Collection<RectangleShape> ConvertToInternalProjection(IEnumerable<RectangleShape> rectangles)
        {
            Validators.CheckParameterIsNotNull(rectangles, "rectangles");

            Collection<RectangleShape> returnValue = new Collection<RectangleShape>();
            RectangleShape shape = null;
            foreach (RectangleShape rectangle in rectangles)
            {
                shape = ConvertToInternalProjectionCall(rectangle);
                returnValue.Add(shape);
            }
            return returnValue;
        }

        /// <summary>
        /// Main implementation method to convert a RectangleShape object to the external projection.
        /// </summary>
        /// <param name="rectangle">A RectangleShape object to convert.</param>
        /// <returns>A RectangleShape defined by the external projection.</returns>
        protected RectangleShape ConvertToExternalProjection(RectangleShape rectangle)
        {
            RectangleShape returnRectangle = rectangle;
            if (projection != null)
            {
                returnRectangle = projection.ConvertToExternalProjection(rectangle);
            }
            return returnRectangle;
        }

        /// <summary>
        /// Main implementation method to convert a RectangleShape object to the internal projection.
        /// </summary>
        /// <param name="rectangle">A RectangleShape object to convert.</param>
        /// <returns>A RectangleShape defined by the internal projection.</returns>
        protected virtual RectangleShape ConvertToInternalProjection(RectangleShape rectangle)
        {
            RectangleShape returnRectangle = rectangle;
            if (projection != null)
            {
                returnRectangle = projection.ConvertToInternalProjection(returnRectangle);
            }
            return returnRectangle;
        }

        internal RectangleShape ConvertToInternalProjectionCall(RectangleShape rectangle)
        {
            return ConvertToInternalProjection(rectangle);
        }

        /// <summary>
        /// Main implemantion method used to convert a BaseShape object to the internal projection.
        /// </summary>
        /// <param name="baseShape">A DalreNiaCore BaseShape shape to convert.</param>
        /// <returns>A BaseShape shape in the internal projection.</returns>
        protected BaseShape ConvertToInternalProjection(BaseShape baseShape)
        {
            BaseShape returnBaseShape = baseShape;
            if (projection != null)
            {
                returnBaseShape = projection.ConvertToInternalProjection(baseShape);
            }
            return returnBaseShape;
        }

        /// <summary>
        /// Main implementation method used to convert a collection of features to the external projection.
        /// </summary>
        /// <param name="features">An IEnumerable collection of Feature objects to convert.</param>
        /// <returns>A collection of Feature objects in the external projection.</returns>
        protected Collection<Feature> ConvertToExternalProjection(IEnumerable<Feature> features)
        {
            Validators.CheckParameterIsNotNull(features, "features");

            Collection<Feature> returnValue = new Collection<Feature>();
            foreach (Feature feature in features)
            {
                if (feature.GetWellKnownBinary().Length != 0)
                {
                    returnValue.Add(ConvertToExternalProjection(feature));
                }
                else
                {
                    returnValue.Add(feature);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Main implementation method used to convert a collection of features to the internal projection.
        /// </summary>
        /// <param name="features">An IEnumerable collection of Feature objects to convert.</param>
        /// <returns>A collection of Feature objects in the internal projection.</returns>
        protected Collection<Feature> ConvertToInternalProjection(IEnumerable<Feature> features)
        {
            Validators.CheckParameterIsNotNull(features, "features");

            Collection<Feature> returnValue = new Collection<Feature>();
            foreach (Feature feature in features)
            {
                returnValue.Add(ConvertToInternalProjection(feature));
            }
            return returnValue;
        }

        /// <summary>
        /// Main implementation method used to convert a Feature to the external projection.
        /// </summary>
        /// <param name="feature">The Feature to be converted.</param>
        /// <returns>A Feature defined by the external projection</returns>
        protected Feature ConvertToExternalProjection(Feature feature)
        {
            Validators.CheckParameterIsNotNull(feature, "feature");

            Feature returnFeature = feature;
            if (projection != null)
            {
                try
                {
                    returnFeature = projection.ConvertToExternalProjection(feature);
                }
                catch
                {
                    if (!feature.IsValid() && feature.CanMakeValid)
                    {
                        feature = feature.MakeValid();
                        returnFeature = projection.ConvertToExternalProjection(feature);
                    }
                }
            }

            return returnFeature;
        }

        /// <summary>
        /// Main implementation method used to convert a Feature to the internal projection.
        /// </summary>
        /// <param name="feature">The Feature to be converted.</param>
        /// <returns>A Feature defined by the internal projection.</returns>
        protected Feature ConvertToInternalProjection(Feature feature)
        {
            if (projection != null)
            {
                projection.UpdateToInternalProjection(feature);
            }
            return feature;
        }

        /// <summary>
        /// Breaks a Collection of the the full collection of column names down to only those which are in the database.
        /// </summary>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A string Collection of the column names in the database.</returns>
        protected Collection<string> GetColumnNamesInsideFeatureSource(IEnumerable<string> returningColumnNames)
        {
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");

            Collection<string> columnNames = new Collection<string>();
            if (returningColumnNames.Count() > 0)
            {
                Collection<FeatureSourceColumn> columns = GetColumns();
                Dictionary<string, int> columnNamesDictionary = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);

                for (int i = 0; i < columns.Count; i++)
                {
                    string columnNameAlias = GetColumnNameAlias(columns[i].ColumnName, columnNamesDictionary.Keys);
                    columnNamesDictionary.Add(columnNameAlias, i);
                }

                foreach (string columnName in returningColumnNames)
                {
                    if (columnNamesDictionary.ContainsKey(columnName))
                    {
                        columnNames.Add(columnName);
                    }
                }

                //if we're calling something that has a link datasource, make sure that it returns the source required field
                LinkDataSource[] linkDataSources = GetEnabledLinkDataSources();
                Collection<string> requiredSourceColumnNames;
                if (linkDataSources.Length > 0)
                {
                    foreach (LinkDataSource linkDataSource in linkDataSources)
                    {
                        requiredSourceColumnNames = LinkDataSource.GetRequiredSourceColumnNames(linkDataSource.FeatureSourceLinkColumnName);

                        foreach (var columnName in requiredSourceColumnNames)
                        {
                            if (!columnNames.Contains(columnName) && columnNamesDictionary.ContainsKey(columnName))
                            {
                                columnNames.Add(columnName);
                            }
                        }
                    }
                }
            }
            return columnNames;
        }

        /// <summary>
        /// Breaks a Collection of the the full collection of returning column names down to only those which are not in the database.
        /// </summary>
        /// <param name="returningColumnNames">An IEnumerable collection of column names to return with the record.</param>
        /// <returns>A string Collection of the column names that are not in the database.</returns>
        protected Collection<string> GetColumnNamesOutsideFeatureSource(IEnumerable<string> returningColumnNames)
        {
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");

            Collection<string> columnNames = new Collection<string>();
            Dictionary<string, int> columnNamesDictionary = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);

            if (returningColumnNames.Count() > 0)
            {
                Collection<FeatureSourceColumn> columns = GetColumns();

                for (int i = 0; i < columns.Count; i++)
                {
                    string columnNameAlias = GetColumnNameAlias(columns[i].ColumnName, columnNamesDictionary.Keys);
                    columnNamesDictionary.Add(columnNameAlias, i);
                }

                foreach (string columnName in returningColumnNames)
                {
                    if (!columnNamesDictionary.ContainsKey(columnName))
                    {
                        columnNames.Add(columnName);
                    }
                }

                //if we've returned features for columns that don't exist in the database, then we should go to the link sources to find them.
                //append the required source columns as returning columns so it can query the datasource.
                LinkDataSource[] linkDataSources = GetEnabledLinkDataSources();
                Collection<string> requiredSourceColumnNames;
                Collection<string> requiredRightColumnNames;
                string ret;

                if (columnNames.Count > 0 && linkDataSources.Length > 0)
                {
                    foreach (LinkDataSource linkDataSource in linkDataSources)
                    {
                        requiredSourceColumnNames = LinkDataSource.GetRequiredSourceColumnNames(linkDataSource.DataSourceLinkColumnName);
                        requiredRightColumnNames = LinkDataSource.GetRequiredSourceColumnNames(linkDataSource.FeatureSourceLinkColumnName);

                        foreach (var columnName in requiredSourceColumnNames)
                        {
                            ret = columnName;
                            if (!columnNames.Contains(ret))
                            {
                                columnNames.Add(ret);
                            }
                        }

                        foreach (var columnName in requiredRightColumnNames)
                        {
                            ret = columnName;
                            if (!columnNames.Contains(ret) && !columnNamesDictionary.ContainsKey(ret))
                            {
                                columnNames.Add(ret);
                            }
                        }
                    }
                }
            }
            return columnNames;
        }

        /// <summary>
        /// Converts a MultiFieldName (e.g. [State]-[Code]-[Name]) into the names of the fields it contains.
        /// </summary>
        /// <param name="returningColumnNames">A MultiFieldName.</param>
        /// <returns>The collection of column names derived from an IEnumerable collection.</returns>
        protected static Collection<string> SplitColumnNames(IEnumerable<string> returningColumnNames)
        {
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");

            Collection<string> newColumnNames = new Collection<string>();

            foreach (string multiFieldName in returningColumnNames)
            {
                if (multiFieldName.IndexOf('[') == -1)
                {
                    string fieldNameAlias = GetColumnNameAlias(multiFieldName, newColumnNames);
                    newColumnNames.Add(fieldNameAlias);
                }
                else
                {
                    //Multifield 
                    Collection<string> subFieldNames = SplitMultiFieldName(multiFieldName);
                    foreach (string subFieldName in subFieldNames)
                    {
                        string columnName = subFieldName.Trim(new char[] { '[', ']' });
                        string columnNameAlias = GetColumnNameAlias(columnName, newColumnNames);
                        newColumnNames.Add(columnNameAlias);
                    }
                }
            }

            return newColumnNames;
        }

        internal static Collection<string> SplitColumnNamesCall(IEnumerable<string> returningColumnNames)
        {
            return SplitColumnNames(returningColumnNames);
        }

        /// <summary>
        /// Combines multiple original feature fields into a single field value for each multi-field name.
        /// </summary>
        /// <param name="columnValues">A Collection of values containing the fields to combine.</param>
        /// <param name="originalColumnNames">A Collection of column names in which to return records.</param>
        /// <returns>A generic dictionary containing the combined feature fields.</returns>
        protected static Dictionary<string, string> CombineFieldValues(Dictionary<string, string> columnValues, IEnumerable<string> originalColumnNames)
        {
            Validators.CheckParameterIsNotNull(columnValues, "columnValues");
            Validators.CheckParameterIsNotNull(originalColumnNames, "originalColumnNames");

            Dictionary<string, string> newColumnValues = new Dictionary<string, string>();

            foreach (string multiFieldName in originalColumnNames)
            {
                if (multiFieldName.IndexOf('[') == -1 && columnValues.ContainsKey(multiFieldName))
                {
                    newColumnValues[multiFieldName] = columnValues[multiFieldName];
                }
                else
                {
                    //Multi-field 
                    Collection<string> subFieldNames = SplitMultiFieldNameIncludeBlacket(multiFieldName);
                    if (subFieldNames.Count == 0) continue;

                    string newColumnValue = multiFieldName;
                    foreach (string subFieldName in subFieldNames)
                    {
                        string columnName = subFieldName.Trim(new char[] { '[', ']' });
                        if (columnValues.ContainsKey(columnName))
                        {
                            newColumnValue = newColumnValue.Replace(subFieldName, columnValues[columnName].Trim());
                        }
                    }
                    newColumnValues[multiFieldName] = newColumnValue.Trim();
                }
            }

            return newColumnValues;
        }

        /// <summary>
        /// Replaces the feature's column values with the combined column values of the given column names. 
        /// </summary>
        /// <param name="orginalFeatures">A Collection of features to transform.</param>
        /// <param name="originalColumnNames">A Collection of column names in which to return records.</param>
        /// <returns>A Collection of features containing the combined column values.</returns>
        internal static Collection<Feature> ReplaceColumnValues(Collection<Feature> orginalFeatures, IEnumerable<string> originalColumnNames)
        {
            Collection<Feature> resultValue = new Collection<Feature>();
            for (int i = 0; i < orginalFeatures.Count; i++)
            {
                Feature feature = orginalFeatures[i];
                resultValue.Add(new Feature(feature.GetWellKnownBinary(), feature.Id, CombineFieldValues(feature.ColumnValues, originalColumnNames)));
            }
            return resultValue;
        }

        /// <summary>
        /// Utility function to get the index of the greatest value double in the collection.
        /// </summary>
        /// <param name="doubles">A List of double values from which to get the one with the highest value.</param>
        /// <returns>The index of the greatest double in the collection.</returns>
        private static int GetMaxNumberIndex(List<double> doubles)
        {
            int returnIndex = 0;
            double maxValue = doubles[0];
            for (int i = 1; i < doubles.Count; i++)
            {
                if (maxValue < doubles[i])
                {
                    returnIndex = i;
                    maxValue = doubles[i];
                }
            }
            return returnIndex;
        }

        internal static bool HasComplicateFields(IEnumerable<string> originalComlumnNames)
        {
            foreach (var columnName in originalComlumnNames)
            {
                if (columnName.IndexOf('[') != -1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Utility function for getting the field names from a multifield name string.
        /// </summary>
        /// <param name="multiFieldName">A multi-field name (e.g., [Col1]-[Col2]-3) OR a single-field name (e.g., Col3)</param>
        /// <returns>Each individual sub-field name that makes up a multi-field name.</returns>
        private static Collection<string> SplitMultiFieldName(string multiFieldName)
        {
            Collection<string> subFields = new Collection<string>();

            int firstPos = 0;
            while (true)
            {
                int thisPos = firstPos = multiFieldName.IndexOf('[', firstPos);
                if (firstPos == -1)
                {
                    //If no '[', then no more multi-field parts
                    break;
                }
                else
                {
                    int nextPos = firstPos = multiFieldName.IndexOf(']', firstPos);
                    if (firstPos == -1)
                    {
                        //A [ with no closing ] is considered an error.
                        throw new NotSupportedException(ExceptionDescription.MultiFieldNamesNotSupportedError);
                    }

                    //The field name is between thisPos and nextPos
                    //Add one to start and subtract one from the length to account for the [] characters.
                    string subField = multiFieldName.Substring(thisPos + 1, nextPos - thisPos - 1);

                    subFields.Add(subField);
                }
            }

            return subFields;
        }

        /// <summary>
        /// Utility function for getting the field names plus brackets from a multifield name string.
        /// </summary>
        /// <param name="multiFieldName">A multi-field name (e.g., [Col1]-[Col2]-3), OR a single-field name (e.g., Col3).</param>
        /// <returns>Each individual sub-field name that makes up a multi-field name, with the brackets included.</returns>
        private static Collection<string> SplitMultiFieldNameIncludeBlacket(string multiFieldName)
        {
            Collection<string> subFields = new Collection<string>();

            int firstPos = 0;
            while (true)
            {
                int thisPos = firstPos = multiFieldName.IndexOf('[', firstPos);
                if (firstPos == -1)
                {
                    //If no '[', then no more multi-field parts
                    break;
                }
                else
                {
                    int nextPos = firstPos = multiFieldName.IndexOf(']', firstPos);
                    if (firstPos == -1)
                    {
                        //A [ with no closing ] is considered an error.
                        throw new NotSupportedException(ExceptionDescription.MultiFieldNamesNotSupportedError);
                    }

                    //The field name including the [] characters is between thisPos and nextPos
                    string subField = multiFieldName.Substring(thisPos, nextPos - thisPos + 1);

                    subFields.Add(subField);
                }
            }

            return subFields;
        }

        /// <summary>
        /// Utility function used to determine the kind of columns require to be returned with the feature.
        /// </summary>
        /// <param name="returningColumnNamesType">A ReturningColumnsType object defining whether to return no system values, all system values, or some</param>
        /// <returns>A Collection of column names.</returns>
        protected Collection<string> GetReturningColumnNames(ReturningColumnsType returningColumnNamesType)
        {
            Collection<string> columnNamesCollection = new Collection<string>();
            switch (returningColumnNamesType)
            {
                case ReturningColumnsType.NoColumns:
                    break;
                case ReturningColumnsType.AllColumns:
                    Collection<FeatureSourceColumn> columns = GetColumns();
                    foreach (FeatureSourceColumn column in columns)
                    {
                        string columnNameAlias = GetColumnNameAlias(column.ColumnName, columnNamesCollection);
                        columnNamesCollection.Add(columnNameAlias);
                    }

                    LinkDataSource[] linkDataSources = GetEnabledLinkDataSources();
                    if (linkDataSources.Length > 0)
                    {
                        foreach (var newColumnName in linkDataSources.SelectMany(l => l.GetColumnNames()))
                        {
                            if (!columnNamesCollection.Any(c => c.Equals(newColumnName, StringComparison.OrdinalIgnoreCase)))
                            {
                                columnNamesCollection.Add(newColumnName);
                            }
                        }
                    }

                    break;
            }
            return columnNamesCollection;
        }

        internal void RemoveEmptyAndExcludeFeatures(Collection<Feature> sourceFeatures)
        {
            Collection<int> indexesToRemove = new Collection<int>();
            for (int i = 0; i < sourceFeatures.Count; i++)
            {
                if (sourceFeatures[i] == null
                    || sourceFeatures[i].GetWellKnownBinary() == null
                    || sourceFeatures[i].GetWellKnownBinary().Length == 0
                    || featureIdsToExclude.Contains(sourceFeatures[i].Id))
                {
                    indexesToRemove.Add(i);
                }
            }

            //Remove from the end otherwise
            //the indexes to remove will be off after you remove an item since the indexes are in an array.
            for (int i = indexesToRemove.Count - 1; i >= 0; i--)
            {
                sourceFeatures.RemoveAt(indexesToRemove[i]);
            }
        }

        /// <summary>
        /// Applies the transaction buffer to the features and returns those with the requested ids.
        /// </summary>
        /// <param name="features">The full collection of features.</param>
        /// <param name="transactionBuffer">A TransactionBuffer with the added, deleted and updated features.</param>
        /// <param name="returningIds">An IEnumerable collection of the ids of the features to return.</param>
        /// <returns>A Collection of filtered features.</returns>
        private static Collection<Feature> CommitTransactionBufferOnFeatures(Collection<Feature> features, TransactionBuffer transactionBuffer, IEnumerable<string> returningIds)
        {
            Collection<Feature> returnValues = new Collection<Feature>();
            if (transactionBuffer != null)
            {
                Dictionary<string, Feature> dictionary = GetFeaturesDictionaryFromCollecion(features);
                Dictionary<string, Feature> transactionDictionary = CommitTransactionBufferOnFeatures(dictionary, transactionBuffer);
                foreach (string id in returningIds)
                {
                    if (transactionDictionary.ContainsKey(id))
                    {
                        returnValues.Add(transactionDictionary[id]);
                    }
                }
            }
            return returnValues;
        }

        /// <summary>
        /// Applies the added, deleted and updated features of the transaction buffer to a dictionary of features.
        /// </summary>
        /// <param name="features">The full collection of features.</param>
        /// <param name="transactionBuffer">A TransactionBuffer with the added, deleted and updated features.</param>
        /// <returns>A dictionary of the resulting features.</returns>
        private static Dictionary<string, Feature> CommitTransactionBufferOnFeatures(Dictionary<string, Feature> features, TransactionBuffer transactionBuffer)
        {
            Dictionary<string, Feature> returnValues = new Dictionary<string, Feature>(features);

            string id;

            //Add Buffer  
            foreach (string tempId in transactionBuffer.AddBuffer.Keys)
            {
                id = tempId;
                if (!returnValues.ContainsKey(id))
                {
                    returnValues.Add(id, transactionBuffer.AddBuffer[id]);
                }
            }

            //Delete Buffer
            foreach (string tempId in transactionBuffer.DeleteBuffer)
            {
                id = tempId;
                if (returnValues.ContainsKey(id))
                {
                    returnValues.Remove(id);
                }
            }

            //Edit Buffer
            foreach (string tempId in transactionBuffer.EditBuffer.Keys)
            {
                id = tempId;
                if (returnValues.ContainsKey(id))
                {
                    returnValues[id] = transactionBuffer.EditBuffer[id];
                }
            }
            return returnValues;
        }

        private static Dictionary<string, Feature> GetFeaturesDictionaryFromCollecion(Collection<Feature> features)
        {
            Dictionary<string, Feature> returnDictionaryValue = new Dictionary<string, Feature>(features.Count);
            foreach (Feature feature in features)
            {
                returnDictionaryValue[feature.Id] = feature;
            }
            return returnDictionaryValue;
        }

        private static Collection<Feature> GetFeaturesCollectionFromDictionary(Dictionary<string, Feature> features)
        {
            Collection<Feature> values = new Collection<Feature>();
            foreach (Feature feature in features.Values)
            {
                values.Add(feature);
            }
            return values;
        }

        private static object SerializeCloneDeep(object instance)
        {
            MemoryStream memoryStream = new MemoryStream();
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            binaryFormatter.Serialize(memoryStream, instance);
            memoryStream.Seek(0, SeekOrigin.Begin);

            return binaryFormatter.Deserialize(memoryStream);
        }

        /// <summary>
        /// Raises the DrawingProgressChanged event.
        /// </summary>
        /// <param name="e">DrawingProgressChangedEventArgs object with information about the event such as the drawn feature.</param>
        protected virtual void OnDrawingProgressChanged(DrawingProgressChangedEventArgs e)
        {
            progressDrawingRaisedCount++;

            bool isForceCancel = false;
            if (e.UserState != null && e.UserState.Equals("FORCECANCEL"))
            {
                isForceCancel = true;
            }

            if (progressDrawingRaisedCount == progressDrawingRaisingFrenquency || isForceCancel)
            {
                progressDrawingRaisedCount = 0;
                if (DrawingProgressChanged != null)
                {
                    DrawingProgressChanged(this, e);
                }
            }
        }




        internal Collection<string> GetColumnNamesOutsideFeatureSourceCall(IEnumerable<string> returningColumnNames)
        {
            return GetColumnNamesOutsideFeatureSource(returningColumnNames);
        }

        internal Collection<Feature> ApplyLinkColumnValues(IEnumerable<string> returningColumnNames, Func<IEnumerable<string>, Collection<Feature>> getFeatures, IEnumerable<string> filters = null)
        {
            returningColumnNames = GetReturningColumnNamesForLink(returningColumnNames);

            var returnValues = new Collection<Feature>();
            var columnNamesInsideSource = returningColumnNames.Where(n => !n.Contains(".")).ToArray();
            if (getFeatures != null)
            {
                returnValues = getFeatures(columnNamesInsideSource);
            }

            if (returnValues.Count > 0)
            {
                returnValues = ApplyLinkColumnValues(returnValues, returningColumnNames, filters, returningColumnNames);
            }

            return returnValues;
        }

        internal Collection<Feature> ApplyLinkColumnValues(IEnumerable<Feature> features, IEnumerable<string> returningColumnNames, IEnumerable<string> filters, IEnumerable<string> includeColumnNames)
        {
            if (includeColumnNames.All(cn => !cn.Contains("."))) return new Collection<Feature>(features.ToList());

            var returnValues = ApplyFiltersCore(features, returningColumnNames, filters);

            if (includeColumnNames.Count() > 0)
            {
                var columnNameArray = includeColumnNames.ToArray();
                returnValues.AsParallel().ForEach(f =>
                {
                    var columnsRemoved = new List<string>(f.LinkColumnValues.Where(item => !includeColumnNames.Contains(item.Key, StringComparer.OrdinalIgnoreCase)).Select(item => item.Key));

                    foreach (var columnName in columnsRemoved)
                    {
                        if (f.LinkColumnValues.ContainsKey(columnName))
                        {
                            f.LinkColumnValues.Remove(columnName);
                        }
                    }
                });

            }

            if (returningColumnNames.Any(s => s.Contains(".")))
            {
                returnValues = new Collection<Feature>(returnValues.Where(f => f.LinkColumnValues.Where(l => l.Key.Contains(".")).Count() > 0).ToList());
            }

            return returnValues;
        }

        internal Collection<string> GetReturningColumnNamesForLink(IEnumerable<string> returningColumnNames)
        {
            //Add the required link columns to the returning column names.
            var requiredLinkColumnNames = LinkSourceHelper.GetRequiredLinkColumnNames(this);

            returningColumnNames = returningColumnNames.Where(c => !requiredLinkColumnNames.Contains(c.ToUpperInvariant())).Concat(requiredLinkColumnNames).Distinct();
            return new Collection<string>(returningColumnNames.ToList());
        }

        internal IEnumerable<LinkSource> GetFlatLinkSources()
        {
            return GetChildren(LinkSources);
        }

        private static IEnumerable<LinkSource> GetChildren(IEnumerable<LinkSource> linkSources)
        {
            return linkSources.Concat(linkSources.SelectMany(i => GetChildren(i.LinkSources)));
        }

        private Collection<string> GetProcessingFilters(IEnumerable<string> filters)
        {
            Collection<string> results = new Collection<string>();

            //Add the filter assigned from layer
            string currentFilter;
            foreach (string tempFilter in Filters)
            {
                currentFilter = tempFilter;
                if (!results.Contains(currentFilter, StringComparer.OrdinalIgnoreCase))
                {
                    results.Add(currentFilter);
                }
            }

            //Then add the filters from overlay.
            if (filters != null)
            {
                foreach (string tempFilter in filters)
                {
                    currentFilter = tempFilter;
                    if (!results.Contains(currentFilter, StringComparer.OrdinalIgnoreCase))
                    {
                        results.Add(currentFilter);
                    }
                }
            }
            return results;
        }

        internal static string GetColumnNameAlias(string columnName, ICollection<string> columnNames)
        {
            return GetColumnNameAlias(columnName, columnNames, 2);
        }

        private static string GetColumnNameAlias(string columnName, ICollection<string> columnNames, int alias)
        {
            string newTempColumnName = columnName;
            if (columnNames.Contains(newTempColumnName))
            {
                string strAlias = alias.ToString();

                if (newTempColumnName.EndsWith(strAlias))
                {
                    int s = int.Parse(newTempColumnName.Substring(newTempColumnName.Length - 1, 1));
                    s++;
                    newTempColumnName = newTempColumnName.Substring(0, newTempColumnName.Length - 1) + s.ToString();
                    alias++;
                }
                else
                {
                    newTempColumnName += strAlias;
                }

                newTempColumnName = GetColumnNameAlias(newTempColumnName, columnNames, alias);
            }
            return newTempColumnName;
        }

        [OnGeoserializing]
        private void OnGeoserializing()
        {
            OnSerializing(new StreamingContext());
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(memoryStream, linkSources);
                linkSourcesString = Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        [OnGeodeserialized]
        private void OnGeodeserialized()
        {
            OnDeserialized(new StreamingContext());
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString();
            }

            if (linkDataSources == null) linkDataSources = new Collection<LinkDataSource>();
            if (linkSources == null) linkSources = new Collection<LinkSource>();

            if (!string.IsNullOrEmpty(linkSourcesString))
            {
                var bytes = Convert.FromBase64String(linkSourcesString);
                var formatter = new BinaryFormatter();
                using (var ms = new MemoryStream(bytes))
                {
                    ms.Seek(0, SeekOrigin.Begin);
                    var obj = formatter.Deserialize(ms);
                    var newSources = obj as Collection<LinkSource>;
                    if (newSources != null)
                    {
                        this.linkSources = newSources;
                    }
                }
            }
        }
    }
}
