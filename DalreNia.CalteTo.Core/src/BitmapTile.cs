using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a tile with a loaded bitmap
    /// </summary>
    [Serializable]
    public class BitmapTile : Tile, IDisposable
    {
        [Obfuscation(Exclude = true)]
        private Bitmap bitmap;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapTile"/> class. 
        /// </summary>
        public BitmapTile()
            : this(null, new RectangleShape(), 0)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapTile"/> class. 
        /// </summary>
        /// <param name="boundingBox">
        /// The bounding box of the tile.
        /// </param>
        /// <param name="scale">
        /// The scale of the tile (requesting scale).
        /// </param>
        public BitmapTile(RectangleShape boundingBox, double scale)
            : this(null, boundingBox, scale)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapTile"/> class. 
        /// </summary>
        /// <param name="bitmap">
        /// The bitmap.
        /// </param>
        /// <param name="boundingBox">
        /// The bounding box of the tile.
        /// </param>
        /// <param name="scale">
        /// The scale of the tile (requesting scale).
        /// </param>
        public BitmapTile(Bitmap bitmap, RectangleShape boundingBox, double scale)
            : base(boundingBox, scale)
        {
            // The reference is kept, not copied, and Dispose disposes it, so the caller should not
            // dispose or share it afterwards.
            this.bitmap = bitmap;
        }

        ///<summary>
        /// Gets or sets the bitmap.
        ///</summary>
        ///<value>
        /// The bitmap.
        ///</value>
        public Bitmap Bitmap
        {
            get { return bitmap; }
            // Replacing the bitmap does not dispose the previous one.
            set { bitmap = value; }
        }

        /// <summary>
        /// Gets the underlying bitmap data using the deriving provider's 
        /// custom implementation.
        /// </summary>
        /// <returns>A <see cref="Stream"/> positioned at its beginning.</returns>
        public Stream GetBitmapStream()
        {
            return GetBitmapStreamCore();
        }

        /// <summary>
        /// Always encodes as PNG whatever the bitmap's original format; returns null when there is
        /// no bitmap.
        /// </summary>
        protected virtual Stream GetBitmapStreamCore()
        {
            Stream returnValue = null;

            if (bitmap != null)
            {
                // A new stream on every call; the caller owns it and must dispose it.
                returnValue = new MemoryStream();
                bitmap.Save(returnValue, ImageFormat.Png);

                // some client may not support setting position by themselves, so set position here.
                returnValue.Seek(0, SeekOrigin.Begin);
            }
            return returnValue;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~BitmapTile()
        {
            // Passing false keeps the finalizer away from the bitmap, which may already have been
            // finalized.
            Dispose(false);
        }

        /// <summary>
        /// Dispose this raster tile manually.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Nothing is left for the finalizer once the bitmap has been disposed.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (bitmap != null) bitmap.Dispose();
            }
        }
    }
}
