/*
 * Stores and finds tile bitmaps on disk in a folder tree under the cache directory, one folder per
 * zoom level and one per column, with the row as the file name. GetTilePath builds the same path
 * for both the read and the save. GetExtension picks the file extension and GetImageFormat picks
 * the encoder, so a tile is saved in the format its extension names. IsCacheEnabled only reports
 * whether a directory is set, and the read and save methods build their paths from the directory
 * as it stands.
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
    /// Keeps the tiles a tile service answered, as CacheDirectory/zoom/column/row.png (.jpg, .gif),
    /// by the service's own zoom, column and row. Without a directory the cache is off.
    /// </summary>
    [Serializable]
    internal class ServiceBasedTileCache
    {
        [Obfuscation(Exclude = true)]
        private string cacheDirectory;

        public ServiceBasedTileCache()
            : this(null)
        { }

        public ServiceBasedTileCache(string cacheDirectory)
        {
            this.cacheDirectory = cacheDirectory;
        }

        public string CacheDirectory
        {
            get { return cacheDirectory; }
            set { cacheDirectory = value; }
        }

        public bool IsCacheEnabled
        {
            // A null directory and an empty string both count as off.
            get { return !string.IsNullOrEmpty(cacheDirectory); }
        }

        /// <summary>
        /// The kept tile, or null when there is none.
        /// </summary>
        public Bitmap GetCacheImage(int zoomLevel, int column, int row, OpenStreetMapLayerPictureFormat pictureFormat)
        {
            string path = GetTilePath(zoomLevel, column, row, pictureFormat);
            // A missing file is a cache miss, not an error.
            if (!File.Exists(path))
            {
                return null;
            }
            // Read through memory so that the file is not held open by the bitmap.
            return new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
        }

        public void SaveTileImage(Bitmap image, int zoomLevel, int column, int row, OpenStreetMapLayerPictureFormat pictureFormat)
        {
            string path = GetTilePath(zoomLevel, column, row, pictureFormat);
            // Creates the zoom and column folders if they are missing, and does nothing if they
            // exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            image.Save(path, GetImageFormat(pictureFormat));
        }

        private string GetTilePath(int zoomLevel, int column, int row, OpenStreetMapLayerPictureFormat pictureFormat)
        {
            // For example, directory C:\tiles, zoom 3, column 5, row 2 and Png give
            // C:\tiles\3\5\2.png. The invariant culture keeps the folder names independent of the
            // current culture.
            string folder = Path.Combine(Path.Combine(cacheDirectory, zoomLevel.ToString(CultureInfo.InvariantCulture)), column.ToString(CultureInfo.InvariantCulture));
            return Path.Combine(folder, row.ToString(CultureInfo.InvariantCulture) + GetExtension(pictureFormat));
        }

        private static string GetExtension(OpenStreetMapLayerPictureFormat pictureFormat)
        {
            // This switch and the one in GetImageFormat must list the same cases so the extension
            // matches the encoding. The default branch covers Png and any other value.
            switch (pictureFormat)
            {
                case OpenStreetMapLayerPictureFormat.Jpeg:
                    return ".jpg";
                case OpenStreetMapLayerPictureFormat.Gif:
                    return ".gif";
                default:
                    return ".png";
            }
        }

        private static ImageFormat GetImageFormat(OpenStreetMapLayerPictureFormat pictureFormat)
        {
            switch (pictureFormat)
            {
                case OpenStreetMapLayerPictureFormat.Jpeg:
                    return ImageFormat.Jpeg;
                case OpenStreetMapLayerPictureFormat.Gif:
                    return ImageFormat.Gif;
                default:
                    return ImageFormat.Png;
            }
        }
    }
}
