using System;
using System.Reflection;
using DalreNia.CalteTo.Core.RasterSourceProviders.RasterSources;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A raster source for a GeoTIFF file, georeferenced by a world file or a given extent. It
    /// reads the file through the library that LibraryType names: ManagedGeoTiffRasterSource
    /// (the managed LibTiff, also the default) or UnmanagedGeoTiffRasterSource (the native
    /// GeoTIFF wrapper, which also reads the file's own georeferencing tags).
    /// </summary>
    [Serializable]
    public class GeoTiffRasterSource : RasterSource
    {
        [Obfuscation(Exclude = true)]
        private string pathFilename;

        [Obfuscation(Exclude = true)]
        private string worldFilePathFilename;

        [Obfuscation(Exclude = true)]
        private RectangleShape imageExtent;

        [Obfuscation(Exclude = true)]
        private GeoTiffLibraryType libraryType;

        [NonSerialized]
        private RasterSource librarySource;

        /// <summary>
        /// Initializes a new instance of the GeoTiffRasterSource class with a GeoTIFF file and its
        /// world file; an empty world file name means the one beside the image.
        /// </summary>
        public GeoTiffRasterSource(string imagePathFilename, string worldFilePathFilename)
        {
            this.pathFilename = imagePathFilename;
            this.worldFilePathFilename = worldFilePathFilename;
        }

        /// <summary>
        /// Initializes a new instance of the GeoTiffRasterSource class with a GeoTIFF file and the
        /// extent it covers.
        /// </summary>
        public GeoTiffRasterSource(string imagePathFilename, RectangleShape imageExtent)
        {
            this.pathFilename = imagePathFilename;
            this.imageExtent = imageExtent;
        }

        /// <summary>
        /// Gets or sets the filename of the GeoTIFF file; it is read on the next Open.
        /// </summary>
        public string PathFilename
        {
            get { return pathFilename; }
            set { pathFilename = value; }
        }

        /// <summary>
        /// Gets or sets which GeoTIFF library reads the file; it is used on the next Open.
        /// </summary>
        public GeoTiffLibraryType LibraryType
        {
            get { return libraryType; }
            set { libraryType = value; }
        }

        protected override void OpenCore()
        {
            librarySource = GeoTiffRasterSourceProvider.CreateRasterSource(libraryType, pathFilename, worldFilePathFilename, imageExtent);
            librarySource.Open();
        }

        protected override void CloseCore()
        {
            if (librarySource != null)
            {
                librarySource.Close();
                librarySource = null;
            }
        }

        protected override int GetImageWidthCore()
        {
            return librarySource.GetImageWidth();
        }

        protected override int GetImageHeightCore()
        {
            return librarySource.GetImageHeight();
        }

        protected override RectangleShape GetBoundingBoxCore()
        {
            return librarySource.GetBoundingBox();
        }

        protected override GeoImage GetImageCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            return librarySource.GetImage(worldExtent, canvasWidth, canvasHeight);
        }
    }
}
