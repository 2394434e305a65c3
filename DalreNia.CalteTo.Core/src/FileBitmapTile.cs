using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a BitmapTile with a file name.
    /// </summary>
    [Serializable]
    public class FileBitmapTile : BitmapTile
    {
        [Obfuscation(Exclude=true)]
        private string filePathName;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileBitmapTile"/> class. 
        /// </summary>
        public FileBitmapTile()
            : this(null, new RectangleShape(), 0)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileBitmapTile"/> class. 
        /// </summary>
        /// <param name="boundingBox">
        /// The bounding box of the tile.
        /// </param>
        /// <param name="scale">
        /// The scale of the tile (requesting scale).
        /// </param>
        public FileBitmapTile(RectangleShape boundingBox, double scale)
            : this(null, boundingBox, scale)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileBitmapTile"/> class. 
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
        public FileBitmapTile(Bitmap bitmap, RectangleShape boundingBox, double scale)
            : base(bitmap, boundingBox, scale)
        { }

        ///<summary>
        /// Gets or sets the file path name.
        ///</summary>
        ///<value>
        /// The file path name.
        ///</value>
        public string FilePathName
        {
            get { return filePathName; }
            set { filePathName = value; }
        }

        /// <summary>
        /// A readable file takes precedence over the in-memory bitmap.
        /// </summary>
        protected override Stream GetBitmapStreamCore()
        {
            // File.Exists returns false for a null or empty path, or one it cannot access, so
            // those fall back to the bitmap.
            if (File.Exists(FilePathName))
            {
                // Bytes are returned as stored, not re-encoded to PNG; reading them all up front
                // releases the file at once. The stream starts at position 0.
                return new MemoryStream(File.ReadAllBytes(FilePathName));
            }
            else
            {
                // PNG from the bitmap, or null if there is none.
                return base.GetBitmapStreamCore();
            }
        }
    }
}
