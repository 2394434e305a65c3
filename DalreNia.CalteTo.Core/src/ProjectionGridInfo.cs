/*
 * Describes one grid by its file, format, offset and loaded CTable, and nests further grids in
 * childrenGridInfo, which the constructor creates empty.
 */
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    class ProjectionGridInfo
    {
        internal string gridName;
        internal string fileName;
        internal string format;
        internal long gridOffset;
        internal CTable cTable;
        internal List<ProjectionGridInfo> childrenGridInfo;
        public ProjectionGridInfo()
        {
            childrenGridInfo = new List<ProjectionGridInfo>();
        }
    }
}
