/*
 * Holds a WMTS layer's description: name, WGS84 bounding box, style, formats, info formats, tile
 * matrix link names and row/column ranges. Every member is a plain get/set property with no
 * checks.
 */
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    class WmtsServerLayer
    {
        private string name;
        private RectangleShape wgs84BoundingBox;
        private string style;
        private Collection<string> formats;
        private string[] infoFormats;
        private string[] tileMatrixLinkNames;
        private Collection<WmtsRowColumnRange> rowColumnRange;

        /// <summary>
        /// Leaves every field at its default, so the strings, collections and arrays stay null
        /// until they are assigned.
        /// </summary>
        public WmtsServerLayer()
        {
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public RectangleShape WGS84BoundingBox
        {
            get { return wgs84BoundingBox; }
            set { wgs84BoundingBox = value; }
        }

        public string Style
        {
            get { return style; }
            set { style = value; }
        }

        /// <summary>
        /// Setters store the given reference, so a caller that keeps the collection or array can
        /// still change the layer's contents.
        /// </summary>
        public Collection<string> Formats
        {
            get { return formats; }
            set { formats = value; }
        }

        public Collection<WmtsRowColumnRange> RowColumnRange
        {
            get { return rowColumnRange; }
            set { rowColumnRange = value; }
        }

        public string[] InfoFormats
        {
            get { return infoFormats; }
            set { infoFormats = value; }
        }

        public string[] TileMatrixLinkNames
        {
            get { return tileMatrixLinkNames; }
            set { tileMatrixLinkNames = value; }
        }
    }
}
