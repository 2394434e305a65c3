namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The X axis reflection flag of the .MAP header; 0 leaves the axis as the quadrant gives it.
    /// </summary>
    internal enum TABReflection
    {
        TABD_AUTO = 0
    }
}
