using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// An encoded image (PNG, TIFF, JPEG, BMP...) held in a stream, or a blank transparent image
    /// of a given size. The stream given to the constructor is kept, not
    /// copied, and is read from its start whatever its position; Close or Dispose closes it.
    /// </summary>
    [Serializable]
    public partial class GeoImage : IDisposable
    {
        [Obfuscation(Exclude = true)]
        private Stream imageStream;
        /// <summary>
        /// The size of a blank image, whose stream is only made when it is first asked for.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private int width;
        [Obfuscation(Exclude = true)]
        private int height;

        /// <summary>
        /// Initializes a new instance of the GeoImage class from a stream holding an encoded image.
        /// </summary>
        /// <param name="imageStream">The stream; it must stay open while the image is used.</param>
        public GeoImage(Stream imageStream)
        {
            this.imageStream = imageStream;
        }

        /// <summary>
        /// Initializes a new instance of the GeoImage class as a fully transparent image.
        /// </summary>
        /// <param name="width">The width in pixels.</param>
        /// <param name="height">The height in pixels.</param>
        public GeoImage(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Gets the width in pixels.
        /// </summary>
        public int GetWidth()
        {
            return GetSize().Width;
        }

        /// <summary>
        /// Gets the height in pixels.
        /// </summary>
        public int GetHeight()
        {
            return GetSize().Height;
        }

        /// <summary>
        /// Returns the encoded image, positioned at its start. A blank image is encoded as PNG
        /// once. Null for a closed or empty image.
        /// </summary>
        internal Stream GetImageStream()
        {
            if (imageStream == null)
            {
                if (width > 0 && height > 0)
                {
                    imageStream = new MemoryStream();
                    using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
                    {
                        bitmap.Save(imageStream, ImageFormat.Png);
                    }
                }
                else
                {
                    return null;
                }
            }

            imageStream.Seek(0, SeekOrigin.Begin);
            return imageStream;
        }

        /// <summary>
        /// Closes the stream. A blank image is made again if used afterwards; a stream image is
        /// empty.
        /// </summary>
        public void Close()
        {
            if (imageStream != null)
            {
                imageStream.Close();
                imageStream = null;
            }
        }

        /// <summary>
        /// Closes the stream.
        /// </summary>
        public void Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A blank image knows its size; otherwise only the header is decoded.
        /// </summary>
        private Size GetSize()
        {
            if (imageStream == null)
            {
                return new Size(width, height);
            }

            Stream stream = GetImageStream();
            Size size;
            using (Image image = Image.FromStream(stream, false, false))
            {
                size = image.Size;
            }
            stream.Seek(0, SeekOrigin.Begin);
            return size;
        }
    }
}
