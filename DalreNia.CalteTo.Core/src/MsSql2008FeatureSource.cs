using System;
using System.Data;
using System.Collections.ObjectModel;
using System.Text;
using System.Data.SqlClient;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a feature source get data from the Microsoft Sql Server database(Microsoft Sql Server 2008).
    /// </summary>
    /// <example>
    /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="MsSql2008FeatureSource" lang="C#" title="C# MsSql2008FeatureSource Sample" />
    /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="MsSql2008FeatureSource" lang="VisualBasic" title="VisualBasic MsSql2008FeatureSource Sample" />
    /// </example>
    [Serializable]
    public class MsSql2008FeatureSource : FeatureSource
    {
        #region Fields

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "This code is reserved for debugging and for future use.")]
        [NonSerialized]
        private static string querySRIDStatement = "select Top 1 {0}.STSrid from [{1}]";

        [Obfuscation(Exclude = true)]
        private int commandTimeout;

        [Obfuscation(Exclude = true)]
        private string connectionString;

        [Obfuscation(Exclude = true)]
        private string featureIdColumn;

        [NonSerialized]
        private MsSql2008IndexStatus indexStatus;

        [Obfuscation(Exclude = true)]
        private SpatialDataType spatialDataType;

        [Obfuscation(Exclude = true)]
        private int srid;

        [Obfuscation(Exclude = true)]
        private string tableName;

        [Obfuscation(Exclude = true)]
        private string customGeometryColumnName;

        [Obfuscation(Exclude = true)]
        private string whereClause;

        [NonSerialized]
        private SqlConnection connection;

        [Obfuscation(Exclude = true)]
        private bool spatialDataTypeRetrived;

        [Obfuscation(Exclude = true)]
        private int recordCount;

        [Obfuscation(Exclude = true)]
        private DatabaseConnectionMode databaseConnectionMode;

        [Obfuscation(Exclude = true)]
        private bool boundingBoxChanged;

        [Obfuscation(Exclude = true)]
        private RectangleShape currentBoundingBox;

        #endregion

        #region Enums

        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily", Justification = "The indexStatus field isn't initialized to unknown, we can have the condition at CheckIndexExist() comparing to unknown instead to nohit enum.")]
        private enum MsSql2008IndexStatus : int
        {
            Unknown = 0,
            HasIndex = 1,
            NoIndex = 2
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the MsSql2008FeatureSource class.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "MsSql2008FeatureSource is sealed so this method won't be overridden.")]
        public MsSql2008FeatureSource()
            : this(string.Empty, string.Empty, string.Empty, -1, DatabaseConnectionMode.Default)
        { }

        /// <overloads>
        /// Initializes a new instance of the <see cref="MsSql2008FeatureSource"/> class.
        /// </overloads>
        /// <summary>
        /// Initialize an instance of the <see cref="MsSql2008FeatureSource"/> with a specified connection string, table name and feature id column name.
        /// </summary>
        /// <param name="connectionString">
        /// Specifies the <see cref="ConnectionString"/>.
        /// </param>
        /// <param name="tableName">
        /// Specifies the <see cref="TableName"/>.
        /// </param>
        /// <param name="featureIdColumn">
        /// Specifies the <see cref="FeatureIdColumn"/>.
        /// </param>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="MsSql2008FeatureSource" lang="C#" title="C# MsSql2008FeatureSource Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="MsSql2008FeatureSource" lang="VisualBasic" title="VisualBasic MsSql2008FeatureSource Sample" />
        /// </example>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "MsSql2008FeatureSource is sealed so this method won't be overridden.")]
        public MsSql2008FeatureSource(string connectionString, string tableName, string featureIdColumn) : this(connectionString, tableName, featureIdColumn, -1, DatabaseConnectionMode.Default)
        { }
         
        /// <summary>
        /// Initialize an instance of the <see cref="MsSql2008FeatureSource"/> with a specified connection string, table name, feature id column name and database connection mode.
        /// </summary>
        /// <param name="connectionString">
        /// Specifies the <see cref="ConnectionString"/>.
        /// </param>
        /// <param name="tableName">
        /// Specifies the <see cref="TableName"/>.
        /// </param>
        /// <param name="featureIdColumn">
        /// Specifies the <see cref="FeatureIdColumn"/>.
        /// </param>
        /// <param name="databaseConnectionMode">
        /// Specifies the <see cref="DatabaseConnectionMode"/>.
        /// </param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "MsSql2008FeatureSource is sealed so this method won't be overridden.")]
        public MsSql2008FeatureSource(string connectionString, string tableName, string featureIdColumn, DatabaseConnectionMode databaseConnectionMode) : this(connectionString, tableName, featureIdColumn, -1, databaseConnectionMode)
        { }
       
        /// <summary>
        /// Initialize an instance of the <see cref="MsSql2008FeatureSource"/> with a specified connection string, table name, feature id column name and spatial reference id.
        /// </summary>
        /// <param name="connectionString">
        /// Specifies the <see cref="ConnectionString"/>.
        /// </param>
        /// <param name="tableName">
        /// Specifies the <see cref="TableName"/>.
        /// </param>
        /// <param name="featureIdColumn">
        /// Specifies the <see cref="FeatureIdColumn"/>.
        /// </param>
        /// <param name="srid">
        /// Specifies the <see cref="Srid"/>.
        /// </param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "MsSql2008FeatureSource is sealed so this method won't be overridden.")]
        public MsSql2008FeatureSource(string connectionString, string tableName, string featureIdColumn, int srid) : this(connectionString, tableName, featureIdColumn, srid, DatabaseConnectionMode.Default)
        { }

        /// <summary>
        /// Initialize an instance of the <see cref="MsSql2008FeatureSource"/> with a specified connection string, table name, feature id column name,spatial reference id and database connection mode.
        /// </summary>
        /// <param name="connectionString">
        /// Specifies the <see cref="ConnectionString"/>.
        /// </param>
        /// <param name="tableName">
        /// Specifies the <see cref="TableName"/>.
        /// </param>
        /// <param name="featureIdColumn">
        /// Specifies the <see cref="FeatureIdColumn"/>.
        /// </param>
        /// <param name="srid">
        /// Specifies the <see cref="Srid"/>.
        /// </param>
        /// <param name="databaseConnectionMode">
        /// Specifies the <see cref="DatabaseConnectionMode"/>.
        /// </param>
        public MsSql2008FeatureSource(string connectionString, string tableName, string featureIdColumn, int srid, DatabaseConnectionMode databaseConnectionMode)
        {
            this.connectionString = connectionString;
            this.tableName = tableName;
            this.featureIdColumn = featureIdColumn;
            commandTimeout = 30;
            this.srid = srid;
            customGeometryColumnName = string.Empty;
            whereClause = string.Empty;
            spatialDataTypeRetrived = false;
            recordCount = 0;
            this.databaseConnectionMode = databaseConnectionMode;
            boundingBoxChanged = true;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets a value that specifies the time to wait while executing the command before terminating the attempt to execute a command and generating an error.
        /// </summary>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="MsSql2008FeatureSource" lang="C#" title="C# MsSql2008FeatureSource Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="MsSql2008FeatureSource" lang="VisualBasic" title="VisualBasic MsSql2008FeatureSource Sample" />
        /// </example>
        public int CommandTimeout
        {
            get { return commandTimeout; }
            set { commandTimeout = value; }
        }

        /// <summary>
        /// Gets or sets a value that specifies how the database connection will be opened or closed.
        /// </summary>
        public DatabaseConnectionMode DatabaseConnectionMode
        {
            get { return databaseConnectionMode; }
            set { databaseConnectionMode = value; }
        }

        /// <summary>
        /// Gets a value that indicates whether the ExecuteSqlNonQuery and ExecuteSqlQuery methods can be used.
        /// </summary>
        protected override bool CanExecuteSqlQueryCore
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets the connection string for connecting to the MsSql2008 database.
        /// </summary>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="ConnectionString" lang="C#" title="C# ConnectionString Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="ConnectionString" lang="VisualBasic" title="VisualBasic ConnectionString Sample" />
        /// </example>
        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        /// <summary>
        /// Gets or sets the name of the table in the MsSql2008 database to connect with.
        /// </summary>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="TableName" lang="C#" title="C# TableName Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="TableName" lang="VisualBasic" title="VisualBasic TableName Sample" />
        /// </example>
        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the column for feature ID in the table.
        /// </summary>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="FeatureIdColumn" lang="C#" title="C# FeatureIdColumn Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="FeatureIdColumn" lang="VisualBasic" title="VisualBasic FeatureIdColumn Sample" />
        /// </example>
        public string FeatureIdColumn
        {
            get { return featureIdColumn; }
            set { featureIdColumn = value; }
        }

        /// <summary>
        /// Gets whether editing is allow on this feature source.
        /// </summary>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="MsSql2008FeatureSource" lang="C#" title="C# MsSql2008FeatureSource Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="MsSql2008FeatureSource" lang="VisualBasic" title="VisualBasic MsSql2008FeatureSource Sample" />
        /// </example>
        public override bool IsEditable
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the spatial data type in connected database.
        /// </summary>
        public SpatialDataType SpatialDataType
        {
            get { Validators.CheckFeatureSourceIsOpen (IsOpen); return spatialDataType; }
        }

        /// <summary>
        /// Gets or sets the spatial reference id for identifying the coordinate system . The default value is 0.
        /// </summary>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="Srid" lang="C#" title="C# Srid Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="Srid" lang="VisualBasic" title="VisualBasic Srid Sample" />
        /// </example>
        public int Srid
        {
            get { return srid; }
            set { srid = value; }
        }

        /// <summary>
        /// Gets or sets the clause of the query sql statement.
        /// </summary>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="WhereClause" lang="C#" title="C# WhereClause Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="WhereClause" lang="VisualBasic" title="VisualBasic WhereClause Sample" />
        /// </example>
        public string WhereClause
        {
            get { return whereClause; }
            set { whereClause = value; recordCount = 0; }
        }

        /// <summary>
        /// Gets or sets the name of the column for geometry in the table. If this column is not provided, CalteTo will try to figure out it by searching the column name 
        /// with a specified data type.
        /// </summary>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="CustomGeometryColumnName" lang="C#" title="C# CustomGeometryColumnName Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="CustomGeometryColumnName" lang="VisualBasic" title="VisualBasic CustomGeometryColumnName Sample" />
        /// </example>
        public string CustomGeometryColumnName
        {
            get { return customGeometryColumnName; }
            set { customGeometryColumnName = value; }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// Occurs when the MsSql2008 database is executing a sql statement.
        /// </summary>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="ExecutingSqlStatement4MsSql2008FeatureSource" lang="C#" title="C# ExecutingSqlStatement Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="ExecutingSqlStatement4MsSql2008FeatureSource" lang="VisualBasic" title="VisualBasic ExecutingSqlStatement Sample" />
        /// </example>
        public event EventHandler<ExecutingSqlStatementMsSql2008FeatureSourceEventArgs> ExecutingSqlStatement;

        /// <summary>
        /// Raises the ExecutingSqlStatement event.
        /// </summary>
        /// <param name="e">
        /// The event arguments holding the sql statement to execute.
        /// </param>
        protected virtual void OnExecutingSqlStatement(ExecutingSqlStatementMsSql2008FeatureSourceEventArgs e)
        {
            EventHandler<ExecutingSqlStatementMsSql2008FeatureSourceEventArgs> handler = ExecutingSqlStatement;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion Events

        #region Methods

        /// <summary>
        /// Creates the specified local table given connection string, table name, overwrite mode , column info and geometry feature , and adds it to the database.
        /// </summary>
        /// <param name="connectionString">
        /// The string of connection to database.
        /// </param>
        /// <param name="tableName">
        /// The name of table to create.
        /// </param>
        /// <param name="spatialDataType"> 
        /// The spatial data type of the table to create.
        /// </param>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="CreateTable" lang="C#" title="C# CreateTable Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="CreateTable" lang="VisualBasic" title="VisualBasic CreateTable Sample" />
        /// </example>
        public static void CreateTable(string connectionString, string tableName, SpatialDataType spatialDataType)
        {
            CreateTable(connectionString, tableName, spatialDataType, new FeatureSourceColumn[0], OverwriteMode.DoNotOverwrite);
        }

        /// <summary>
        /// Creates the specified local table given connection string, table name, overwrite mode , column info and geometry feature , and adds it to the database.
        /// </summary>
        /// <param name="connectionString">
        /// The string of connection to database.
        /// </param>
        /// <param name="tableName">
        /// The name of table to create.
        /// </param>
        /// <param name="spatialDataType"> 
        /// The spatial data type of the table to create.
        /// </param>
        /// <param name="columns">
        /// A collection of columns to use in the new table.
        /// </param>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="CreateTable" lang="C#" title="C# CreateTable Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="CreateTable" lang="VisualBasic" title="VisualBasic CreateTable Sample" />
        /// </example>
        public static void CreateTable(string connectionString, string tableName, SpatialDataType spatialDataType, IEnumerable<FeatureSourceColumn> columns)
        {
            CreateTable(connectionString, tableName, spatialDataType, columns, OverwriteMode.DoNotOverwrite);
        }

        /// <summary>
        /// Creates the specified local table given connection string, table name, overwrite mode , column info and geometry feature , and adds it to the database.
        /// </summary>
        /// <param name="connectionString">
        /// The string of connection to database.
        /// </param>
        /// <param name="tableName">
        /// The name of table to create.
        /// </param>
        /// <param name="spatialDataType"> 
        /// The spatial data type of the table to create.
        /// </param>
        /// <param name="columns">
        /// A collection of columns to use in the new table.
        /// </param>
        /// <param name="overwriteMode">
        /// The overwrite mode of the table to create.
        /// </param>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="CreateTable" lang="C#" title="C# CreateTable Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="CreateTable" lang="VisualBasic" title="VisualBasic CreateTable Sample" />
        /// </example>
        public static void CreateTable(string connectionString, string tableName, SpatialDataType spatialDataType, IEnumerable<FeatureSourceColumn> columns, OverwriteMode overwriteMode)
        {
            Validators.CheckParameterIsNotNullOrEmpty(connectionString, "connectionString");
            Validators.CheckParameterIsNotNullOrEmpty(tableName, "tableName");
            Validators.CheckParameterIsNotNull(columns, "columns");
            Validators.CheckSpatialDataTypeIsValid(spatialDataType, "spatialDataType");
            Validators.CheckOverwriteModeIsValid(overwriteMode, "overWriteMode");

            if (IsTableExist(tableName, connectionString))
            {
                if (overwriteMode != OverwriteMode.Overwrite) { return; }
                else { DropTable(tableName, connectionString); }
            }

            CultureInfo ci = CultureInfo.InvariantCulture;
            string commandStatement = "CREATE TABLE {0} (id int primary key identity(1,1), {1} {2}";
            StringBuilder commandStatementStringBuilder = new StringBuilder(string.Format(ci, commandStatement, tableName, "geom",spatialDataType.ToString()));
            foreach (FeatureSourceColumn column in columns)
            {
                if (string.IsNullOrEmpty(column.TypeName))
                {
                    commandStatementStringBuilder.AppendFormat(string.Format(CultureInfo.InvariantCulture, ", {0} varchar(255)", column.ColumnName));
                }
                else
                {
                    string typeName = column.TypeName;
                    bool needLength;
                    if (column.TypeName.ToUpper().Contains("DOUBLE"))
                    {
                        typeName = "float";
                        needLength = true;
                    }
                    else if (column.TypeName.ToUpper().Contains("INTEGER"))
                    {
                        needLength = false;
                    }
                    else if (column.TypeName.ToUpper().Contains("STRING"))
                    {
                        typeName = "varchar";
                        needLength = true;
                    }
                    else
                    {
                        needLength = true;
                    }

                    if (column.MaxLength != 0 && needLength)
                        commandStatementStringBuilder.AppendFormat(string.Format(CultureInfo.InvariantCulture, ", {0} {1}({2})", column.ColumnName, typeName, column.MaxLength));
                    else
                        commandStatementStringBuilder.AppendFormat(string.Format(CultureInfo.InvariantCulture, ", {0} {1}", column.ColumnName, typeName));
                }
            }
            commandStatementStringBuilder.AppendFormat(string.Format(CultureInfo.InvariantCulture, ")"));

            SqlCommand command = null;
            SqlConnection sqlConnection = null;
            try
            {
                sqlConnection = new SqlConnection(connectionString);
                command = new SqlCommand(commandStatementStringBuilder.ToString().Replace(";", " "), sqlConnection);
                command.Connection.Open();
                command.ExecuteNonQuery();
            }
            finally
            {
                if (command != null)
                {
                    command.Connection.Close();
                    command.Dispose();
                }
                if (sqlConnection != null) { sqlConnection.Dispose(); }
            }
        }

        /// <summary>
        /// Builds an index on the connected table.
        /// </summary>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="BuildIndex" lang="C#" title="C# BuildIndex Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="BuildIndex" lang="VisualBasic" title="VisualBasic BuildIndex Sample" />
        /// </example>
        public void BuildIndex(BuildIndexMode buildIndexMode)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            switch (buildIndexMode)
            {
                case BuildIndexMode.DoNotRebuild:
                    if (CheckIndexExist() == MsSql2008IndexStatus.NoIndex) { BuildIndex(); }
                    break;

                case BuildIndexMode.Rebuild:
                    DropIndexes(GetIndexName());
                    BuildIndex();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Lists the information of features whose geometry is invalid.
        /// <para>Geometry validation enables you to view a summary of the results of the validity check for a given geometry column. </para>
        /// </summary>
        public Dictionary<string, string> Validate ()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            Dictionary<string, string> resultDictionary = new Dictionary<string, string>();
            if (spatialDataType == SpatialDataType.Geometry)
            {
                string sqlCommand = string.Format(CultureInfo.InvariantCulture, 
                                                                            "SELECT TOP 1 {0} from {1} where {2}.STIsValid()=0;", featureIdColumn, tableName, customGeometryColumnName);
                SqlCommand command = null;
                SqlDataReader reader = null;
                try
                {
                    command = GetSqlCommand(sqlCommand, ExecutingSqlStatementType.Validate);

                    reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {
                        string invalidPolygonString = string.Format(CultureInfo.InvariantCulture, "SELECT * from {0} where {1}.STIsValid()=0;", tableName, customGeometryColumnName);
                        resultDictionary.Add("1", ExceptionDescription.GeometriesInvalidExist + invalidPolygonString);
                    }
                }
                finally
                {
                    if (reader != null) { reader.Dispose(); }
                    if (command != null)
                    {
                        if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                        {
                            command.Connection.Close();
                        }
                        command.Dispose();
                    }
                }
            }
            return resultDictionary;
        }

        /// <summary>
        /// Executes a query to check whether all geometries are valid, and generate a valid polygon  for all invalid geometries.
        /// </summary>
        public void MakeAllGeometriesValid ()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            if (spatialDataType == SpatialDataType.Geometry)
            {
                string sql = string.Format(CultureInfo.InvariantCulture, "UPDATE {0} SET {1}={1}.MakeValid() WHERE {1}.STIsValid()=0;", tableName,customGeometryColumnName);
                SqlCommand command = null;
                try
                {
                    command = GetSqlCommand(sql, ExecutingSqlStatementType.MakeAllGeometriesValid);
                    command.ExecuteNonQuery();
                }
                finally
                {
                    if (command != null)
                    {
                        if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                        {
                            command.Connection.Close();
                        }
                        command.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Retrives a geometry type from the first feature in the connected table.
        /// </summary>
        public WellKnownType GetFirstGeometryType()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            WellKnownType type = WellKnownType.Invalid;
            string sqlCommand = string.Format(CultureInfo.InvariantCulture, 
                                                                        "select TOP 1 {0}.STAsBinary() from {1};", customGeometryColumnName,tableName);
            SqlCommand command = null;
            SqlDataReader reader = null;
            try
            {
                command = GetSqlCommand(sqlCommand, ExecutingSqlStatementType.GetFirstGeometryType);
                command.CommandTimeout = commandTimeout;
                command.Prepare();

                reader = command.ExecuteReader();
                if (reader.Read())
                {
                    if (reader[0] != DBNull.Value)
                    {
                        byte[] data = reader[0] as byte[];
                        if (data != null)
                        {
                            type = new Feature(data).GetWellKnownType();
                        }
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
            }
            return type;
        }
          
        /// <summary>
        /// Executes a non query sql statement.
        /// </summary>
        /// <param name="sqlStatement">
        /// Specifies the non query sql statement to execute against the data source.
        /// </param>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="ExecuteSqlNonQuery" lang="C#" title="C# ExecuteSqlNonQuery Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="ExecuteSqlNonQuery" lang="VisualBasic" title="VisualBasic ExecuteSqlNonQuery Sample" />
        /// </example>
        protected override int ExecuteNonQueryCore(string sqlStatement)
        {
            Validators.CheckParameterIsNotNullOrEmpty(sqlStatement, "sqlStatement");
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceCanExecuteSqlQuery(CanExecuteSqlQuery);

            int result = 0;
            SqlCommand command = null;
            try
            {
                command = GetSqlCommand(sqlStatement, ExecutingSqlStatementType.ExecuteNonQuery);
                result = command.ExecuteNonQuery();
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Runs an sql query on the data source and gets the data table.
        /// </summary>
        /// <param name="sqlStatement">
        /// Specifies the sql query to run against the data source.
        /// </param>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="ExecuteSqlQuery" lang="C#" title="C# ExecuteSqlQuery Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="ExecuteSqlQuery" lang="VisualBasic" title="VisualBasic ExecuteSqlQuery Sample" />
        /// </example>
        protected override DataTable ExecuteQueryCore(string sqlStatement)
        {
            Validators.CheckParameterIsNotNullOrEmpty(sqlStatement, "sqlStatement");
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceCanExecuteSqlQuery(CanExecuteSqlQuery);

            DataTable dataTable = new DataTable();
            dataTable.Locale = CultureInfo.InvariantCulture;

            SqlDataAdapter adapter = null;
            SqlCommand command = null;
            try
            {
                command = GetSqlCommand(sqlStatement, ExecutingSqlStatementType.ExecuteQuery);
                adapter = new SqlDataAdapter(command);
                adapter.Fill(dataTable);
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
                if (adapter != null)
                {
                    adapter.Dispose();
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Executes a sql statement.
        /// </summary>
        /// <remarks>
        /// The ExecuteScalar method is typically used when you need to retrieve the result of an aggregate function,
        /// such as the Count(*), Sum(int_column) or Avg(float_column),from a query.
        /// </remarks>
        /// <param name="sqlStatement">
        /// Specifies the sql query to run against the data source.
        /// </param>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="ExecuteSqlScalar" lang="C#" title="C# ExecuteSqlScalar Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="ExecuteSqlScalar" lang="VisualBasic" title="VisualBasic ExecuteSqlScalar Sample" />
        /// </example>
        protected override object ExecuteScalarCore(string sqlStatement)
        {
            Validators.CheckParameterIsNotNullOrEmpty(sqlStatement, "sqlStatement");
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceCanExecuteSqlQuery(CanExecuteSqlQuery);

            object result = null;
            SqlCommand command = null;
            try
            {
                command = GetSqlCommand(sqlStatement, ExecutingSqlStatementType.ExecuteScalar);
                result = command.ExecuteScalar();
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Opens the connection to the database and retrieves the spatial data type, the index status and the geometry column of the table.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "We will perform the query here and the design for awhile.")]
        protected override void OpenCore()
        {
            bool handleSucceed = false;

            Validators.CheckConnectStringIsNotNull(connectionString);

            connection = new SqlConnection(connectionString);
            spatialDataType = GetSpatialDataType();


            indexStatus = CheckIndexExist();

            if (string.IsNullOrEmpty(customGeometryColumnName))
            {
                string spatialDataTypeName = spatialDataType == SpatialDataType.Geography ? "geography" : "geometry";
                string sqlGetGeometryColumnStatement = string.Format(CultureInfo.InvariantCulture,
                                                                                                            "SELECT allColumns.name FROM sys.columns allColumns, sys.tables allTables, sys.types allTypes WHERE allColumns.object_id=allTables.object_id AND allColumns.user_type_id=allTypes.user_type_id AND allTypes.name='{0}' AND allTables.name='{1}'",
                                                                                                            spatialDataTypeName, tableName);
                SqlCommand command = null;
                SqlDataReader reader = null;

                try
                {
                    command = GetSqlCommand(sqlGetGeometryColumnStatement, ExecutingSqlStatementType.GetColumns);
                    command.CommandTimeout = commandTimeout;
                    reader = command.ExecuteReader();
                    if (reader.Read())
                    {
                        customGeometryColumnName = reader.GetValue(0).ToString();
                        handleSucceed = true;
                    }

                    if (!handleSucceed)
                    {
                        command.CommandText = string.Format(CultureInfo.InvariantCulture,
                                                                                     "SELECT allColumns.name FROM sys.columns allColumns, sys.all_views allTables, sys.types allTypes WHERE allColumns.object_id=allTables.object_id AND allColumns.user_type_id=allTypes.user_type_id AND allTypes.name='{0}' AND allTables.name='{1}'",
                                                                                     spatialDataType, tableName);
                        if (reader != null)
                            reader.Dispose();
                        reader = command.ExecuteReader();
                        if (reader.Read())
                        {
                            customGeometryColumnName = reader.GetValue(0).ToString();
                            handleSucceed = true;
                        }
                    }

                }
                finally
                {
                    if (command != null)
                    {
                        if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                        {
                            command.Connection.Close();
                        }
                        command.Dispose();
                    }
                    if (reader != null)
                        reader.Dispose();
                }

                if (!handleSucceed)
                    throw new Exception(
                        "Can not find the geometry column. Please set the CustomGeometryColumnName property to specific it.");
            }

            if (srid == -1)
                SetSRID();
        }
         
        /// <summary>
        /// Closes a data source  and releases the unmanaged resources used by the MsSql2008FeatureSource .
        /// </summary>
        protected override void CloseCore()
        {
            recordCount = 0;
            spatialDataTypeRetrived = false;
            indexStatus = MsSql2008IndexStatus.Unknown;
            if (connection != null)
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Gets the number of features in the feature source.
        /// </summary>
        /// <returns>
        /// A System.Int32 value specifying the total result of the Count function.
        /// </returns>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="GetCount" lang="C#" title="C# GetCount Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="GetCount" lang="VisualBasic" title="VisualBasic GetCount Sample" />
        /// </example>
        protected override int GetCountCore()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            if (recordCount != 0) { return recordCount; }

            string sqlStatment = "SELECT COUNT(*) FROM " + tableName;

            SqlCommand command = null;
            SqlDataReader reader = null;
            try
            {
                command = GetSqlCommand(sqlStatment, ExecutingSqlStatementType.GetCount);
                reader = command.ExecuteReader();
                if (reader.Read())
                {
                    recordCount = Convert.ToInt32(reader[0], CultureInfo.InvariantCulture);
                }
            }
            finally
            {
                if (reader != null) { reader.Dispose(); }
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
            }
            return recordCount;
        }

        /// <summary>
        /// Gets all features inside a bounding box.
        /// </summary>
        /// <param name="boundingBox">
        /// A bounding box which the returned features need to inside it.
        /// </param>
        /// <param name="returningColumnNames">
        /// Indicates the collection of the columns in the features to retrieve.
        /// </param>
        /// <returns>
        /// A Collection that represents all of the features inside the bounding box.
        /// </returns>
        protected override Collection<Feature> GetFeaturesInsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            Validators.CheckParameterIsValid(boundingBox, "boundingBox");
            return GetFeaturesByBoundingBox(boundingBox, QueryType.Intersects, returningColumnNames);
        }

        /// <summary>
        /// Querys features that are outside the specified bounding box and returns the specified columns from the data source.
        /// </summary>
        /// <param name="boundingBox">
        /// Specifies the bounding box to use in the query.
        /// </param>
        /// <param name="returningColumnNames">
        /// Indicates the collection of the columns in the features to retrieve.
        /// </param>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="GetFeaturesOutsideBoundingBox" lang="C#" title="C# GetFeaturesOutsideBoundingBox Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="GetFeaturesOutsideBoundingBox" lang="VisualBasic" title="VisualBasic GetFeaturesOutsideBoundingBox Sample" />
        /// </example>
        protected override Collection<Feature> GetFeaturesOutsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            Validators.CheckParameterIsValid(boundingBox, "boundingBox");
            return GetFeaturesByBoundingBox(boundingBox, QueryType.Disjoint, returningColumnNames);
        }

        /// <summary>
        /// Commits all of the changes made by the Insert, Update, and Delete methods to the database.
        /// </summary>
        /// <param name="transactions">
        /// A set of transaction.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We won't catch the exception here so that the calling method can handle the exception.")]
        protected override TransactionResult CommitTransactionCore(TransactionBuffer transactions)
        {
            Validators.CheckParameterIsNotNull(transactions, "transactions");
            Validators.CheckFeatureSourceIsEditable(IsEditable);
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckFeatureSourceIsInTransaction(IsInTransaction);

            TransactionResult result = new TransactionResult();

            ProcessAddBuffer(transactions.AddBuffer, result);
            ProcessDeleteBuffer(transactions.DeleteBuffer, result);
            ProcessEditBuffer(transactions.EditBuffer, result);

            recordCount = 0;
            boundingBoxChanged = true;

            return result;
        }

        /// <summary>
        /// Gets all the features in this feature source.
        /// </summary>
        protected override Collection<Feature> GetAllFeaturesCore(IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            string sqlStatement = "SELECT " + BuildSelectColumnsString(returningColumnNames) + " FROM " + tableName + ";";
            SqlCommand command = null;
            SqlDataReader dataReader = null;
            Collection<Feature> features = new Collection<Feature>();
            try
            {
                command = GetSqlCommand(sqlStatement, ExecutingSqlStatementType.GetAllFeatures);
                dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    features.Add(GetFeature(dataReader, returningColumnNames));
                }
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
                if (dataReader != null) { dataReader.Dispose(); }
            }
            return features;
        }

        /// <summary>
        /// Get a collection of features that contain a string value for the specified column.
        /// </summary>
        /// <param name="columnName">
        /// Indicates the name of the column containing the column value.
        /// </param>
        /// <param name="columnValue">
        /// Indicates the string value used for select the collection of features from the column.
        /// </param>
        /// <param name="returningColumnNames">
        /// Indicates the collection of the columns in the features to retrieve.
        /// </param>
        /// <returns>
        /// A Collection of Features that could be get based on a string value for the specified column.
        /// </returns>
        protected override Collection<Feature> GetFeaturesByColumnValueCore(string columnName, string columnValue, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            string sqlStatement = "SELECT " + BuildSelectColumnsString(returningColumnNames) + " FROM " + tableName + " where " + QuoteIdentifier(columnName) + " = '" + EscapeSqlValue(columnValue) + "'";
            SqlCommand command = null;
            SqlDataReader dataReader = null;
            Collection<Feature> features = new Collection<Feature>();
            try
            {
                command = GetSqlCommand(sqlStatement, ExecutingSqlStatementType.GetFeaturesByIds);
                dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    features.Add(GetFeature(dataReader, returningColumnNames));
                }
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
                if (dataReader != null) { dataReader.Dispose(); }
            }
            return features;
        }

        /// <summary>
        /// Gets all of the attribute columns in the data source.
        /// </summary>
        protected override Collection<FeatureSourceColumn> GetColumnsCore()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            string sqlGetColumnsStatement = "SELECT allColumns.name, allTypes.name, allTypes.max_length FROM sys.columns allColumns, sys.tables allTables, sys.types allTypes where allColumns.object_id=allTables.object_id AND allColumns.user_type_id=allTypes.user_type_id AND allTables.name='" + tableName + "';";
            SqlCommand command = null;
            SqlDataReader reader = null;
            Collection<FeatureSourceColumn> featureSourceColumnCollection = new Collection<FeatureSourceColumn>();
            try
            {
                command = GetSqlCommand(sqlGetColumnsStatement, ExecutingSqlStatementType.GetColumns);
                reader = command.ExecuteReader();

                string columnName;
                string typeName;
                int columnMaxLength;
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        columnName = reader[0].ToString();
                        typeName = reader[1].ToString();
                        columnMaxLength = Convert.ToInt32(reader[2], CultureInfo.InvariantCulture);

                        FeatureSourceColumn columnValue = new FeatureSourceColumn(columnName, typeName, columnMaxLength);
                        featureSourceColumnCollection.Add(columnValue);
                    }
                }
                else
                {
                    if (reader != null) { reader.Dispose(); }

                    command.CommandText = string.Format(CultureInfo.InvariantCulture,
                                                                                "select * from {0} where 1=0;", tableName);

                    using (DataTable schemaTable = new DataTable())
                    {
                        schemaTable.Locale = CultureInfo.InvariantCulture;
                        SqlDataAdapter adapter = new SqlDataAdapter(command);
                        adapter.Fill(schemaTable);

                        foreach (DataColumn column in schemaTable.Columns)
                        {
                            columnName = column.ColumnName;
                            typeName = column.DataType.Name;
                            columnMaxLength = column.MaxLength;
                            if (columnName == customGeometryColumnName)
                            {
                                typeName = spatialDataType.ToString();
                            }

                            FeatureSourceColumn columnValue = new FeatureSourceColumn(columnName, typeName, columnMaxLength);
                            featureSourceColumnCollection.Add(columnValue);
                        }

                        adapter.Dispose();
                    }
                }
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
                if (reader != null) { reader.Dispose(); }
            }
            return featureSourceColumnCollection;
        }

        /// <summary>
        /// Gets the spatial extent of the data contained in the feature source.
        /// </summary>
        /// <inheritdoc cref="FeatureSource.GetBoundingBox()"/>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="GetBoundingBox" lang="C#" title="C# GetBoundingBox Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="GetBoundingBox" lang="VisualBasic" title="VisualBasic GetBoundingBox Sample" />
        /// </example>
        protected override RectangleShape GetBoundingBoxCore()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            string sqlStatement = string.Empty;
            switch (spatialDataType)
            {
                case SpatialDataType.Geometry:
                    sqlStatement = GetGeometrySqlForGetBoundingBox();
                    break;

                case SpatialDataType.Geography:
                    sqlStatement = GetGeographySqlForGetBoundingBox();
                    break;

                default:
                    sqlStatement = GetGeometrySqlForGetBoundingBox();
                    break;

            }

            SqlCommand command = null;
            SqlDataReader reader = null;
            RectangleShape resultExtent = new RectangleShape (); ;
            try
            {
                command = GetSqlCommand(sqlStatement, ExecutingSqlStatementType.GetBoundingBox);
                command.CommandTimeout = 100000;
                reader = command.ExecuteReader();

                while (reader.Read())
                {
                    if (reader[0] is byte[])
                    {
                        resultExtent.LoadFromWellKnownData((byte[])reader[0]);
                    }
                }
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
                if (reader != null)
                {
                    reader.Dispose();
                }
            }

            currentBoundingBox = resultExtent.CloneDeep() as RectangleShape;
            boundingBoxChanged = false;
            return resultExtent;
        }

        /// <summary>
        /// Gets a collection of features identified by the list of feature IDs.
        /// </summary>
        /// <param name="ids">
        /// The ids of the features to return.
        /// </param>
        /// <param name="returningColumnNames">
        /// Indicates the collection of the columns in the features to retrieve.
        /// </param>
        /// <inheritdoc cref="FeatureSource.GetFeaturesByIds(IEnumerable&lt;string&gt; ids,IEnumerable&lt;string&gt; returningColumnNames)"/>
        protected override Collection<Feature> GetFeaturesByIdsCore(IEnumerable<string> ids, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(ids, "ids");

            List<string> idList = new List<string>(ids);
            Collection<Feature> features = new Collection<Feature>();

            if (idList.Count == 0)
                return features;

            StringBuilder sqlEx = new StringBuilder();
            sqlEx.Append("SELECT " + BuildSelectColumnsString(returningColumnNames) + " FROM " + tableName + " WHERE (");
            sqlEx.Append(featureIdColumn + "='" + EscapeSqlValue(idList[0]) + "'");
            for (int i = 1; i < idList.Count; i++)
                sqlEx.Append(" OR " + featureIdColumn + "='" + EscapeSqlValue(idList[i]) + "'");
            sqlEx.Append(");");

            string sql = sqlEx.ToString();
            SqlCommand command = null;
            SqlDataReader dataReader = null;
            try
            {
                command = GetSqlCommand(sql, ExecutingSqlStatementType.GetFeaturesByIds);
                dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    features.Add(GetFeature(dataReader, returningColumnNames));
                }
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
                if (dataReader != null) { dataReader.Dispose(); }
            }
            return features;
        }

        /// <summary>
        /// Runs a spatial query on the data source and gets zero or more features and returns the specified columns from the data source.
        /// </summary>
        /// <param name="targetShape">Specifies the target shape to use in the query.</param>
        /// <param name="queryType">Specifies the spatial relationship for running the query.</param>
        /// <param name="returningColumnNames">Indicates the collection of the columns in the
        /// features to retrieve.</param>
        /// <inheritdoc cref="FeatureSource.Query(BaseShape, QueryType,IEnumerable&lt;string&gt;)"/>
        protected override Collection<Feature> SpatialQueryCore(BaseShape targetShape, QueryType queryType, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckParameterIsValid(targetShape, "targetShape");
            Validators.CheckQueryTypeIsValid(queryType, "queryType");
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");

            return GetFeaturesBySpatialQuery(targetShape, queryType, returningColumnNames);
        }

        /// <summary>
        /// Return the SQL statement for the specific spatial query.
        /// </summary>
        /// <param name="queryType">
        /// Specifies the spatial relationship for running the query.
        /// </param>
        private string GetSpatialQueryCondition(QueryType queryType)
        {
            string sqlCondition = string.Empty;
            string queryMethod = string.Empty;
            string queryOperator = string.Empty;
            switch (queryType)
            {
                case QueryType.Contains:
                    queryOperator = "STWithin";
                    break;
                case QueryType.Crosses:
                    queryOperator = "STCrosses";
                    break;
                case QueryType.Disjoint:
                    queryOperator = "STDisjoint";
                    break;
                case QueryType.Intersects:
                    queryOperator = "STIntersects";
                    break;
                case QueryType.Overlaps:
                    queryOperator = "STOverlaps";
                    break;
                case QueryType.TopologicalEqual:
                    queryOperator = "STEquals";
                    break;
                case QueryType.Touches:
                    queryOperator = "STTouches";
                    break;
                case QueryType.Within:
                    queryOperator = "STContains";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("queryType", ExceptionDescription.EnumerationOutOfRange);

            }

            switch (spatialDataType)
            {
                case SpatialDataType.Geometry:
                    queryMethod = "STGeomFromWKB";
                    sqlCondition = string.Format(CultureInfo.InvariantCulture,
                                                                    "WHERE (geometry::{0}(@Geometry,{1}).{2}({3})=1)", queryMethod, srid, queryOperator, customGeometryColumnName);
                    break;

                case SpatialDataType.Geography:
                    queryMethod = "STGeomFromText";
                    if (queryType == QueryType.Intersects || queryType == QueryType.Disjoint || queryType == QueryType.TopologicalEqual)
                    {
                        sqlCondition = string.Format(CultureInfo.InvariantCulture,
                                                                        "WHERE (geography::{0}(@Geography,{1}).{2}({3})=1)", queryMethod, srid, queryOperator, customGeometryColumnName);
                    }
                    else
                    {
                        sqlCondition = string.Format(CultureInfo.InvariantCulture,
                                                                        "WHERE (geometry::{0}(@Geography,{1}).{2}({3})=1)", queryMethod, srid, queryOperator, "geometry::STGeomFromWKB(" + customGeometryColumnName + ".STAsBinary()," + srid + ")");
                    }
                    break;

                default:
                    break;
            }

            return sqlCondition;
        }

        /// <summary>
        /// Parses the clause for selecting columns from the data source.
        /// </summary>
        /// <param name="columnNames">
        /// Indicates the collection of the columns in the features to retrieve.
        /// </param>
        /// <returns>
        /// A System.String object specifying the select clause for query.
        /// </returns>
        private string BuildSelectColumnsString(IEnumerable<string> columnNames)
        {
            bool hasGeomColumn = false;
            bool hasIdColumn = false;
            bool isFirst = false;
            StringBuilder result = new StringBuilder();

            if (!IsEmptyOrNull(columnNames))
            {
                foreach (string columnName in columnNames)
                {
                    if (isFirst) { result.Append(","); }

                    if (columnName.Equals(featureIdColumn, StringComparison.CurrentCultureIgnoreCase))
                    {
                        hasIdColumn = true;
                        result.Append(QuoteIdentifier(columnName));
                    }
                    else if (columnName.Equals(customGeometryColumnName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        hasGeomColumn = true;
                        result.Append(string.Format(CultureInfo.InvariantCulture, "{0}.STAsBinary() as {1}", QuoteIdentifier(columnName), QuoteIdentifier(customGeometryColumnName)));
                    }
                    else
                    {
                        result.Append(QuoteIdentifier(columnName));
                    }
                    isFirst = true;
                }
            }

            if (!hasGeomColumn)
            {
                if (result.Length != 0)
                {
                    result.Append(",");
                }
                result.Append(string.Format(CultureInfo.InvariantCulture, "{0}.STAsBinary() as {0}", QuoteIdentifier(customGeometryColumnName)));
            }

            if (!(hasIdColumn) && !string.IsNullOrEmpty(featureIdColumn))
            {
                if (result.Length != 0)
                {
                    result.Append(",");
                }
                result.Append(string.Format(CultureInfo.InvariantCulture, "{0}", QuoteIdentifier(featureIdColumn)));
            }

            return result.ToString();
        }

        /// <summary>
        /// Creates a single feature from a database row.
        /// </summary>
        /// <param name="dataReader">
        /// A DataReader object to be read to retrieve the next available row in a result set.
        /// </param>
        /// <param name="columnNames">
        /// Indicates the collection of the columns in the features to retrieve.
        /// </param>
        /// <returns>
        /// A Feature constructed from the next available row in the SQL Server database.
        /// </returns>
        private Feature GetFeature(SqlDataReader dataReader, IEnumerable<string> columnNames)
        {
            string featureId = null;
            byte[] well = null;
            Dictionary<string, string> columnValues = new Dictionary<string, string>();
            List<string> returningColumnsList = columnNames == null ? new List<string>() : new List<string>(columnNames);

            for (int i = 0; i < dataReader.FieldCount; i++)
            {
                string columnName = dataReader.GetName(i);
                if (columnName.Equals(featureIdColumn, StringComparison.CurrentCultureIgnoreCase))
                {
                    string id = dataReader[i].ToString();
                    featureId = id;
                    columnValues.Add(columnName, id);
                }
                else if (!columnName.Equals(customGeometryColumnName, StringComparison.CurrentCultureIgnoreCase))
                {
                    columnValues.Add(returningColumnsList[i], dataReader[i].ToString());
                }
                else
                {
                    if (dataReader.GetDataTypeName(i).Equals("VarBinary", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (dataReader[i] != DBNull.Value)
                        {
                            well = (byte[])dataReader[i];
                        }
                        else
                        {
                            well = new byte[0];
                        }
                    }
                }
            }

            return new Feature(well, featureId, columnValues);
        }

        /// <summary>
        /// Creates a single feature from a database row.
        /// </summary>
        /// <param name="dataReader">
        /// A DataReader object to be read to retrieve the next available row in a result set.
        /// </param>
        /// <example>
        /// <code source="..\..\Source\CSharp.Desktop\Samples\SampleCode.cs" region="GetFeature" lang="C#" title="C# GetFeature Sample" />
        /// <code source="..\..\Source\VisualBasic.Desktop\Samples\SampleCode.vb" region="GetFeature" lang="VisualBasic" title="VisualBasic GetFeature Sample" />
        /// </example>
        private Feature GetFeature(SqlDataReader dataReader)
        {
            string featureId = null;
            byte[] well = null;
            Dictionary<string, string> columnValues = new Dictionary<string, string>();
            for (int i = 0; i < dataReader.FieldCount; i++)
            {
                string columnName = dataReader.GetName(i);
                if (columnName.Equals(featureIdColumn, StringComparison.CurrentCultureIgnoreCase))
                {
                    string id = dataReader[i].ToString();
                    featureId = id;
                    columnValues.Add(columnName, id);
                }
                else if (!columnName.Equals(customGeometryColumnName, StringComparison.CurrentCultureIgnoreCase))
                {
                    columnValues.Add(columnName, dataReader[i].ToString());
                }
                else
                {
                    if (dataReader.GetDataTypeName(i).Equals("VarBinary", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (dataReader[i] != DBNull.Value)
                        {
                            well = (byte[])dataReader[i];
                        }
                        else
                        {
                            well = new byte[0];
                        }
                    }
                }
            }

            return new Feature(well, featureId, columnValues);
        }

        /// <summary>
        /// Adds all of the features in an add buffer to a database.
        /// </summary>
        /// <param name="addBuffer">
        /// A Dictionary containing the features to add to the database.
        /// </param>
        /// <param name="result">
        /// A TransactionResult object tracking the result of the transaction.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We shouldn't throw exception , and we will clearly returen the exception and the result in transaction result.")]
        private void ProcessAddBuffer(Dictionary<string, Feature> addBuffer, TransactionResult result)
        {
            foreach (Feature feature in addBuffer.Values)
            {
                try
                {
                    InsertFeature(feature);
                    result.TotalSuccessCount += 1;
                }
                catch (Exception ex)
                {
                    result.FailureReasons.Add(feature.Id, ex.Message); ;
                    result.TotalFailureCount += 1;
                }
            }
        }

        /// <summary>
        /// Deletes features from the database.
        /// </summary>
        /// <param name="deleteBuffer">
        /// A buffer containing the features of the features to delete.
        /// </param>
        /// <param name="transactionResult">
        /// A transaction result object storing the results of the transaction.
        /// </param>
        private void ProcessDeleteBuffer(Collection<string> deleteBuffer, TransactionResult transactionResult)
        {
            if (deleteBuffer.Count == 0)
                return;

            StringBuilder sqlEx = new StringBuilder();
            sqlEx.Append("DELETE FROM " + tableName + " WHERE (");
            sqlEx.Append(featureIdColumn + "='" + EscapeSqlValue(deleteBuffer[0]) + "'");
            for (int i = 1; i < deleteBuffer.Count; i++)
            {
                sqlEx.Append(" OR " + featureIdColumn + "='" + EscapeSqlValue(deleteBuffer[i]) + "'");
            }
            sqlEx.Append(");");
            string sql = sqlEx.ToString();

            SqlCommand command = null;
            try
            {
                command = GetSqlCommand(sql, ExecutingSqlStatementType.CommitTransactionEx);
                command.ExecuteNonQuery();
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
                transactionResult.TotalSuccessCount += deleteBuffer.Count;
            }
        }

        /// <summary>
        /// Edits all of the features in an edit buffer on the database.
        /// </summary>
        /// <param name="editBuffer">
        /// A Dictionary containing information about the features to edit.
        /// </param>
        /// <param name="transactionResult">
        /// A TransactionResult tracking the result of the transaction.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We shouldn't throw exception , and we will clearly returen the exception and the result in transaction result.")]
        private void ProcessEditBuffer(Dictionary<string, Feature> editBuffer, TransactionResult transactionResult)
        {
            foreach (string id in editBuffer.Keys)
            {
                try
                {
                    UpdateFeature(id, editBuffer[id]);
                    transactionResult.TotalSuccessCount += 1;
                }
                catch (Exception ex)
                {
                    transactionResult.FailureReasons.Add(id, ex.Message); ;
                    transactionResult.TotalFailureCount += 1;
                }
            }
        }

        /// <summary>
        /// Adds a feature to the feature source.
        /// </summary>
        /// <param name="feature">
        /// A Feature representing the feature to add to the database.
        /// </param>
        private void InsertFeature(Feature feature)
        {
            StringBuilder stringBuilderForStatement = new StringBuilder();
            stringBuilderForStatement.Append(string.Format(CultureInfo.InvariantCulture, "INSERT INTO {0} ({1}", tableName, customGeometryColumnName));
            if (feature.ColumnValues != null)
            {
                foreach (string key in feature.ColumnValues.Keys)
                {
                    string columnName = key;
                    if (string.Compare(columnName, customGeometryColumnName, true, CultureInfo.InvariantCulture) == 0)
                    { continue; }
                    stringBuilderForStatement.Append(",");
                    stringBuilderForStatement.Append(QuoteIdentifier(columnName));
                }
            }

            stringBuilderForStatement.Append(string.Format(CultureInfo.InvariantCulture, ") VALUES({0}::STGeomFromWKB(@{0},{1})", spatialDataType, srid));
            if (feature.ColumnValues != null)
            {
                foreach (string key in feature.ColumnValues.Keys)
                {
                    string columnName = key;
                    if (string.Compare(columnName, customGeometryColumnName, true, CultureInfo.InvariantCulture) == 0)
                    { continue; }
                    else
                    {
                        if (string.Compare(columnName, featureIdColumn, true, CultureInfo.InvariantCulture) == 0)
                        {
                            if (!string.IsNullOrEmpty(feature.ColumnValues[featureIdColumn]))
                            {
                                stringBuilderForStatement.Append(",'" + EscapeSqlValue(feature.ColumnValues[featureIdColumn]) + "'");
                            }
                            else
                            {
                                stringBuilderForStatement.Append(",'" + EscapeSqlValue(feature.Id) + "'");
                            }
                        }
                        else
                        {
                            stringBuilderForStatement.Append(",'" + EscapeSqlValue(feature.ColumnValues[columnName]) + "'");
                        }
                    }
                }
            }
            stringBuilderForStatement.Append(");");
            string sqlEx = stringBuilderForStatement.ToString();

            SqlCommand command = null;
            try
            {
                command = GetSqlCommand(sqlEx, ExecutingSqlStatementType.CommitTransactionEx);

                command.Parameters.Add(spatialDataType.ToString(), SqlDbType.VarBinary);
                command.Parameters[spatialDataType.ToString()].Value = feature.GetWellKnownBinary();

                command.ExecuteNonQuery();
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
            }
        }

        /// <summary>
        /// Updates a feature into the database with the specific id.
        /// </summary>
        /// <param name="id">
        /// A System.String object specifies the feature Id which need to be updated.
        /// </param>
        /// <param name="feature">
        /// A Feature which contain the content that need to be updated.
        /// </param>
        [SuppressMessage("Microsoft.Performance", "CA1818:DoNotConcatenateStringsInsideLoops", Justification = "This code is reserved for debugging and for future use.")]
        private void UpdateFeature(string id, Feature feature)
        {
            StringBuilder stringBuilderForStatement = new StringBuilder();
            stringBuilderForStatement.Append(string.Format(CultureInfo.InvariantCulture, "UPDATE {0} SET {1}={2}::STGeomFromWKB(@{2},{3})", tableName, customGeometryColumnName, spatialDataType, srid));
            if (feature.ColumnValues != null)
            {
                foreach (string key in feature.ColumnValues.Keys)
                {
                    string columnName = key;
                    if (string.Compare(columnName, customGeometryColumnName, true, CultureInfo.InvariantCulture) == 0)
                    { continue; }
                    else if (string.Compare(columnName, featureIdColumn, true, CultureInfo.InvariantCulture) == 0)
                    {
                        continue;
                    }
                    else
                    {
                        stringBuilderForStatement.Append("," + QuoteIdentifier(columnName) + "='" + EscapeSqlValue(feature.ColumnValues[columnName]) + "'");
                    }
                }
            }
            stringBuilderForStatement.Append(" WHERE " + featureIdColumn + "='" + EscapeSqlValue(id) + "'");
            stringBuilderForStatement.Append(";");
            string sqlEx = stringBuilderForStatement.ToString();

            SqlCommand command = null;
            try
            {
                command = GetSqlCommand(sqlEx, ExecutingSqlStatementType.CommitTransactionEx);
                command.Parameters.Add(spatialDataType.ToString(), SqlDbType.VarBinary);
                command.Parameters[spatialDataType.ToString()].Value = feature.GetWellKnownBinary();
                command.CommandTimeout = commandTimeout;
                command.ExecuteNonQuery();
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets the collection of the features from the specified relationship for the bounding box.
        /// </summary>
        /// <param name="boundingBox">
        /// Specifies the bounding box to use in the query.
        /// </param>
        /// <param name="queryType">
        /// Specifies the relationship for querying features by bounding box.
        /// </param>
        /// <param name="returningColumnNames">
        /// Indicates the collection of the columns in the features to retrieve.
        /// </param>
        private Collection<Feature> GetFeaturesByBoundingBox(RectangleShape boundingBox, QueryType queryType, IEnumerable<string> returningColumnNames)
        {
            Collection<Feature> result = new Collection<Feature>();

            string queryCondition = GetSpatialQueryCondition(queryType);

            List<string> returningColumnsList = returningColumnNames == null ? new List<string>() : new List<string>(returningColumnNames);
            if (!returningColumnsList.Contains(customGeometryColumnName))
                returningColumnsList.Add(customGeometryColumnName);

            string additionTableIndexString = "";

            if (CheckIndexExist() == MsSql2008IndexStatus.HasIndex)
            {
                string indexName = GetIndexName()[0];
                if (spatialDataType == SpatialDataType.Geometry || queryType == QueryType.Intersects || queryType == QueryType.Disjoint || queryType == QueryType.TopologicalEqual)
                {
                    additionTableIndexString = " with(index(" + indexName + "))";
                }
            }
            string sqlStatement = "SELECT " + BuildSelectColumnsString(returningColumnsList) + " FROM " + tableName + additionTableIndexString + " " + queryCondition + ";";

            SqlCommand command = null;
            SqlDataReader dataReader = null;
            try
            {
                if (queryType == QueryType.Intersects)
                {
                    command = GetSqlCommand(sqlStatement, ExecutingSqlStatementType.GetFeaturesInsideBoundingBoxEx);
                }
                else if (queryType == QueryType.Disjoint)
                {
                    sqlStatement = sqlStatement.Replace(additionTableIndexString, "");
                    command = GetSqlCommand(sqlStatement, ExecutingSqlStatementType.GetFeaturesOutsideBoundingBox);
                }

                if (spatialDataType == SpatialDataType.Geometry)
                {
                    command.Parameters.Add(spatialDataType.ToString(), SqlDbType.VarBinary);
                    command.Parameters[spatialDataType.ToString()].Value = GetCorrectRingOrientationWkb(boundingBox);
                }
                else
                {
                    command.Parameters.Add(spatialDataType.ToString(), SqlDbType.VarChar);
                    RectangleShape boundingBoxForFilter = null;

                    if (boundingBoxChanged)
                    {
                        boundingBoxForFilter = GetBoundingBoxCore();
                        if (command.Connection.State == ConnectionState.Closed)
                        {
                            command.Connection.Open();
                        }
                    }
                    else
                    {
                        boundingBoxForFilter = (RectangleShape)currentBoundingBox.CloneDeep();
                    }

                    command.Parameters[spatialDataType.ToString()].Value = GetCorrectRingOrientationWkt(boundingBoxForFilter.GetIntersection(boundingBox));
                }

                dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    result.Add(GetFeature(dataReader));
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("MakeValid") || (ex.InnerException != null && ex.InnerException.Message.Contains("MakeValid")))
                    throw new ArgumentException(ExceptionDescription.InvalidGeometryInMsSqlForSpatialQuery, ex.InnerException);
                throw ex;
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
                if (dataReader != null) { dataReader.Dispose(); }
            }
            return result;
        }

        /// <summary>
        /// Gets the collection of the features from the specific spatial relationship from the targeting shape.
        /// </summary>
        /// <param name="targetShape">
        /// Specifies the targeting shape to use in the query.
        /// </param>
        /// <param name="queryType">
        /// Specifies the relationship for querying features by spatial type.
        /// </param>
        /// <param name="returningColumnNames">
        /// A Collection of column names to return.
        /// </param>
        private Collection<Feature> GetFeaturesBySpatialQuery(BaseShape targetShape, QueryType queryType, IEnumerable<string> returningColumnNames)
        {
            Collection<Feature> result = new Collection<Feature>();

            string queryCondition = GetSpatialQueryCondition(queryType);

            List<string> returningColumnsList = returningColumnNames == null ? new List<string>() : new List<string>(returningColumnNames);
            if (!returningColumnsList.Contains(customGeometryColumnName))
                returningColumnsList.Add(customGeometryColumnName);

            string additionTableIndexString = "";

            if (CheckIndexExist() == MsSql2008IndexStatus.HasIndex)
            {
                string indexName = GetIndexName()[0];
                if (spatialDataType == SpatialDataType.Geometry || queryType == QueryType.Disjoint || queryType == QueryType.Intersects || queryType == QueryType.TopologicalEqual)
                {
                    additionTableIndexString = " with(index(" + indexName + "))";
                }
            }

            string sqlStatement = "SELECT " + BuildSelectColumnsString(returningColumnsList) + " FROM " + tableName + additionTableIndexString + " " + queryCondition + ";";

            SqlCommand command = null;
            SqlDataReader dataReader = null;
            try
            {
                if (queryType == QueryType.Crosses || queryType == QueryType.Disjoint)
                {
                    sqlStatement = sqlStatement.Replace(additionTableIndexString, "");
                }
                command = GetSqlCommand(sqlStatement, ExecutingSqlStatementType.ExecuteSpatialQuery);

                if (spatialDataType == SpatialDataType.Geometry)
                {
                    command.Parameters.Add(spatialDataType.ToString(), SqlDbType.VarBinary);
                    command.Parameters[spatialDataType.ToString()].Value = targetShape.GetWellKnownBinary(RingOrder.Counterclockwise);
                }
                else
                {
                    command.Parameters.Add(spatialDataType.ToString(), SqlDbType.VarChar);
                    command.Parameters[spatialDataType.ToString()].Value = targetShape.GetWellKnownText(RingOrder.Counterclockwise);
                }

                dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    result.Add(GetFeature(dataReader));
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("MakeValid") || (ex.InnerException != null && ex.InnerException.Message.Contains("MakeValid")))
                    throw new ArgumentException(ExceptionDescription.InvalidGeometryInMsSqlForSpatialQuery, ex.InnerException);
                throw ex;
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
                if (dataReader != null) { dataReader.Dispose(); }
            }
            return result;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The boundingBoxPolygon should not be disposed in the end of this function.")]
        private static byte[] GetCorrectRingOrientationWkb(RectangleShape boundingBox)
        {
            PolygonShape boundingBoxPolygon = new PolygonShape();
            boundingBoxPolygon.OuterRing.Vertices.Add(new Vertex(boundingBox.UpperLeftPoint.X, boundingBox.UpperLeftPoint.Y));
            boundingBoxPolygon.OuterRing.Vertices.Add(new Vertex(boundingBox.UpperLeftPoint.X, boundingBox.LowerRightPoint.Y));
            boundingBoxPolygon.OuterRing.Vertices.Add(new Vertex(boundingBox.LowerRightPoint.X, boundingBox.LowerRightPoint.Y));
            boundingBoxPolygon.OuterRing.Vertices.Add(new Vertex(boundingBox.LowerRightPoint.X, boundingBox.UpperLeftPoint.Y));
            boundingBoxPolygon.OuterRing.Vertices.Add(new Vertex(boundingBox.UpperLeftPoint.X, boundingBox.UpperLeftPoint.Y));

            return boundingBoxPolygon.GetWellKnownBinary();
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The boundingBoxPolygon should not be disposed in the end of this function.")]
        private static string GetCorrectRingOrientationWkt(RectangleShape boundingBox)
        {
            PolygonShape boundingBoxPolygon = new PolygonShape();
            boundingBoxPolygon.OuterRing.Vertices.Add(new Vertex(boundingBox.UpperLeftPoint.X, boundingBox.UpperLeftPoint.Y));
            boundingBoxPolygon.OuterRing.Vertices.Add(new Vertex(boundingBox.UpperLeftPoint.X, boundingBox.LowerRightPoint.Y));
            boundingBoxPolygon.OuterRing.Vertices.Add(new Vertex(boundingBox.LowerRightPoint.X, boundingBox.LowerRightPoint.Y));
            boundingBoxPolygon.OuterRing.Vertices.Add(new Vertex(boundingBox.LowerRightPoint.X, boundingBox.UpperLeftPoint.Y));
            boundingBoxPolygon.OuterRing.Vertices.Add(new Vertex(boundingBox.UpperLeftPoint.X, boundingBox.UpperLeftPoint.Y));

            if (Math.Abs(boundingBoxPolygon.OuterRing.Vertices[3].X - boundingBoxPolygon.OuterRing.Vertices[0].X) > 180
                || Math.Abs(boundingBoxPolygon.OuterRing.Vertices[0].Y - boundingBoxPolygon.OuterRing.Vertices[1].Y) > 90)
            {
                boundingBoxPolygon.OuterRing.Vertices[1] = new Vertex(boundingBox.LowerRightPoint.X, boundingBox.UpperLeftPoint.Y);
                boundingBoxPolygon.OuterRing.Vertices[3] = new Vertex(boundingBox.UpperLeftPoint.X, boundingBox.LowerRightPoint.Y);
            }

            return boundingBoxPolygon.GetWellKnownText();
        }

        /// <summary>
        /// Returns a SqlCommand item for the specific kind of statement. This method should only be called when the FeatureSource needs to execute a sql 
        /// statement on the SqlServer2008 database.
        /// </summary>
        /// <param name="sqlStatement">
        /// The sql statement.
        /// </param>
        /// <param name="sqlStatementType">
        /// The type of sql statement.
        /// </param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The command returned will be dispose in the method.")]
        private SqlCommand GetSqlCommand(string sqlStatement, ExecutingSqlStatementType sqlStatementType)
        {
            if (sqlStatementType == ExecutingSqlStatementType.GetSpatialDataType || sqlStatementType == ExecutingSqlStatementType.GetColumns
                || sqlStatementType == ExecutingSqlStatementType.BuildIndex || sqlStatementType == ExecutingSqlStatementType.ExecuteNonQuery || sqlStatementType == ExecutingSqlStatementType.ExecuteQuery)
            {
                //no need to change sql statement
            }
            else
            {
                if (!string.IsNullOrEmpty(whereClause))
                {
                    sqlStatement = sqlStatement.Replace(';', ' ');
                    if (sqlStatement.ToUpper(CultureInfo.InvariantCulture).Contains("WHERE"))
                    {
                        string whereClauseUpper = whereClause.ToUpper(CultureInfo.InvariantCulture);
                        int whereStringIndex = whereClauseUpper.IndexOf("WHERE");
                        if (whereStringIndex >= 0)
                        {
                            whereClauseUpper = whereClauseUpper.Remove(whereStringIndex, 5);
                            whereClauseUpper = whereClauseUpper.Insert(whereStringIndex, "AND (") + ")";

                        }

                        if (sqlStatementType == ExecutingSqlStatementType.GetBoundingBox)
                        {
                            sqlStatement = sqlStatement.Replace("WHERE", "WHERE 1=1 " + whereClauseUpper + " AND");
                        }
                        else
                        {
                            sqlStatement = sqlStatement + " " + whereClauseUpper;
                        }
                    }
                    else
                    {
                        sqlStatement = sqlStatement + " " + whereClause;
                    }

                    sqlStatement += ";";
                }
            }

            ExecutingSqlStatementMsSql2008FeatureSourceEventArgs argsOfExecutingSqlStatement = new ExecutingSqlStatementMsSql2008FeatureSourceEventArgs(sqlStatement, sqlStatementType);
            OnExecutingSqlStatement(argsOfExecutingSqlStatement);

            if (connection.State == ConnectionState.Closed) { connection.Open(); }
            return new SqlCommand(argsOfExecutingSqlStatement.SqlStatement, connection) { CommandTimeout = commandTimeout };
        }

        /// <summary>
        /// Return a string that represents a SQL statement for GetBoundingBox on geometry.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "We will perform the query here and the design for awhile.")]
        private string GetGeometrySqlForGetBoundingBox()
        {
            StringBuilder sqlEx = new StringBuilder();
            sqlEx.Append("DECLARE @polygon01 geometry;");
            sqlEx.AppendFormat(CultureInfo.InvariantCulture,
                                             "select Top 1 @polygon01 = {1} from {0} WHERE {1} is not null;", tableName, customGeometryColumnName);
            sqlEx.AppendFormat(CultureInfo.InvariantCulture,
                                             "Select @polygon01 = @polygon01.STUnion({1}.STEnvelope()).STEnvelope() from {0} WHERE {1} is not null;", tableName, customGeometryColumnName);
            sqlEx.Append("select @polygon01.STAsBinary()");

            return sqlEx.ToString();
        }

        /// <summary>
        /// Return a string that represents a SQL statement for GetBoundingBox on geography.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "We will perform the query here and the design for awhile.")]
        private string GetGeographySqlForGetBoundingBox()
        {
            StringBuilder sqlEx = new StringBuilder();
            sqlEx.Append("DECLARE @polygon01 geometry;");
            sqlEx.AppendFormat("SELECT TOP 1 @polygon01 = geometry::STGeomFromWKB({1}.STAsBinary(),4326) FROM {0} WHERE {1} IS NOT NULL;",
                                            tableName, customGeometryColumnName);
            sqlEx.AppendFormat("SELECT @polygon01 = @polygon01.STUnion(geometry::STGeomFromWKB({1}.STAsBinary(),4326).STEnvelope()).STEnvelope() FROM {0} WHERE {1} IS NOT NULL;",
                                            tableName, customGeometryColumnName);
            sqlEx.Append("SELECT @polygon01.STAsBinary();");

            return sqlEx.ToString();
        }

        /// <summary>
        /// Gets the spatial data type that is supported by the connectionString.
        /// </summary>
        private SpatialDataType GetSpatialDataType()
        {
            string spatialType = string.Empty;
            string sqlCommand = string.Format(CultureInfo.InvariantCulture,
                                                                        "SELECT allTypes.name FROM sys.columns allColumns, sys.types allTypes, sys.all_views allViews WHERE allColumns.object_id=allViews.object_id AND allColumns.user_type_id=allTypes.user_type_id AND allTypes.system_type_id=240 AND allViews.name='{0}'" +
                                                                        "union " +
                                                                        "SELECT allTypes.name FROM sys.columns allColumns, sys.tables allTables, sys.types allTypes WHERE allColumns.object_id=allTables.object_id AND allColumns.user_type_id=allTypes.user_type_id AND allTypes.system_type_id=240 AND allTables.name='{0}'", tableName);
            SqlCommand command = null;
            SqlDataReader reader = null;
            try
            {
                if (!spatialDataTypeRetrived)
                {
                    command = GetSqlCommand(sqlCommand, ExecutingSqlStatementType.GetSpatialDataType);
                    reader = command.ExecuteReader();
                    if (reader.Read())
                    {
                        spatialType = reader.GetValue(0).ToString();
                    }
                }
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
                if (reader != null) { reader.Dispose(); }
            }

            SpatialDataType result;
            switch (spatialType)
            {
                case "geometry":
                    result = SpatialDataType.Geometry;
                    break;

                case "geography":
                    result = SpatialDataType.Geography;
                    break;
                default:
                    result = SpatialDataType.Geometry;
                    break;
            }
            spatialDataTypeRetrived = true;
            return result;
        }

        /// <summary>
        /// Verify whether the index is exist.
        /// </summary>
        private MsSql2008IndexStatus CheckIndexExist()
        {
            if (indexStatus != MsSql2008IndexStatus.Unknown)
                return indexStatus;

            string sqlCommand = string.Format(CultureInfo.InvariantCulture,
                                                                        "SELECT sys.tables.name from sys.spatial_index_tessellations, sys.tables where sys.tables.name='{0}' AND sys.tables.object_id=sys.spatial_index_tessellations.object_id", tableName);

            SqlCommand command = null;
            SqlDataReader reader = null;
            MsSql2008IndexStatus hasIndex = MsSql2008IndexStatus.Unknown;
            try
            {
                command = GetSqlCommand(sqlCommand, ExecutingSqlStatementType.BuildIndex);
                reader = command.ExecuteReader();

                hasIndex = (reader.HasRows ? MsSql2008IndexStatus.HasIndex : MsSql2008IndexStatus.NoIndex);
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
                if (reader != null) { reader.Dispose(); }
            }
            return hasIndex;
        }

        /// <summary>
        /// Builds an index on the connected table.
        /// </summary>
        private void BuildIndex()
        {
            if (spatialDataType == SpatialDataType.Geometry)
            {
                BuildIndexForGeometry();
            }
            else
            {
                BuildIndexForGeography();
            }
        }

        /// <summary>
        /// Builds an index on the connected table for Geometry.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "We will perform the query here and the design for awhile.")]
        private void BuildIndexForGeometry()
        {
            RectangleShape extent = GetBoundingBoxCore();
            string sqlCommand = string.Format(CultureInfo.InvariantCulture,
                                                                        "CREATE SPATIAL INDEX geom_sidx ON {0}({1}) WITH (BOUNDING_BOX=({2},{3},{4},{5}),GRIDS=(LOW,LOW,MEDIUM,HIGH));", tableName, customGeometryColumnName, extent.UpperLeftPoint.X, extent.LowerRightPoint.Y, extent.LowerRightPoint.X, extent.UpperLeftPoint.Y);
            SqlCommand command = null;
            try
            {
                command = GetSqlCommand(sqlCommand, ExecutingSqlStatementType.BuildIndex);
                command.CommandTimeout = 1000000;
                command.ExecuteNonQuery();
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds an index on the connected table for Geography.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "We will perform the query here and the design for awhile.")]
        private void BuildIndexForGeography()
        {
            string sqlCommand = string.Format(CultureInfo.InvariantCulture,
                                                                        "CREATE SPATIAL INDEX geom_sidx ON {0}({1}) WITH (GRIDS=(LOW,LOW,MEDIUM,HIGH));", tableName, customGeometryColumnName);
            SqlCommand command = null;
            try
            {
                command = GetSqlCommand(sqlCommand, ExecutingSqlStatementType.BuildIndex);
                command.ExecuteNonQuery();
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets the list of index.
        /// </summary>
        private Collection<string> GetIndexName()
        {
            Collection<string> result = new Collection<string>();
            string sqlCommand = string.Format(CultureInfo.InvariantCulture,
                                                                        "SELECT sys.indexes.name from sys.indexes, sys.tables where sys.tables.name='{0}' AND sys.tables.object_id=sys.indexes.object_id AND sys.indexes.type_desc='SPATIAL';", tableName);
            SqlCommand command = null;
            SqlDataReader reader = null;
            try
            {
                command = GetSqlCommand(sqlCommand, ExecutingSqlStatementType.BuildIndex);
                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    result.Add((string)reader[0]);
                }
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
                if (reader != null) { reader.Dispose(); }
            }
            return result;
        }

        /// <summary>
        /// Drops the indexes on the table.
        /// </summary>
        private void DropIndexes(Collection<string> indexNames)
        {
            if (indexNames.Count == 0)
                return;

            //build drop index sqlStatment
            string statement = "DROP INDEX";
            for (int i = 0; i < indexNames.Count; i++)
            {
                if (i != 0) { statement += ","; }
                statement += " " + indexNames[i] + " ON " + tableName;
            }
            statement += ";";

            SqlCommand command = null;
            try
            {
                command = GetSqlCommand(statement, ExecutingSqlStatementType.BuildIndex);
                command.ExecuteNonQuery();
            }
            finally
            {
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns a value that indicates whether the IEnumberable(string) object is empty or is a null reference.
        /// </summary>
        /// <param name="values">
        /// An IEnumerable(string) object to test.
        /// </param>
        private static bool IsEmptyOrNull(IEnumerable<string> values)
        {
            bool result = true;
            if (values != null)
            {
                foreach (string value in values)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Doubles the single quotes of a value so it can be placed inside a quoted sql literal.
        /// </summary>
        /// <param name="value">
        /// The value to place inside the literal.
        /// </param>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Wraps a column name in brackets, doubling any closing bracket it contains.
        /// </summary>
        /// <param name="name">
        /// The column name to wrap.
        /// </param>
        private static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Determines whether the specific table is exist in the database.
        /// </summary>
        private static bool IsTableExist(string tableName, string connectionString)
        {
            string commandText = string.Format(CultureInfo.InvariantCulture,
                                                                        "SELECT ISNULL(OBJECTPROPERTY(OBJECT_ID('{0}'), 'IsUserTable'), 0)", tableName);
            SqlConnection connection = null;
            SqlCommand command = null;
            bool result = false;

            try
            {
                connection = new SqlConnection(connectionString);
                command = new SqlCommand(commandText, connection);
                command.Connection.Open();
                object isTableExist = command.ExecuteScalar();
                if (isTableExist != null)
                {
                    result = (int)isTableExist == 1;
                }

            }
            finally
            {
                if (command != null)
                {
                    command.Connection.Close();
                    command.Dispose();
                }
                if (connection != null) { connection.Dispose(); }
            }
            return result;
        }

        /// <summary>
        /// Sets the Spatial Reference System Identifier.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "We will perform the query here and the design for awhile.")]
        private void SetSRID()
        {
            SqlCommand command = null;
            SqlDataReader reader = null;
            try
            {
                command =
                    this.GetSqlCommand(string.Format(MsSql2008FeatureSource.querySRIDStatement, this.CustomGeometryColumnName, this.tableName),
                                                ExecutingSqlStatementType.ExecuteScalar);
                command.CommandTimeout = commandTimeout;
                command.Prepare();

                reader = command.ExecuteReader();
                if (reader.Read())
                {
                    int ret = -1;
                    if (reader[0] != System.DBNull.Value)
                        if (int.TryParse(reader[0].ToString(), out ret))
                            this.srid = ret;
                }
                else
                {
                    this.srid = 0;
                }
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
                if (command != null)
                {
                    if (databaseConnectionMode != DatabaseConnectionMode.KeepOpen)
                    {
                        command.Connection.Close();
                    }
                    command.Dispose();
                }
            }
        }

        /// <summary>
        /// Drops the specific table into the connectionString.
        /// </summary>
        /// <param name="tableName">
        /// Specifies the table name to be deleted in the database.
        /// </param>
        /// <param name="connectionString">
        /// Target connectionString to be dropped.
        /// </param>
        private static void DropTable(string tableName, string connectionString)
        {
            string sqlCommand = "DROP TABLE " + tableName;

            SqlConnection sqlConnection = new SqlConnection(connectionString);
            SqlCommand command = new SqlCommand(sqlCommand, sqlConnection);

            try
            {
                command.Connection.Open();
                command.ExecuteNonQuery();
            }
            finally
            {
                if (command != null)
                {
                    command.Connection.Close();
                    command.Dispose();

                }
                if (sqlConnection != null) { sqlConnection.Dispose(); }
            }
        }
        #endregion
    }
}
