// Stand-in web map control: an overlay of the map, its layers keyed by name, drawn in their order.
using System.Collections.ObjectModel;
using DalreNia.CalteTo.Core;

namespace DalreNia.CalteTo.WebEdition
{
    public class LayerOverlay
    {
        private readonly string name;
        private readonly GeoCollection<Layer> layers = new GeoCollection<Layer>();
        private bool isBaseOverlay = true;
        private bool redrawRequested = true;

        public LayerOverlay(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>Base overlays are drawn under the others.</summary>
        public bool IsBaseOverlay
        {
            get { return isBaseOverlay; }
            set { isBaseOverlay = value; }
        }

        public GeoCollection<Layer> Layers
        {
            get { return layers; }
        }

        /// <summary>
        /// Has the map draw its image again at its next rendering, showing what changed in the layers;
        /// until then the map shows the image it kept. A new overlay is drawn at its first rendering.
        /// </summary>
        public void Redraw()
        {
            redrawRequested = true;
        }

        internal bool RedrawRequested
        {
            get { return redrawRequested; }
        }

        internal void Draw(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            foreach (Layer layer in layers)
            {
                layer.Open();
                layer.Draw(canvas, labelsInAllLayers);
            }
            redrawRequested = false;
        }
    }
}
