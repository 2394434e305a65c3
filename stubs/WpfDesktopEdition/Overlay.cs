// Stand-in WPF map control (stubs/WpfDesktopEdition): what WpfMap draws, one overlay above the other in the
// order of WpfMap.Overlays.
using DalreNia.CalteTo.Core;

namespace DalreNia.CalteTo.WpfDesktopEdition
{
    public abstract class Overlay
    {
        /// <summary>
        /// Draws the overlay onto the canvas, which WpfMap has begun drawing for its current extent.
        /// </summary>
        public abstract void Draw(GeoCanvas canvas);
    }
}
