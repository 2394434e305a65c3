namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// MITAB error numbers; an assertion failure is reported under the CPLE code.
    /// </summary>
    internal enum TABErrNum
    {
        TAB_AssertionFailed = (int)CPLErrDetailEnum.CPLE_AssertionFailed
    }
}
