namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Line spacing of a multi-line text, stored in bits 3-4 of a text object's justification word.
    /// </summary>
    internal enum TABTextSpacing
    {
        TABTSSingle = 0,
        TABTS1_5 = 1,
        TABTSDouble = 2
    }
}
