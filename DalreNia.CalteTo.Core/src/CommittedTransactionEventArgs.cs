using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for the CommittedTransaction event, raised after the edits were committed and
    /// before the buffer is cleared.
    /// </summary>
    [Serializable]
    public class CommittedTransactionEventArgs : EventArgs
    {
        private TransactionBuffer transactionBuffer;

        public CommittedTransactionEventArgs()
            : this(null)
        {
        }

        public CommittedTransactionEventArgs(TransactionBuffer transactionBuffer)
        {
            this.transactionBuffer = transactionBuffer;
        }

        /// <summary>
        /// Gets the buffer of the edits that were committed.
        /// </summary>
        public TransactionBuffer TransactionBuffer
        {
            get { return transactionBuffer; }
        }
    }
}
