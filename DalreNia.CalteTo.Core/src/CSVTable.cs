/*
 * Groups a DataTable with a file name string and an int index, and holds no logic.
 */
using System.Data;

namespace DalreNia.CalteTo.Core
{
    internal class CSVTable
    {
        internal DataTable DataTable;
        internal string FileFullName;
        internal int CurrentIndex;
    }
}
