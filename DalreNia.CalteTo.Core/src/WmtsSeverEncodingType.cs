using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// How a WMTS server is asked for its capabilities and tiles.
    /// </summary>
    [Serializable]
    public enum WmtsSeverEncodingType
    {
        /// <summary>Key-value pairs in the query string (?service=WMTS&amp;request=GetTile&amp;...).</summary>
        Kvp = 0,
        /// <summary>Resource paths (.../1.0.0/layer/style/set/matrix/row/column.png).</summary>
        Restful = 1
    }
}
