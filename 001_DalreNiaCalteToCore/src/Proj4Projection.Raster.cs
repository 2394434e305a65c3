using System.Drawing;

namespace DalreNia.CalteTo.Core
{
    public partial class Proj4Projection
    {
        /// <summary>
        /// Reprojects the image through the native raster projection library
        /// (GeoRasterProjectionWrapper), with this projection's proj4 strings.
        /// </summary>
        protected override RasterProjectionResult ConvertToExternalProjectionCore(GeoImage image, RectangleShape imageExtent, RectangleShape targetExtent)
        {
            using (Bitmap bitmap = new Bitmap(image.GetImageStream()))
            {
                return GeoRasterProjectionWrapper.GetRasterProjectionResult(bitmap, imageExtent, internalProjectionParametersString, externalProjectionParametersString, targetExtent);
            }
        }
    }
}
