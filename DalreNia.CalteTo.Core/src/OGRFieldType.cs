namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Types of attribute fields, with the numbers OGR gives them.
    /// </summary>
    internal enum OGRFieldType
    {
        OFTInteger = 0,
        OFTIntegerList = 1,
        OFTReal = 2,
        OFTRealList = 3,
        OFTString = 4,
        OFTStringList = 5,
        OFTBinary = 8,
        OFTDate = 9,
        OFTTime = 10,
        OFTDateTime = 11
    }
}
