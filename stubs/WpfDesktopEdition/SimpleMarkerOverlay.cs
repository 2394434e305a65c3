// Stand-in WPF map control (stubs/WpfDesktopEdition): an overlay of markers, each drawn as its picture
// through 001's canvas.
using System.IO;
using System.Windows.Media.Imaging;
using DalreNia.CalteTo.Core;

namespace DalreNia.CalteTo.WpfDesktopEdition
{
    public class SimpleMarkerOverlay : Overlay
    {
        private MarkerCollection markers = new MarkerCollection();

        public MarkerCollection Markers
        {
            get { return markers; }
        }

        public override void Draw(GeoCanvas canvas)
        {
            foreach (Marker marker in markers)
            {
                BitmapSource bitmapSource = marker.ImageSource as BitmapSource;
                if (bitmapSource == null || marker.Position == null)
                {
                    continue;
                }

                // The WPF picture goes to the canvas as PNG, at the marker's size in pixels.
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                MemoryStream stream = new MemoryStream();
                encoder.Save(stream);
                stream.Seek(0, SeekOrigin.Begin);
                float width = marker.Width > 0 ? (float)marker.Width : bitmapSource.PixelWidth;
                float height = marker.Height > 0 ? (float)marker.Height : bitmapSource.PixelHeight;
                canvas.DrawWorldImage(new GeoImage(stream), marker.Position.X, marker.Position.Y, width, height, DrawingLevel.LevelOne);
            }
        }
    }
}
