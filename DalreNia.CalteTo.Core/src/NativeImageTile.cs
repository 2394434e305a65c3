using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A tile holding its image as the bytes the server sent (PNG, JPEG, ...), not decoded.
    /// </summary>
    [Serializable]
    public class NativeImageTile : Tile
    {
        [Obfuscation(Exclude = true)]
        private byte[] nativeImage;

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeImageTile"/> class with no extent and no image.
        /// </summary>
        public NativeImageTile()
            : this(null, new RectangleShape(), 0)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeImageTile"/> class.
        /// </summary>
        /// <param name="nativeImage">The encoded image.</param>
        /// <param name="boundingBox">The world extent of the tile.</param>
        /// <param name="scale">The scale of the tile.</param>
        public NativeImageTile(byte[] nativeImage, RectangleShape boundingBox, double scale)
            : base(boundingBox, scale)
        {
            this.nativeImage = nativeImage;
        }

        /// <summary>
        /// Gets or sets the encoded image.
        /// </summary>
        public byte[] NativeImage
        {
            get { return nativeImage; }
            set { nativeImage = value; }
        }
    }
}
