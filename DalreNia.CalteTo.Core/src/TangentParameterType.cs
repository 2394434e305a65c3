namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Specifies which of the four curve parameters a value given to a curve call is. Any two
    /// different ones fix the curve.
    /// </summary>
    public enum TangentParameterType
    {
        /// <summary>
        /// The length along the arc.
        /// </summary>
        ArcLength = 1,
        /// <summary>
        /// The straight length from the start of the curve to its end.
        /// </summary>
        ChordLength = 2,
        /// <summary>
        /// The radius of the circle the curve lies on.
        /// </summary>
        Radius = 3,
        /// <summary>
        /// The central angle of the curve, in decimal degrees.
        /// </summary>
        Angle = 4
    }
}
