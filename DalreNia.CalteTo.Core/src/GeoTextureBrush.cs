using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A GeoBrush that fills with an image, repeated according to WrapMode.
    /// </summary>
    [Serializable]
    public class GeoTextureBrush : GeoBrush
    {
        [Obfuscation(Exclude = true)]
        private GeoImage geoImage;

        [Obfuscation(Exclude = true)]
        private GeoWrapMode wrapMode;

        /// <summary>
        /// Initializes a new instance of the GeoTextureBrush class that tiles the image.
        /// </summary>
        /// <param name="geoImage">The image to fill with.</param>
        public GeoTextureBrush(GeoImage geoImage)
        {
            this.geoImage = geoImage;
            wrapMode = GeoWrapMode.Tile;
        }

        /// <summary>
        /// Gets or sets the image this brush fills with.
        /// </summary>
        public GeoImage GeoImage
        {
            get { return geoImage; }
            set { geoImage = value; }
        }

        /// <summary>
        /// Gets or sets how the image repeats beyond its own size.
        /// </summary>
        public GeoWrapMode WrapMode
        {
            get { return wrapMode; }
            set { wrapMode = value; }
        }
    }
}
