namespace DalreNia.CalteTo.Core.RasterSourceProviders.RasterSources
{
    /// <summary>
    /// Makes the raster source that reads a GeoTIFF file through the library a
    /// <see cref="GeoTiffLibraryType"/> names.
    /// </summary>
    internal static class GeoTiffRasterSourceProvider
    {
        /// <summary>
        /// Makes the source for a GeoTIFF file: Default and ManagedLibTiff read it with the managed
        /// LibTiff, UnmanagedLibTiff with the native GeoTIFF wrapper. A given extent places the
        /// image; without one, the world file (or, when empty, the one beside the image) does.
        /// </summary>
        public static RasterSource CreateRasterSource(GeoTiffLibraryType libraryType, string pathFilename, string worldFilePathFilename, RectangleShape imageExtent)
        {
            if (libraryType == GeoTiffLibraryType.UnmanagedLibTiff)
            {
                return imageExtent != null
                    ? new UnmanagedGeoTiffRasterSource(pathFilename, imageExtent)
                    : new UnmanagedGeoTiffRasterSource(pathFilename, worldFilePathFilename);
            }

            return imageExtent != null
                ? new ManagedGeoTiffRasterSource(pathFilename, imageExtent)
                : new ManagedGeoTiffRasterSource(pathFilename, worldFilePathFilename);
        }
    }
}
