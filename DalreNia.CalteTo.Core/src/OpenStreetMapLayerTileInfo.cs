/*
 * Holds one map tile's column, row and zoom level together with its bitmap, and builds a text key
 * from the three numbers; only the image can be changed after construction.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    internal class OpenStreetMapLayerTileInfo
    {
        private int column;
        private int row;
        private int zoomLevel;
        private Bitmap image;

        private OpenStreetMapLayerTileInfo()
        { }

        public OpenStreetMapLayerTileInfo(int column, int row, int zoomLevel, Bitmap image)
        {
            this.column = column;
            this.row = row;
            this.zoomLevel = zoomLevel;
            this.image = image;
        }

        public string ImageId
        {
            get
            {
                // Invariant culture keeps the key independent of the current locale; for example
                // column 3, row 5 and zoom level 2 give "3_5_2".
                return String.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}", column, Row, ZoomLevel);
            }
        }

        public int Column
        {
            get 
            { 
                return column; 
            }
        }

        public int Row
        {
            get 
            { 
                return row; 
            }
        }

        public int ZoomLevel
        {
            get 
            { 
                return zoomLevel; 
            }
        }

        public Bitmap Image
        {
            get 
            { 
                return image; 
            }
            // Replacing the bitmap leaves ImageId unchanged, because the key depends only on the
            // tile's grid position.
            set 
            { 
                image = value; 
            }
        }
    }
}
