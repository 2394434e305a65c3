namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The native MapInfo column types, numbered as the C mitab API numbers them (TABFT_Char is 1
    /// and so on); TABFUnknown marks a column whose type could not be read.
    /// </summary>
    internal enum TABFieldType
    {
        TABFUnknown = 0,
        TABFChar = 1,
        TABFInteger = 2,
        TABFSmallInt = 3,
        TABFDecimal = 4,
        TABFFloat = 5,
        TABFDate = 6,
        TABFLogical = 7,
        TABFTime = 8,
        TABFDateTime = 9
    }
}
