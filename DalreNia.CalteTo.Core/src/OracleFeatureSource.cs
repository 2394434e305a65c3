using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a collection of spatial data in oracle database.
    /// </summary>
    /// <remarks>
    /// A feature is a geographical representation of a thing in the real world.  And, a feature source similar to the database
    /// to store the features.
    /// </remarks>  
    [Serializable]
    public class OracleFeatureSource : FeatureSource
    {
        [Obfuscation(Exclude = true)]
        private object oracleWrapper;

        [Obfuscation(Exclude = true)]
        private Type type;

        [Obfuscation(Exclude = true)]
        private BindingFlags flags;

        [Obfuscation(Exclude = true)]
        private Assembly assembly;

        private static readonly object assemblyResolveLock = new object();

        private static bool assemblyResolveRegistered;

        /// <summary>
        /// Initializes a new instance of the <see cref="OracleFeatureSource"/> class.
        /// </summary>
        public OracleFeatureSource()
            : this(string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OracleFeatureSource"/> class.
        /// </summary>
        /// <param name="connectionString">The info of oracle database which contains user Id, password, and datasource.</param>
        /// <param name="tableName">Table name of feature source.</param>
        /// <param name="featureIdColumn">The name of feature id column.</param>
        public OracleFeatureSource(string connectionString, string tableName, string featureIdColumn)
            : this(connectionString, tableName, featureIdColumn, DatabaseConnectionMode.Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OracleFeatureSource"/> class.
        /// </summary>
        /// <param name="connectionString">The info of oracle database which contains user Id, password, and datasource.</param>
        /// <param name="tableName">Table name of feature source.</param>
        /// <param name="featureIdColumn">The name of feature id column.</param>
        /// <param name="databaseConnectionMode">Oracle database connection mode.</param>
        public OracleFeatureSource(string connectionString, string tableName, string featureIdColumn, DatabaseConnectionMode databaseConnectionMode)
        {
            // Registered before the wrapper is loaded so that, when the wrapper asks for its own
            // dependencies, the runtime can find them beside it rather than only in the
            // application folder. The handler is added to the application domain only once.
            lock (assemblyResolveLock)
            {
                if (!assemblyResolveRegistered)
                {
                    AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                    assemblyResolveRegistered = true;
                }
            }

            // Every property below reads or writes a private instance field of the wrapper by its
            // name. These flags must match how the wrapper declares those fields. If a field is
            // renamed, GetField returns null and the accessor throws.
            flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // LoadFile needs an absolute path. The path chosen matches the bitness of the current
            // process, as worked out in GetAssemblyPath.
            assembly = Assembly.LoadFile(GetAssemblyPath());

            type = assembly.GetType("OracleApiWrapper.OracleApiWrapper");
            object[] parameters = new object[] { connectionString, tableName, featureIdColumn, databaseConnectionMode };

            // The argument order must match a wrapper constructor that takes the connection
            // string, table name, id column and connection mode. CreateInstance picks the
            // constructor from these runtime types, so a mismatch fails here at run time rather
            // than when compiling.
            oracleWrapper = assembly.CreateInstance("OracleApiWrapper.OracleApiWrapper", true, BindingFlags.Default, null, parameters, CultureInfo.InvariantCulture, null);
        }

        /// <summary>
        /// Called for any assembly the runtime cannot find on its own. Requests for
        /// Oracle.DataAccess are sent to that file in the wrapper's folder. Requests for the wrapper
        /// are answered with the wrapper assembly itself, and any other request gets null. GetAssemblyPath throws ArgumentException when
        /// no folder holds the wrapper, and that exception comes out of the resolve.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var assembyPath = GetAssemblyPath();
            if (args.Name.Contains("Oracle.DataAccess"))
            {
                // Keeping the trailing backslash (index + 1) places the new file name in the same
                // folder. For example, ...\OracleX64\OracleApiWrapperX64.dll becomes
                // ...\OracleX64\Oracle.DataAccess.dll.
                var index = assembyPath.LastIndexOf("\\");
                var path = assembyPath.Substring(0, index + 1);
                assembyPath = path + "Oracle.DataAccess.dll";
            }
            else if (!string.Equals(new AssemblyName(args.Name).Name, AssemblyName.GetAssemblyName(assembyPath).Name, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return Assembly.LoadFile(assembyPath);
        }

        /// <summary>
        /// Occurs before the sql statement is executed.
        /// </summary>
        public event EventHandler<ExecutingSqlStatementOracleFeatureSourceEventArgs> ExecutingSqlStatement
        {
            // Handlers are attached directly to the wrapper's event of the same name, so they run
            // whenever the wrapper raises it. The handler type must match the one the wrapper's
            // event declares.
            add
            {
                EventInfo eventInfo = type.GetEvent("ExecutingSqlStatement");
                eventInfo.AddEventHandler(oracleWrapper, value);
            }
            remove
            {
                EventInfo eventInfo = type.GetEvent("ExecutingSqlStatement");
                eventInfo.RemoveEventHandler(oracleWrapper, value);
            }
        }

        /// <summary>
        /// Gets whether the featuresource can execute SqlQuery.
        /// </summary>
        protected override bool CanExecuteSqlQueryCore
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets command's timeout time.
        /// </summary>
        public int CommandTimeout
        {
            get
            {
                var field = type.GetField("commandTimeout", flags);
                return (int)field.GetValue(oracleWrapper);
            }
            set
            {
                var field = type.GetField("commandTimeout", flags);
                field.SetValue(oracleWrapper, value);
            }
        }

        /// <summary>
        /// Gets or sets whether to seperate editing mode, and QueryTool mode.
        /// </summary>
        public DatabaseConnectionMode DatabaseConnectionMode
        {
            get
            {
                var field = type.GetField("databaseConnectionMode", flags);
                return (DatabaseConnectionMode)field.GetValue(oracleWrapper);
            }
            set
            {
                var field = type.GetField("databaseConnectionMode", flags);
                field.SetValue(oracleWrapper, value);
            }
        }

        /// <summary>
        /// Gets or sets connection string which contains user Id, password, and datasource.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                var field = type.GetField("connectionString", flags);
                return (string)field.GetValue(oracleWrapper);
            }
            set
            {
                var field = type.GetField("connectionString", flags);
                field.SetValue(oracleWrapper, value);

                // Each non-empty connection string asks the wrapper for the current user id and
                // stores it in the wrapper. A null or empty value leaves the earlier user id in
                // place.
                if (!string.IsNullOrEmpty(value))
                {
                    var method = type.GetMethod("GetCurrentUserId");
                    var userId = (string)method.Invoke(oracleWrapper, null);

                    type.GetField("userId", flags).SetValue(oracleWrapper, userId);
                }
            }
        }

        /// <summary>
        /// Gets or sets the table name of feature source.
        /// </summary>
        public string TableName
        {
            get
            {
                var field = type.GetField("tableName", flags);
                return (string)field.GetValue(oracleWrapper);
            }
            set
            {
                var field = type.GetField("tableName", flags);
                field.SetValue(oracleWrapper, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of feature id column.
        /// </summary>
        public string FeatureIdColumn
        {
            get
            {
                var field = type.GetField("featureIdColumn", flags);
                return (string)field.GetValue(oracleWrapper);
            }
            set
            {
                var field = type.GetField("featureIdColumn", flags);
                field.SetValue(oracleWrapper, value);
            }
        }

        /// <summary>
        /// Gets whether the Feature Source can be edited.
        /// </summary>
        public override bool IsEditable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets a whereclcause to filter features or which features to query.
        /// </summary>
        public string WhereClause
        {
            get
            {
                var field = type.GetField("whereClause", flags);
                return (string)field.GetValue(oracleWrapper);
            }
            set
            {
                var field = type.GetField("whereClause", flags);
                field.SetValue(oracleWrapper, value);
            }
        }

        /// <summary>
        /// Gets the GeometryType of the first feature.
        /// </summary>
        /// <returns>GeometryType of the first feature.</returns>
        protected override WellKnownType GetFirstFeaturesWellKnownTypeCore()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            
            var method = type.GetMethod("GetFirstGeometryType");
            return (WellKnownType)method.Invoke(oracleWrapper, null);
        }

        /// <summary>
        /// Execute non query.
        /// </summary>
        /// <param name="sqlStatement">Sql statement executed.</param>
        /// <returns>Rows affected.</returns>
        protected override int ExecuteNonQueryCore(string sqlStatement)
        {
            // Checks run in this order: argument, then capability, then open state. So a null or
            // empty statement is reported as a parameter error even when the source is closed.
            Validators.CheckParameterIsNotNullOrEmpty(sqlStatement, "sqlStatement");
            Validators.CheckFeatureSourceCanExecuteSqlQuery(CanExecuteSqlQuery);
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            var method = type.GetMethod("ExecuteNonQuery");
            // Because this goes through MethodInfo.Invoke, an exception thrown inside the wrapper
            // reaches callers wrapped in TargetInvocationException. The same holds for every other
            // forwarded call in this class.
            return (int)method.Invoke(oracleWrapper, new object[] { sqlStatement });
        }

        /// <summary>
        /// Execute sql statement and get query result.
        /// </summary>
        /// <param name="sqlStatement">Sql statement executed.</param>
        /// <returns>The result of sql execution. </returns>
        protected override DataTable ExecuteQueryCore(string sqlStatement)
        {
            Validators.CheckParameterIsNotNullOrEmpty(sqlStatement, "sqlStatement");
            Validators.CheckFeatureSourceCanExecuteSqlQuery(CanExecuteSqlQuery);
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            var method = type.GetMethod("ExecuteQuery");
            return (DataTable)method.Invoke(oracleWrapper, new object[] { sqlStatement });
        }

        /// <summary>
        /// Execute sql statement and get a single value as result.
        /// </summary>
        /// <param name="sqlStatement">Sql statement executed.</param>
        /// <returns>The single value returned by the sql execution.</returns>
        protected override object ExecuteScalarCore(string sqlStatement)
        {
            Validators.CheckParameterIsNotNullOrEmpty(sqlStatement, "sqlStatement");
            Validators.CheckFeatureSourceCanExecuteSqlQuery(CanExecuteSqlQuery);
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            var method = type.GetMethod("ExecuteScalar");
            return method.Invoke(oracleWrapper, new object[] { sqlStatement });
        }

        /// <summary>
        /// Open a database connect. This is must firstly called to open the data source before call other method. 
        /// </summary>
        protected override void OpenCore()
        {
            // Only the connection string is checked here. The table name and id column may still
            // be empty, and the wrapper's Open decides what happens then.
            Validators.CheckConnectStringIsNotNull(ConnectionString);
            
            var method = type.GetMethod("Open");
            method.Invoke(oracleWrapper, null);
        }

        /// <summary>
        /// Close database connect.
        /// </summary>
        protected override void CloseCore()
        {
        }

        /// <summary>
        /// Gets count of feature source's feature.
        /// </summary>
        /// <returns>Count of feature source's feature.</returns>
        protected override int GetCountCore()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            var method = type.GetMethod("GetCount");
            return (int)method.Invoke(oracleWrapper, null);
        }

        /// <summary>
        /// Get features whose position is inside given bounding box rectangle.
        /// </summary>
        /// <param name="boundingBox">Given bounding box midrange.</param>
        /// <param name="returningColumnNames">The name of column which should be returned.</param>
        /// <returns>A collection of features found.</returns>
        protected override Collection<Feature> GetFeaturesInsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            // The box must be non-null and valid before the open check runs, so a bad box is
            // reported first.
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            Validators.CheckParameterIsValid(boundingBox, "boundingBox");
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            
            var method = type.GetMethod("GetFeaturesInsideBoundingBox");
            return (Collection<Feature>)method.Invoke(oracleWrapper, new object[] { boundingBox, returningColumnNames });
        }

        /// <summary>
        /// Get features whose position is outside given bounding box rectangle.
        /// </summary>
        /// <param name="boundingBox">Given bounding box midrange.</param>
        /// <param name="returningColumnNames">The name of column which should be returned.</param>
        /// <returns>A collection of features found.</returns>
        protected override Collection<Feature> GetFeaturesOutsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            Validators.CheckParameterIsValid(boundingBox, "boundingBox");
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            
            var method = type.GetMethod("GetFeaturesOutsideBoundingBox");
            return (Collection<Feature>)method.Invoke(oracleWrapper, new object[] { boundingBox, returningColumnNames });
        }

        /// <summary>
        /// Process feature's transaction including AddFeature,UpdateFeature,DeleteFeature.
        /// </summary>
        /// <param name="transactions">The feature's change(Add,Update,Delete) collection.</param>
        /// <returns><see cref="TransactionResult"/></returns>
        protected override TransactionResult CommitTransactionCore(TransactionBuffer transactions)
        {
            // Committing needs an active transaction. This method does not check here that the
            // source is open.
            Validators.CheckFeatureSourceIsInTransaction(IsInTransaction);

            var method = type.GetMethod("CommitTransaction");
            return (TransactionResult)method.Invoke(oracleWrapper, new object[] { transactions });
        }

        /// <summary>
        /// Gets all the features of feature source.
        /// </summary>
        /// <param name="returningColumnNames">The name of column which should be returned.</param>
        /// <returns>A collection of feature.</returns>
        protected override Collection<Feature> GetAllFeaturesCore(IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            
            var method = type.GetMethod("GetAllFeatures");
            return (Collection<Feature>)method.Invoke(oracleWrapper, new object[] { returningColumnNames });
        }

        /// <summary>
        /// Gets all columns of a featuresource.
        /// </summary>
        /// <returns>All columns of a featuresource.</returns>
        protected override Collection<FeatureSourceColumn> GetColumnsCore()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            
            var method = type.GetMethod("GetColumns");
            return (Collection<FeatureSourceColumn>)method.Invoke(oracleWrapper, null);
        }

        /// <summary>
        /// Gets the bounding box of all features.
        /// </summary>
        /// <returns>Bounding box of all features.</returns>
        protected override RectangleShape GetBoundingBoxCore()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            
            var method = type.GetMethod("GetBoundingBox");
            return (RectangleShape)method.Invoke(oracleWrapper, null);
        }

        /// <summary>
        /// Gets subset of features by Id.
        /// </summary>
        /// <param name="returningColumnNames">The name of column which should be returned.</param>
        /// <param name="ids">The id of feature which needs to be founded.</param>
        /// <returns>Subset of features.</returns>
        protected override Collection<Feature> GetFeaturesByIdsCore(IEnumerable<string> ids, IEnumerable<string> returningColumnNames)
        {
            // Unlike the other queries, this one rejects null returning column names as well as
            // null ids.
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckParameterIsNotNull(ids, "ids");
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            
            var method = type.GetMethod("GetFeaturesByIds");
            return (Collection<Feature>)method.Invoke(oracleWrapper, new object[] { ids, returningColumnNames });
        }

        /// <summary>
        /// Build table's spatial index mode
        /// </summary>
        public void BuildIndex()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            // The parameterless form uses DoNotRebuild. The open check repeats inside the
            // overload, so the source must be open for both.
            BuildIndex(BuildIndexMode.DoNotRebuild);
        }
        
        /// <summary>
        /// Build table's spatial index mode
        /// </summary>
        public void BuildIndex(BuildIndexMode mode)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            
            var method = type.GetMethod("BuildIndex");
            method.Invoke(oracleWrapper, new object[] { mode });
        }

        /// <summary>
        /// Chooses the wrapper by pointer size: 4 bytes selects the 32-bit build under OracleX86,
        /// and any other size selects OracleX64. Folders are tried in the order the helper returns
        /// them, and the first one holding the file wins. Folder and file are joined by plain
        /// concatenation, so each folder must end with a separator.
        /// </summary>
        private static string GetAssemblyPath()
        {
            var platformPath = UnmanagedAssembliesHelper.GetAllPossibleFolders();

            var targetPath = string.Empty;
            if (IntPtr.Size == 4)
            {
                targetPath = "OracleX86\\OracleApiWrapperX86.dll";
            }
            else
            {
                targetPath = "OracleX64\\OracleApiWrapperX64.dll";
            }

            string assemblyPath = string.Empty;
            foreach (var path in platformPath)
            {
                if (File.Exists(path + targetPath))
                {
                    assemblyPath = path + targetPath;
                    break;
                }
            }

            if (string.IsNullOrEmpty(assemblyPath))
            {
                // Thrown when no candidate folder contains the wrapper. This stops the constructor
                // before any reflection runs.
                throw new ArgumentException("Oracle dependencies cannot be found.");
            }

            return assemblyPath;
        }
    }
}
