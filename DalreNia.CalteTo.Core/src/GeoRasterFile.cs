/*
 * Wraps one native raster image, held as an opaque handle plus an integer type code, and forwards
 * every query to GeoRasterWrapper. The constructor loads the native library, Load creates the
 * handle and fills the type code by reference, and each later call passes that same handle and
 * code back, so Load must come first and Close last.
 */
using System;
using System.Drawing;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    internal class GeoRasterFile
    {
        #region Private fields

        private IntPtr geoImage;
        /// <summary>
        /// Stays -1 until Load sets it; GetScaledBitmap recognises only the codes 1, 2 and 3.
        /// </summary>
        private int imageType = -1;

        #endregion

        #region Constructors

        public GeoRasterFile()
        {
            GeoRasterWrapper.LoadGeoRasterLibrary();
        }

        #endregion

        #region Public methods

        public bool Load(string fileName)
        {
            geoImage = GeoRasterWrapper.CreateGeoImageFile(fileName, ref imageType);
            return GeoRasterWrapper.LoadFile(geoImage, imageType, fileName);
        }

        public int GetSrid()
        {
            return GeoRasterWrapper.GetSrid(geoImage, imageType);
        }

        public IntPtr GetProjection()
        {
            IntPtr projAddress = IntPtr.Zero;

            projAddress = GeoRasterWrapper.GetWktProjection(geoImage, imageType);

            return projAddress;
        }

        public int GetWidth()
        {
            return GeoRasterWrapper.GetWidth(geoImage, imageType);
        }

        public int GetHeight()
        {
            return GeoRasterWrapper.GetHeight(geoImage, imageType);
        }

        public IntPtr GetWorldFile()
        {
            return GeoRasterWrapper.GetWorldFile(geoImage, imageType);
        }

        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public Bitmap GetScaledBitmap(int centerX, int centerY, int width, int height, int targetWidth, int targetHeight)
        {
            Bitmap bitmap = null;
            // Codes 1 and 3 share one wrapper call and code 2 uses another; any other code,
            // including -1 before Load, returns null.
            if (imageType == 1 || imageType == 3)
            {
                bitmap = GeoRasterWrapper.GetBitmapHdcWrap(geoImage, imageType, centerX, centerY, width, height, targetWidth, targetHeight);
            }
            else if (imageType == 2)
            {
                bitmap = GeoRasterWrapper.GetECWDrawImageOnHdc(geoImage, imageType, centerX, centerY, width, height, targetWidth, targetHeight);
            }

            return bitmap;
        }

        public void Close()
        {
            GeoRasterWrapper.CloseGeoImage(geoImage, imageType);
        }

        #endregion
    }
}
