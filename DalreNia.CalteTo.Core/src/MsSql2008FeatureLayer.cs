using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a feature layer in an MsSql 2008 table.
    /// </summary>
    [Serializable]
    public class MsSql2008FeatureLayer : FeatureLayer
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the MsSql2008FeatureLayer class.
        /// </summary>
        public MsSql2008FeatureLayer()
            : this(string.Empty, string.Empty, string.Empty, -1, DatabaseConnectionMode.Default)
        { }

        /// <summary>
        /// Initializes a new instance of the MsSql2008FeatureLayer class.
        /// </summary>
        /// <param name="connectionString">The connection string of the database.</param>
        /// <param name="tableName">The name of the table.</param>
        /// <param name="featureIdColumn">The featureID column name of the database.</param>
        public MsSql2008FeatureLayer(string connectionString, string tableName, string featureIdColumn)
            : this(connectionString, tableName, featureIdColumn, -1, DatabaseConnectionMode.Default)
        { }

        /// <summary>
        /// Initializes a new instance of the MsSql2008FeatureLayer class.
        /// </summary>
        /// <param name="connectionString">The connection string of the database.</param>
        /// <param name="tableName">The name of the table.</param>
        /// <param name="featureIdColumn">The featureID column name of the database.</param>
        /// <param name="databaseConnectionMode">The connection mode of the database.</param>
        public MsSql2008FeatureLayer(string connectionString, string tableName, string featureIdColumn, DatabaseConnectionMode databaseConnectionMode)
            : this(connectionString, tableName, featureIdColumn, -1, databaseConnectionMode)
        { }

        /// <summary>
        /// Initializes a new instance of the MsSql2008FeatureLayer class.
        /// </summary>
        /// <param name="connectionString">The connection string of the database.</param>
        /// <param name="tableName">The name of the table.</param>
        /// <param name="featureIdColumn">The featureID column name of the database.</param>
        /// <param name="srid">The Srid.</param>
        public MsSql2008FeatureLayer(string connectionString, string tableName, string featureIdColumn, int srid)
            : this(connectionString, tableName, featureIdColumn, srid, DatabaseConnectionMode.Default)
        { }

        /// <summary>
        /// Initializes a new instance of the MsSql2008FeatureLayer class.
        /// </summary>
        /// <param name="connectionString">The connection string of the database.</param>
        /// <param name="tableName">The name of the table.</param>
        /// <param name="featureIdColumn">The featureID column name of the database.</param>
        /// <param name="srid">The Srid.</param>
        /// <param name="databaseConnectionMode">The connection mode of the database.</param>
        public MsSql2008FeatureLayer(string connectionString, string tableName, string featureIdColumn, int srid, DatabaseConnectionMode databaseConnectionMode)
        {
            // Every property and method below casts FeatureSource to MsSql2008FeatureSource, so
            // the source set here must never be replaced with another kind, or those casts throw
            // InvalidCastException. An srid of -1 is the default passed by the constructors that
            // take no srid.
            FeatureSource = new MsSql2008FeatureSource(connectionString, tableName, featureIdColumn, srid, databaseConnectionMode);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the Command Timeout, Time in seconds before the command should fail.
        /// </summary>
        public int CommandTimeout
        {
            // The getter and setter only forward to the feature source; the layer itself stores no
            // timeout value.
            get { return ((MsSql2008FeatureSource)FeatureSource).CommandTimeout; }
            set { ((MsSql2008FeatureSource)FeatureSource).CommandTimeout = value; }
        }

        /// <summary>
        /// Gets or sets the connection mode of the database.
        /// </summary>
        public DatabaseConnectionMode DatabaseConnectionMode
        {
            // The connection mode is kept on the feature source, so reading it back returns
            // whatever the source holds, including changes made on the source directly.
            get { return ((MsSql2008FeatureSource)FeatureSource).DatabaseConnectionMode; }
            set { ((MsSql2008FeatureSource)FeatureSource).DatabaseConnectionMode = value; }
        }

        /// <summary>
        /// Gets or sets the connectionString of the database.
        /// </summary>
        public string ConnectionString
        {
            // Forwarded to the feature source; the parameterless constructor leaves this as an
            // empty string until it is set here.
            get { return ((MsSql2008FeatureSource)FeatureSource).ConnectionString; }
            set { ((MsSql2008FeatureSource)FeatureSource).ConnectionString = value; }
        }

        /// <summary>
        /// Gets or sets the tableName of the DB.
        /// </summary>
        public string TableName
        {
            // Forwarded to the feature source; the parameterless constructor leaves the table name
            // empty.
            get { return ((MsSql2008FeatureSource)FeatureSource).TableName; }
            set { ((MsSql2008FeatureSource)FeatureSource).TableName = value; }
        }

        /// <summary>
        /// Gets or sets the where clause to use in an SQL 'where' statement when queding for features.
        /// The where clause will be appended to the database query functions when querying for features.
        /// If you make use of the full set of keywords of a valid SQL where clause, the underlying RDBMS will also be responsible for the security and validity of the where clause.
        /// </summary>
        public string WhereClause
        {
            // The text is handed unchanged to the feature source, which appends it to its queries.
            get { return ((MsSql2008FeatureSource)FeatureSource).WhereClause; }
            set { ((MsSql2008FeatureSource)FeatureSource).WhereClause = value; }
        }

        /// <summary>
        /// Gets a value indicating whether P:DalreNia.CalteTo.Core.FeatureLayer.BoundingBox will be set and whether it can be retrieved.
        /// </summary>
        /// <value>
        /// This value is 'true' if P:DalreNia.CalteTo.Core.FeatureLayer.BoundingBox will be set; otherwise 'false'.
        /// </value>
        public override bool HasBoundingBox
        {
            // Always true for this layer, whatever the table holds.
            get { return true; }
        }

        /// <summary>
        /// Gets or sets the Srid integer value of the local coordinate system used by the service.
        /// </summary>
        public int Srid
        {
            // Forwarded to the feature source; -1 is the value set by the constructors that take
            // no srid.
            get { return ((MsSql2008FeatureSource)FeatureSource).Srid; }
            set { ((MsSql2008FeatureSource)FeatureSource).Srid = value; }
        }

        /// <summary>
        /// Gets or sets the name of the feature ID column.
        /// </summary>
        public string FeatureIdColumn
        {
            // Forwarded to the feature source; the parameterless constructor leaves the column
            // name empty.
            get { return ((MsSql2008FeatureSource)FeatureSource).FeatureIdColumn; }
            set { ((MsSql2008FeatureSource)FeatureSource).FeatureIdColumn = value; }
        }

        /// <summary>
        /// Gets or sets the custom geometry column name.
        /// </summary>
        public string CustomGeometryColumnName
        {
            // Forwarded to the feature source with no check on the name.
            get { return ((MsSql2008FeatureSource)FeatureSource).CustomGeometryColumnName; }
            set { ((MsSql2008FeatureSource)FeatureSource).CustomGeometryColumnName = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Validates the feature layer to ensure the layer is valid. 
        /// Because there can be many different reasons for a feature to be invalid we use a dictionary to collate the features and the reasons for their being invalid.
        /// </summary>
        /// <returns>A dictionary with the feature IDs of invalid features as the keys and a string description of the problem for each invalid feature.  This method will return an empty dictionary if all the features are valid.</returns>
        public Dictionary<string, string> Validate()
        {
            // Returns whatever dictionary the feature source builds; the layer adds no checks of
            // its own.
            return ((MsSql2008FeatureSource)FeatureSource).Validate();
        }

        /// <summary>
        /// Builds an index for the feature source to improve performance.
        /// </summary>
        /// <param name="buildIndexMode">The requested impact on the database.</param>
        public void BuildIndex(BuildIndexMode buildIndexMode)
        {
            ((MsSql2008FeatureSource)FeatureSource).BuildIndex(buildIndexMode);
        }

        /// <summary>
        /// Makes all geometries in the table valid.
        /// </summary>
        public void MakeAllGeometriesValid()
        {
            ((MsSql2008FeatureSource)FeatureSource).MakeAllGeometriesValid();
        }

        /// <summary>
        /// Gets the geometry type of the first feature returned by its WKB identifier.
        /// </summary>
        /// <returns>A WellKnownType.</returns>
        public WellKnownType GetFirstGeometryType()
        {
            // Forwarded to the feature source, which picks the feature and reads its type.
            return ((MsSql2008FeatureSource)FeatureSource).GetFirstGeometryType();
        }

        /// <summary>
        /// Executes a SQL conmand that does not return any rows.
        /// </summary>
        /// <param name="sqlStatement">The SQL command to be executed.</param>
        /// <returns>The number of rows affected.</returns>
        public int ExecuteNonQuery(string sqlStatement)
        {
            // Null or empty text is rejected here, before the open check, so that error is
            // reported even when the source is closed.
            Validators.CheckParameterIsNotNullOrEmpty(sqlStatement, "sqlStatement");
            // The statement runs only against an open feature source; a closed one fails here
            // before any SQL is sent.
            Validators.CheckFeatureSourceIsOpen(FeatureSource.IsOpen);
            return ((MsSql2008FeatureSource)FeatureSource).ExecuteNonQuery(sqlStatement);
        }

        /// <summary>
        /// Creates an spatially enabled table with the specified name.
        /// </summary>
        /// <param name="connectionString">The connection string of the database.</param>
        /// <param name="tableName">The name of the table to create.</param>
        /// <param name="spatialDataType">The type of the spatial data to be stored in the table.</param>
        public static void CreateTable(string connectionString, string tableName, SpatialDataType spatialDataType)
        {
            // An empty column array means the table is created with no attribute columns, and an
            // existing table is not overwritten.
            CreateTable(connectionString, tableName, spatialDataType, new FeatureSourceColumn[0], OverwriteMode.DoNotOverwrite);
        }

        /// <summary>
        /// Creates an spatially enabled table with the specified name and columns.
        /// </summary>
        /// <param name="connectionString">The connection string of the database.</param>
        /// <param name="tableName">The name of the table to create.</param>
        /// <param name="spatialDataType">The type of the spatial data to be stored in the table.</param>
        /// <param name="columns">The columns which the table will include.</param>
        public static void CreateTable(string connectionString, string tableName, SpatialDataType spatialDataType, IEnumerable<FeatureSourceColumn> columns)
        {
            // Defaults to DoNotOverwrite, so an existing table with this name is kept.
            CreateTable(connectionString, tableName, spatialDataType, columns, OverwriteMode.DoNotOverwrite);
        }

        /// <summary>
        /// Creates an spatially enabled table with the specified name and columns.
        /// </summary>
        /// <param name="connectionString">The connection string of the database.</param>
        /// <param name="tableName">The name of the table to create.</param>
        /// <param name="spatialDataType">The type of the spatial data to be stored in the table.</param>
        /// <param name="columns">The columns which the table will include.</param>
        /// <param name="overwriteMode">The overwrite mode of the table.</param>
        public static void CreateTable(string connectionString, string tableName, SpatialDataType spatialDataType, IEnumerable<FeatureSourceColumn> columns, OverwriteMode overwriteMode)
        {
            // Static, so it needs no layer instance; it works only from the arguments given.
            MsSql2008FeatureSource.CreateTable(connectionString, tableName, spatialDataType, columns, overwriteMode);
        }

        #endregion
    }
}
