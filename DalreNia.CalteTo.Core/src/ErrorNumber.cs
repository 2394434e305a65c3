namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// CPLE error numbers as plain integers, for the CPLError calls that pass them without a cast;
    /// the values are those of CPLErrDetailEnum.
    /// </summary>
    internal static class ErrorNumber
    {
        public const int CPLE_AssertionFailed = (int)CPLErrDetailEnum.CPLE_AssertionFailed;
        public const int CPLE_FileIO = (int)CPLErrDetailEnum.CPLE_FileIO;
        public const int CPLE_NotSupported = (int)CPLErrDetailEnum.CPLE_NotSupported;
    }
}
