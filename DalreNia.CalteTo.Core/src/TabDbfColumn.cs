namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A column of a TAB file to create: its name, its type as a dBase column type, its length and
    /// decimals, and whether MapInfo should index it and keep its values unique.
    /// </summary>
    public class TabDbfColumn
    {
        public TabDbfColumn(string columnName, DbfColumnType columnType, int length, int decimalLength, bool buildIndex, bool uniqueIndexColumnValues)
        {
            ColumnName = columnName;
            ColumnType = columnType;
            Length = length;
            DecimalLength = decimalLength;
            BuildIndex = buildIndex;
            UniqueIndexColumnValues = uniqueIndexColumnValues;
        }

        public string ColumnName { get; set; }

        public DbfColumnType ColumnType { get; set; }

        public int Length { get; set; }

        public int DecimalLength { get; set; }

        public bool BuildIndex { get; set; }

        public bool UniqueIndexColumnValues { get; set; }
    }
}
