namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// CPLE error numbers as plain integers, for the CPLError calls that pass them without a cast;
    /// the values are those of CPLErrDetailEnum.
    /// </summary>
    internal static class CPLErr
    {
        public const int CPLE_FileIO = (int)CPLErrDetailEnum.CPLE_FileIO;
    }
}
