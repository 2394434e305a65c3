/*
 * Event data holding a SQL statement string together with its ExecutingSqlStatementType, marked
 * serializable.
 */
using System;
using System.Reflection;
namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public class ExecutingSqlStatementOracleFeatureSourceEventArgs : EventArgs
    {
        #region Fields

        [Obfuscation(Exclude = true)]
        private string sqlStatement;
        [Obfuscation(Exclude = true)]
        private ExecutingSqlStatementType executingSqlStatementType;

        #endregion

        #region Constructors

        /// <summary>
        /// The statement type defaults to ExecutingSqlStatementType.Unknown through the
        /// two-argument constructor, and nothing here checks the statement for null.
        /// </summary>
        public ExecutingSqlStatementOracleFeatureSourceEventArgs(string sqlStatement)
            : this(sqlStatement, ExecutingSqlStatementType.Unknown)
        {
            this.sqlStatement = sqlStatement;
        }

        public ExecutingSqlStatementOracleFeatureSourceEventArgs(string sqlStatement, ExecutingSqlStatementType sqlStatementType)
        {
            this.sqlStatement = sqlStatement;
            executingSqlStatementType = sqlStatementType;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Both properties have public setters, so any code holding this instance can replace the
        /// statement or its type after construction.
        /// </summary>
        public string SqlStatement
        {
            get { return sqlStatement; }
            set { sqlStatement = value; }
        }

        public ExecutingSqlStatementType ExecutingSqlStatementType
        {
            get { return executingSqlStatementType; }
            set { executingSqlStatementType = value; }
        }
        #endregion
    }
}
