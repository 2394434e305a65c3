namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// MITAB error numbers of the feature code, reported under the matching CPLE codes.
    /// </summary>
    internal enum TABErrorNumber
    {
        TAB_FileIOError = (int)CPLErrDetailEnum.CPLE_FileIO,
        TAB_AssertionFailed = (int)CPLErrDetailEnum.CPLE_AssertionFailed
    }
}
