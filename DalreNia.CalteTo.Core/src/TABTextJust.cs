namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Text justification, stored as the 0x0200 (centre) and 0x0400 (right) bits of a text
    /// object's alignment word.
    /// </summary>
    internal enum TABTextJust
    {
        TABTJLeft = 0,
        TABTJCenter = 1,
        TABTJRight = 2
    }
}
