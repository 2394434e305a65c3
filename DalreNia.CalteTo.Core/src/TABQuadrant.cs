namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The quadrant of the .MAP integer coordinate origin. In the west quadrants (and when unset)
    /// X grows to the left, in the south quadrants (and when unset) Y grows downwards.
    /// </summary>
    internal enum TABQuadrant
    {
        TABQ_UNSET = 0,
        TABQ_NE = 1,
        TABQ_NW = 2,
        TABQ_SW = 3,
        TABQ_SE = 4
    }
}
