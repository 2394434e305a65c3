using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The outcome of a committed transaction: Success when every edit went through, Failure when
    /// at least one failed, Cancel when a CommittingTransaction handler stopped the commit.
    /// </summary>
    [Serializable]
    public enum TransactionResultStatus
    {
        Success = 0,
        Failure = 1,
        Cancel = 2
    }
}
