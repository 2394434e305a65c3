namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// How a <see cref="TabFeatureSource"/> opens its TAB file.
    /// </summary>
    public enum TabFileReadWriteMode
    {
        /// <summary>Open the file for reading only.</summary>
        ReadOnly = 0,
        /// <summary>Open the file for reading and writing.</summary>
        ReadWrite = 1
    }
}
