using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Event args for a <see cref="P:BitmapTileCache.GottenCacheImageBitmapTile"/> event.
    /// </summary>
    [Serializable]
    public class GottenCacheImageBitmapTileCacheEventArgs : EventArgs
    {
        [Obfuscation] 
        private BitmapTile bitmapTile;
        /// <summary>
        /// Initializes a new instance of the <see cref="GottenCacheImageBitmapTileCacheEventArgs"/> class.
        /// </summary>
        public GottenCacheImageBitmapTileCacheEventArgs()
            : this(null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GottenCacheImageBitmapTileCacheEventArgs"/> class.
        /// </summary>
        /// <param name="bitmapTile">The bitmap tile.</param>
        public GottenCacheImageBitmapTileCacheEventArgs(BitmapTile bitmapTile)
        {
            // May be null; the parameterless constructor passes null.
            this.bitmapTile = bitmapTile;
        }

        /// <summary>
        /// Gets or sets the <see cref="T:BitmapTile"/> that had been gotten.
        /// </summary>
        /// <value>The bitmap tile.</value>
        public BitmapTile BitmapTile
        {
            get { return bitmapTile; }
            // Handlers can replace the tile through this setter, and null is accepted.
            set { bitmapTile = value; }
        }
    }
}
