// Stand-in WPF map control (stubs/WpfDesktopEdition): a picture shown at a place of the map, drawn by
// SimpleMarkerOverlay centered on its position at its size in pixels.
using System.Windows.Media;
using DalreNia.CalteTo.Core;

namespace DalreNia.CalteTo.WpfDesktopEdition
{
    public class Marker
    {
        private PointShape position;
        private ImageSource imageSource;
        private double width;
        private double height;

        public Marker(PointShape position)
        {
            this.position = position;
        }

        /// <summary>
        /// The place of the marker in the map's unit.
        /// </summary>
        public PointShape Position
        {
            get { return position; }
            set { position = value; }
        }

        public ImageSource ImageSource
        {
            get { return imageSource; }
            set { imageSource = value; }
        }

        public double Width
        {
            get { return width; }
            set { width = value; }
        }

        public double Height
        {
            get { return height; }
            set { height = value; }
        }
    }
}
