namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Line spacing of a multi-line text, stored as the 0x0800 (1.5) and 0x1000 (double) bits of
    /// a text object's alignment word.
    /// </summary>
    internal enum TABTextSpacing
    {
        TABTSSingle = 0,
        TABTS1_5 = 1,
        TABTSDouble = 2
    }
}
