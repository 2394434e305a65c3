namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// How GetOptimalPrecision chooses a precision for a TinyGeo file.
    /// </summary>
    public enum TinyGeoPrecisionMode
    {
        /// <summary>
        /// The finest precision at which the widest feature still fits in one subdivision, so
        /// that no feature has to be split.
        /// </summary>
        PreventSplitting
    }
}
