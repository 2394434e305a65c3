// Stand-in WPF map control (stubs/WpfDesktopEdition): the world base map overlay, the picture of 001's
// WorldMapKitWmsRasterSource (its WorldMapKitLayer) for the map's extent and size. The service takes only
// requests signed with an account's private key, so without one the overlay draws nothing.
using DalreNia.CalteTo.Core;

namespace DalreNia.CalteTo.WpfDesktopEdition
{
    public class WorldMapKitWmsWpfOverlay : Overlay
    {
        private WorldMapKitWmsRasterSource rasterSource;

        public WorldMapKitWmsWpfOverlay()
            : this(null, null)
        {
        }

        public WorldMapKitWmsWpfOverlay(string clientId, string privateKey)
        {
            rasterSource = new WorldMapKitWmsRasterSource();
            rasterSource.ActiveLayerNames.Add("WorldMapKitLayer");
            rasterSource.ClientId = clientId;
            rasterSource.PrivateKey = privateKey;
        }

        public override void Draw(GeoCanvas canvas)
        {
            if (rasterSource.PrivateKey == null)
            {
                return;
            }
            if (!rasterSource.IsOpen)
            {
                rasterSource.Open();
            }

            RectangleShape extent = canvas.CurrentWorldExtent;
            PointShape center = extent.GetCenterPoint();
            GeoImage image = rasterSource.GetImage(extent, (int)canvas.Width, (int)canvas.Height);
            canvas.DrawWorldImageWithoutScaling(image, center.X, center.Y, DrawingLevel.LevelOne);
        }
    }
}
