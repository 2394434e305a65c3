// Stand-in map server (stubs/MapServer): the plain pictures it answers with (a filled box with its
// outline and the numbers of its box; no map art), their encoding, and the tile arithmetic they use.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;

namespace DalreNia.Stubs
{
    internal static class Pictures
    {
        /// <summary>Half the side of the spherical mercator square, in meters.</summary>
        public const double MercatorHalf = 20037508.342789244;

        public static readonly Color Outline = Color.FromArgb(64, 64, 64);

        /// <summary>
        /// libgdiplus draws text through pango/cairo, which crash when two threads draw text at once; the server
        /// answers requests on several threads, so its text is drawn one picture at a time.
        /// </summary>
        private static readonly object TextLock = new object();

        /// <summary>A box of the given size filled with one colour, outlined, with the given lines of text in its middle.</summary>
        public static Bitmap Box(int width, int height, Color fill, params string[] lines)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(fill);
                using (Pen pen = new Pen(Outline, 1))
                {
                    graphics.DrawRectangle(pen, 0, 0, width - 1, height - 1);
                }

                try
                {
                    // Text is only a help to a reader: without fonts on the machine the box stays plain.
                    lock (TextLock)
                    using (Font font = new Font(FontFamily.GenericSansSerif, 9f, GraphicsUnit.Pixel))
                    using (Brush brush = new SolidBrush(Outline))
                    {
                        float lineHeight = font.GetHeight(graphics) + 1;
                        float top = (height - lineHeight * lines.Length) / 2f;
                        StringFormat format = new StringFormat { Alignment = StringAlignment.Center };
                        for (int i = 0; i < lines.Length; i++)
                        {
                            graphics.DrawString(lines[i], font, brush, new RectangleF(0, top + i * lineHeight, width, lineHeight), format);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return bitmap;
        }

        /// <summary>One of two tones, alternating like a chessboard so that neighbouring tiles differ.</summary>
        public static Color Tone(Color baseColor, long column, long row)
        {
            if (((column + row) & 1) == 0)
            {
                return baseColor;
            }
            return Color.FromArgb(baseColor.R * 7 / 8, baseColor.G * 7 / 8, baseColor.B * 7 / 8);
        }

        /// <summary>Encodes a picture in the format a request names (a MIME type or a short name such as "jpg-baseline" or "png8").</summary>
        public static MapResponse Encode(Bitmap bitmap, string format)
        {
            string name = (format ?? string.Empty).ToLowerInvariant();
            ImageFormat imageFormat = ImageFormat.Png;
            string contentType = "image/png";
            if (name.Contains("jpg") || name.Contains("jpeg"))
            {
                imageFormat = ImageFormat.Jpeg;
                contentType = "image/jpeg";
            }
            else if (name.Contains("gif"))
            {
                imageFormat = ImageFormat.Gif;
                contentType = "image/gif";
            }

            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, imageFormat);
                return new MapResponse { ContentType = contentType, Body = stream.ToArray() };
            }
        }

        /// <summary>The box of an OpenStreetMap/Bing tile in spherical mercator meters: minX, minY, maxX, maxY.</summary>
        public static double[] MercatorTileBox(int zoom, long column, long row)
        {
            double size = 2 * MercatorHalf / Math.Pow(2, zoom);
            return new[] { -MercatorHalf + column * size, MercatorHalf - (row + 1) * size, -MercatorHalf + (column + 1) * size, MercatorHalf - row * size };
        }

        public static double MercatorX(double longitude)
        {
            return longitude * MercatorHalf / 180.0;
        }

        public static double MercatorY(double latitude)
        {
            return Math.Log(Math.Tan((90.0 + latitude) * Math.PI / 360.0)) * MercatorHalf / Math.PI;
        }

        public static double Longitude(double x)
        {
            return x * 180.0 / MercatorHalf;
        }

        public static double Latitude(double y)
        {
            return Math.Atan(Math.Exp(y * Math.PI / MercatorHalf)) * 360.0 / Math.PI - 90.0;
        }

        public static string Number(double value)
        {
            return value.ToString("0.######", CultureInfo.InvariantCulture);
        }

        /// <summary>The lines that name a box: "x minX .. maxX" and "y minY .. maxY".</summary>
        public static string[] BoxLines(double[] box)
        {
            return new[] { "x " + Number(box[0]) + " .. " + Number(box[2]), "y " + Number(box[1]) + " .. " + Number(box[3]) };
        }

        /// <summary>
        /// Saves an 8-bit indexed picture as GIF with palette index 0 transparent. GDI+ on Mono writes no
        /// transparency, so a Graphic Control Extension is put in before the first image descriptor.
        /// </summary>
        public static byte[] TransparentGif(Bitmap indexed)
        {
            byte[] gif;
            using (MemoryStream stream = new MemoryStream())
            {
                indexed.Save(stream, ImageFormat.Gif);
                gif = stream.ToArray();
            }

            int position = 13 + ((gif[10] & 0x80) != 0 ? 3 * (2 << (gif[10] & 7)) : 0);
            while (position < gif.Length && gif[position] == 0x21)
            {
                if (gif[position + 1] == 0xF9)
                {
                    // The encoder wrote its own control block: mark index 0 transparent in it.
                    gif[position + 3] |= 1;
                    gif[position + 6] = 0;
                    return gif;
                }
                position += 2;
                while (gif[position] != 0)
                {
                    position += gif[position] + 1;
                }
                position++;
            }

            byte[] control = { 0x21, 0xF9, 4, 1, 0, 0, 0, 0 };
            byte[] result = new byte[gif.Length + control.Length];
            Array.Copy(gif, result, position);
            Array.Copy(control, 0, result, position, control.Length);
            Array.Copy(gif, position, result, position + control.Length, gif.Length - position);
            return result;
        }
    }
}
