namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// CPLE error numbers as plain integers, for the CPLError calls that pass them without a cast;
    /// the values are those of CPLErrDetailEnum.
    /// </summary>
    internal static class CPLError
    {
        public const int CPLE_AppDefined = (int)CPLErrDetailEnum.CPLE_AppDefined;
        public const int CPLE_AssertionFailed = (int)CPLErrDetailEnum.CPLE_AssertionFailed;
        public const int CPLE_FileIO = (int)CPLErrDetailEnum.CPLE_FileIO;
        public const int CPLE_IllegalArg = (int)CPLErrDetailEnum.CPLE_IllegalArg;
    }
}
