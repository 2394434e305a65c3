using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for the CommittingTransaction event. Setting Cancel stops the commit; the
    /// transaction then stays open with its buffer.
    /// </summary>
    [Serializable]
    public class CommittingTransactionEventArgs : EventArgs
    {
        private TransactionBuffer transactionBuffer;
        private bool cancel;

        public CommittingTransactionEventArgs()
            : this(null)
        {
        }

        public CommittingTransactionEventArgs(TransactionBuffer transactionBuffer)
        {
            this.transactionBuffer = transactionBuffer;
        }

        /// <summary>
        /// Gets the buffer of the edits about to be committed.
        /// </summary>
        public TransactionBuffer TransactionBuffer
        {
            get { return transactionBuffer; }
        }

        /// <summary>
        /// Gets or sets whether the commit is cancelled.
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
    }
}
