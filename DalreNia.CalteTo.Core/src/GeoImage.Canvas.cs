using System;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// What a canvas needs from an image: its encoded stream, and a way to put back what was drawn
    /// into it.
    /// </summary>
    public partial class GeoImage
    {
        /// <summary>
        /// Returns the encoded image for the canvas, positioned at its start; the canvas decodes
        /// it into its own kind of image. Null for a closed or empty image.
        /// </summary>
        /// <param name="canvas">The canvas the image is for.</param>
        public Stream GetImageStream(GeoCanvas canvas)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");
            return canvas.GetStreamFromGeoImage(this);
        }

        /// <summary>
        /// Replaces the image with the encoded image in the stream, which this image keeps; a
        /// canvas that drew into the image puts its result back this way.
        /// </summary>
        internal void SetImageStream(Stream encodedImage)
        {
            Validators.CheckParameterIsNotNull(encodedImage, "encodedImage");
            if (imageStream != null && !ReferenceEquals(imageStream, encodedImage))
            {
                imageStream.Close();
            }
            imageStream = encodedImage;
        }
    }
}
