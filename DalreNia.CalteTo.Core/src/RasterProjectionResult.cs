namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A reprojected image and the extent it covers in the target system.
    /// </summary>
    public class RasterProjectionResult
    {
        private GeoImage image;
        private RectangleShape imageExtent;

        public RasterProjectionResult(GeoImage image, RectangleShape imageExtent)
        {
            this.image = image;
            this.imageExtent = imageExtent;
        }

        public GeoImage Image
        {
            get { return image; }
            set { image = value; }
        }

        public RectangleShape ImageExtent
        {
            get { return imageExtent; }
        }
    }
}
