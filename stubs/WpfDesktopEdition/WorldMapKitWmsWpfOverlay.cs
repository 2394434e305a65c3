// Stand-in WPF map control (stubs/WpfDesktopEdition): the world base map overlay. It draws nothing while 001's
// WorldMapKitWmsRasterSource is not in the build.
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
