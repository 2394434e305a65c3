// Stand-in WPF map control (stubs/WpfDesktopEdition): the world base map overlay.
using DalreNia.CalteTo.Core;

namespace DalreNia.CalteTo.WpfDesktopEdition
{
    public class WorldMapKitWmsWpfOverlay : Overlay
    {
        public override void Draw(GeoCanvas canvas)
        {
        }
    }
}
