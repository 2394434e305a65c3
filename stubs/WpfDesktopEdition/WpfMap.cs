// Stand-in WPF map control (stubs/WpfDesktopEdition): shows its overlays drawn by 001's GdiPlusGeoCanvas into a
// bitmap of the control's size for CurrentExtent, and raises MapClick with the clicked world location. It has
// no panning or zooming of its own; the extent changes only through CurrentExtent and Refresh.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DalreNia.CalteTo.Core;

namespace DalreNia.CalteTo.WpfDesktopEdition
{
    public class WpfMap : UserControl
    {
        private GeographyUnit mapUnit = GeographyUnit.DecimalDegree;
        private RectangleShape currentExtent = new RectangleShape(-180, 90, 180, -90);
        private GeoCollection<Overlay> overlays = new GeoCollection<Overlay>();
        private System.Windows.Controls.Image image = new System.Windows.Controls.Image();
        private GdiPlusGeoCanvas lastCanvas;

        /// <summary>
        /// Occurs when the map is clicked with the left button.
        /// </summary>
        public event EventHandler<MapClickWpfMapEventArgs> MapClick;

        public WpfMap()
        {
            image.Stretch = System.Windows.Media.Stretch.None;
            image.HorizontalAlignment = HorizontalAlignment.Left;
            image.VerticalAlignment = VerticalAlignment.Top;
            Content = image;
            // A transparent background lets the whole control take the clicks.
            Background = System.Windows.Media.Brushes.Transparent;
            SizeChanged += (sender, e) => Refresh();
            MouseLeftButtonUp += WpfMap_MouseLeftButtonUp;
        }

        public GeographyUnit MapUnit
        {
            get { return mapUnit; }
            set { mapUnit = value; }
        }

        /// <summary>
        /// The world extent to show; drawn widened to the control's width to height ratio.
        /// </summary>
        public RectangleShape CurrentExtent
        {
            get { return currentExtent; }
            set { currentExtent = value; }
        }

        /// <summary>
        /// The overlays, drawn in order, reached by index or by the key they were added with.
        /// </summary>
        public GeoCollection<Overlay> Overlays
        {
            get { return overlays; }
        }

        /// <summary>
        /// Draws every overlay again for CurrentExtent at the control's size.
        /// </summary>
        public void Refresh()
        {
            int width = (int)ActualWidth;
            int height = (int)ActualHeight;
            if (width < 1 || height < 1)
            {
                return;
            }

            using (Bitmap bitmap = new Bitmap(width, height))
            {
                // At 96 dpi one pixel of the picture is one unit of WPF's layout, so clicks match it.
                bitmap.SetResolution(96, 96);
                GdiPlusGeoCanvas canvas = new GdiPlusGeoCanvas();
                canvas.BeginDrawing(bitmap, currentExtent, mapUnit);
                foreach (Overlay overlay in overlays)
                {
                    overlay.Draw(canvas);
                }
                canvas.EndDrawing();
                // The canvas keeps the drawn extent and size, which turn clicks into world points.
                lastCanvas = canvas;

                MemoryStream stream = new MemoryStream();
                bitmap.Save(stream, ImageFormat.Png);
                stream.Seek(0, SeekOrigin.Begin);
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = stream;
                bitmapImage.EndInit();
                image.Source = bitmapImage;
            }
        }

        private void WpfMap_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EventHandler<MapClickWpfMapEventArgs> handler = MapClick;
            if (handler == null || lastCanvas == null)
            {
                return;
            }

            System.Windows.Point screenPoint = e.GetPosition(this);
            handler(this, new MapClickWpfMapEventArgs(lastCanvas.ToWorldCoordinate((float)screenPoint.X, (float)screenPoint.Y)));
        }
    }
}
