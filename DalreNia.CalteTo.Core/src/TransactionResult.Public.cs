/*
 * Carries the outcome of a batch operation: success and failure counts, an overall status and a
 * string-keyed map of failure reasons. The parameterless constructor starts from zero counts, an
 * empty map and Success. The status is stored apart from the counts, so callers set each one
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ArgumentOutOfRangeException = System.ArgumentOutOfRangeException;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public class TransactionResult
    {
        [Obfuscation(Exclude = true)]
        private int totalSuccessCount;
        [Obfuscation(Exclude = true)]
        private int totalFailureCount;
        [Obfuscation(Exclude = true)]
        private TransactionResultStatus transactionResultStatus;
        /// <summary>
        /// The property exposes this same map with no setter, so callers add entries to it rather
        /// than replace it.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Dictionary<string, string> failureReasons;

        public TransactionResult()
            : this(0, 0, new Dictionary<string, string>(), TransactionResultStatus.Success)
        {}

        /// <summary>
        /// Keeps the dictionary reference as passed, without copying or a null check, so a null
        /// argument leaves FailureReasons null and the caller's later changes show through.
        /// </summary>
        public TransactionResult(int totalSuccessCount, int totalFailureCount, Dictionary<string, string> failureReasons, TransactionResultStatus transactionResultStatus)
        {
            this.totalSuccessCount = totalSuccessCount;
            this.totalFailureCount = totalFailureCount;
            this.failureReasons = failureReasons;
            this.transactionResultStatus = transactionResultStatus;
        }

        public int TotalSuccessCount
        {
            get { return totalSuccessCount; }
            set { totalSuccessCount = value; }
        }

        public int TotalFailureCount
        {
            get { return totalFailureCount; }
            set { totalFailureCount = value; }
        }

        public TransactionResultStatus TransactionResultStatus
        {
            get { return transactionResultStatus; }
            set { transactionResultStatus = value; }
        }

        public Dictionary<string, string> FailureReasons
        {
            get { return failureReasons; }
        }

    }
}
