/*
 * Writes map tiles to a folder cache laid out as directory, zoom level, map type and column, with
 * a file named by the row. The cache counts as enabled only while CacheDirectory is neither null
 * nor empty; SaveCacheImage itself does not check this.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Keeps the tiles Google answered, as CacheDirectory/zoom/mapType/column/row.jpg (.gif, .png).
    /// Without a directory the cache is off.
    /// </summary>
    [Serializable]
    internal class GoogleMapsLayerImageCache
    {
        [Obfuscation(Exclude = true)]
        private string cacheDirectory;

        public string CacheDirectory
        {
            get { return cacheDirectory; }
            set { cacheDirectory = value; }
        }

        public bool IsCacheEnabled
        {
            get { return !string.IsNullOrEmpty(cacheDirectory); }
        }

        public void SaveCacheImage(Bitmap image, GoogleMapsMapType mapType, int zoomLevel, int tileX, int tileY, GoogleMapsPictureFormat pictureFormat)
        {
            // Invariant formatting keeps folder names the same on every locale; zoom 5, column 12,
            // row 7 in Png32 saves under 5, then the map type, then 12, as 7.png.
            string folder = Path.Combine(Path.Combine(Path.Combine(cacheDirectory, zoomLevel.ToString(CultureInfo.InvariantCulture)), mapType.ToString()), tileX.ToString(CultureInfo.InvariantCulture));
            // CreateDirectory makes any missing levels and does nothing for ones that exist.
            Directory.CreateDirectory(folder);

            string extension;
            ImageFormat imageFormat;
            switch (pictureFormat)
            {
                case GoogleMapsPictureFormat.Gif:
                    extension = ".gif";
                    imageFormat = ImageFormat.Gif;
                    break;
                case GoogleMapsPictureFormat.Png8:
                case GoogleMapsPictureFormat.Png32:
                    extension = ".png";
                    imageFormat = ImageFormat.Png;
                    break;
                // Any other format is saved as JPEG with a .jpg extension.
                default:
                    extension = ".jpg";
                    imageFormat = ImageFormat.Jpeg;
                    break;
            }
            image.Save(Path.Combine(folder, tileY.ToString(CultureInfo.InvariantCulture) + extension), imageFormat);
        }
    }
}
