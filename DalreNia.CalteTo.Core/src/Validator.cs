/*
 * Guard helpers that turn a failed precondition on a feature source or argument into an exception.
 * Each takes the state from the caller as a value and returns silently when the condition holds.
 */
using System;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    internal static class Validator
    {
        internal static void CheckFeatureSourceIsEditable(bool isEditable)
        {
            if (!isEditable)
            {
                throw new InvalidOperationException(MitabExceptionDescription.FeatureSourceIsNotEditable);
            }
        }

        /// <summary>
        /// Throws ArgumentNullException carrying parameterName, so callers should pass the name of
        /// their own parameter.
        /// </summary>
        internal static void CheckParameterIsNotNull(object objectToTest, string parameterName)
        {
            if (objectToTest == null)
            {
                string message = MitabExceptionDescription.ParameterIsNull;
                throw new ArgumentNullException(parameterName, message);
            }
        }

        internal static void CheckFeatureSourceIsOpen(bool isOpen)
        {
            if (!isOpen)
            {
                throw new InvalidOperationException(MitabExceptionDescription.FeatureSourceIsNotOpen);
            }
        }

        internal static void CheckFeatureSourceIsInTransaction(bool isInTransaction)
        {
            if (!isInTransaction)
            {
                throw new InvalidOperationException(MitabExceptionDescription.FeatureSourceIsNotInTransaction);
            }
        }

        /// <summary>
        /// Inverse of the check above: throws when a transaction is already open, taking its
        /// message from ExceptionDescription rather than MitabExceptionDescription.
        /// </summary>
        internal static void CheckFeatureSourceIsNotInTransaction(bool isInTransaction)
        {
            if (isInTransaction)
            {
                throw new InvalidOperationException(ExceptionDescription.FeatureSourceIsInTransaction);
            }
        }

        /// <summary>
        /// Throws FileNotFoundException with the path whenever File.Exists reports false, which
        /// includes a null or empty path.
        /// </summary>
        internal static void CheckFileIsExist(string pathFileName)
        {
            if (!File.Exists(pathFileName))
            {
                throw new FileNotFoundException(MitabExceptionDescription.FileIsNotExist, pathFileName);
            }
        }
    }
}
