namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Text justification, stored in bits 1-2 of a text object's justification word.
    /// </summary>
    internal enum TABTextJust
    {
        TABTJLeft = 0,
        TABTJCenter = 1,
        TABTJRight = 2
    }
}
