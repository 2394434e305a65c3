namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Implements factors of a map projection to the tissot indicatrix
    /// The factors can be found analytically whenever the forward and inverse
    /// projection formulas are known.
    /// </summary>
    internal class Factors
    {
        /// <summary>
        /// scale along meridian
        /// </summary>
        internal double h;
        /// <summary>
        /// scale along parallel
        /// </summary>
        internal double k; 
        /// <summary>
        /// Unlike h and k, conv and code are plain fields with no checks; any value, including zero
        /// or negative, reaches readers unchanged.
        /// </summary>
        internal double conv; 
        internal int code; 
    }
}
