using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// One tile of a Google Maps mosaic: the id its image is buffered under and its column (TileX)
    /// and row (TileY) counted from the world's upper-left corner.
    /// </summary>
    [Serializable]
    internal class GoogleMapsLayerTileInfo
    {
        private int imageId;
        private int tileX;
        private int tileY;

        public GoogleMapsLayerTileInfo(int imageId, int tileX, int tileY)
        {
            this.imageId = imageId;
            this.tileX = tileX;
            this.tileY = tileY;
        }

        public int ImageId
        {
            get { return imageId; }
        }

        public int TileX
        {
            get { return tileX; }
        }

        public int TileY
        {
            get { return tileY; }
        }
    }
}
