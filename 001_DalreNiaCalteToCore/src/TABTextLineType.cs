namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The label line drawn from a text to its anchor point, stored in bits 5-6 of a text object's
    /// justification word.
    /// </summary>
    internal enum TABTextLineType
    {
        TABTLNoLine = 0,
        TABTLSimple = 1,
        TABTLArrow = 2
    }
}
