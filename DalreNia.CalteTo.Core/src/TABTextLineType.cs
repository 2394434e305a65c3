namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The label line drawn from a text to its anchor point, stored as the 0x2000 (simple) and
    /// 0x4000 (arrow) bits of a text object's alignment word.
    /// </summary>
    internal enum TABTextLineType
    {
        TABTLNoLine = 0,
        TABTLSimple = 1,
        TABTLArrow = 2
    }
}
