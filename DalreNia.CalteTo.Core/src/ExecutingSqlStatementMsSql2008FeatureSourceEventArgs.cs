using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Handed to handlers of MsSql2008FeatureSource.ExecutingSqlStatement before a sql statement
    /// runs. A handler may replace the statement text; the source runs the text it finds here.
    /// </summary>
    [Serializable]
    public class ExecutingSqlStatementMsSql2008FeatureSourceEventArgs : EventArgs
    {
        [Obfuscation(Exclude = true)]
        private string sqlStatement;
        [Obfuscation(Exclude = true)]
        private ExecutingSqlStatementType executingSqlStatementType;

        public ExecutingSqlStatementMsSql2008FeatureSourceEventArgs(string sqlStatement, ExecutingSqlStatementType sqlStatementType)
        {
            this.sqlStatement = sqlStatement;
            executingSqlStatementType = sqlStatementType;
        }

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
    }
}
