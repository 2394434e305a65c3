// Stand-in web map control: shows the map as an <img> whose src is the PNG (a data: URI) that it draws
// of its overlays' layers for the current extent through 001's GdiPlusGeoCanvas. The map and the
// image it drew are kept in the session, so postbacks show the same map until it changes.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using DalreNia.CalteTo.Core;

namespace DalreNia.CalteTo.WebEdition
{
    public class Map : WebControl
    {
        private MapState state = new MapState();

        public Map()
            : base(HtmlTextWriterTag.Img)
        {
            Width = Unit.Pixel(512);
            Height = Unit.Pixel(512);
        }

        public GeographyUnit MapUnit
        {
            get { return state.MapUnit; }
            set { state.MapUnit = value; state.Image = null; }
        }

        /// <summary>The layer drawn under all overlays; its BackgroundBrush fills the map.</summary>
        public BackgroundLayer MapBackground
        {
            get { return state.MapBackground; }
        }

        public GeoCollection<LayerOverlay> CustomOverlays
        {
            get { return state.CustomOverlays; }
        }

        /// <summary>The world extent shown, widened on one axis to the map's width to height ratio.</summary>
        public RectangleShape CurrentExtent
        {
            get { return state.CurrentExtent; }
            set { state.CurrentExtent = value; state.Image = null; }
        }

        /// <summary>A postback takes the map of the page's earlier requests from the session; a first request starts a new one.</summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            string key = typeof(Map).FullName + ":" + Page.AppRelativeVirtualPath + ":" + UniqueID;
            if (Page.IsPostBack && Page.Session[key] is MapState)
            {
                state = (MapState)Page.Session[key];
            }
            else
            {
                Page.Session[key] = state;
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Src, "data:image/png;base64," + Convert.ToBase64String(GetImage()));
            writer.AddAttribute(HtmlTextWriterAttribute.Alt, "map");
        }

        /// <summary>The PNG kept from the last drawing, drawn again when the size, extent or unit changed or an overlay asked for it.</summary>
        private byte[] GetImage()
        {
            int width = (int)Width.Value;
            int height = (int)Height.Value;
            if (state.Image == null || state.ImageSize != new Size(width, height) || CustomOverlays.Any(o => o.RedrawRequested))
            {
                using (Bitmap bitmap = new Bitmap(width, height))
                {
                    GdiPlusGeoCanvas canvas = new GdiPlusGeoCanvas();
                    canvas.BeginDrawing(bitmap, CurrentExtent, MapUnit);
                    Collection<SimpleCandidate> labels = new Collection<SimpleCandidate>();
                    MapBackground.Open();
                    MapBackground.Draw(canvas, labels);
                    foreach (LayerOverlay overlay in CustomOverlays.OrderBy(o => !o.IsBaseOverlay))
                    {
                        overlay.Draw(canvas, labels);
                    }
                    canvas.EndDrawing();
                    using (MemoryStream stream = new MemoryStream())
                    {
                        bitmap.Save(stream, ImageFormat.Png);
                        state.Image = stream.ToArray();
                        state.ImageSize = bitmap.Size;
                    }
                }
            }
            return state.Image;
        }

        private class MapState
        {
            public GeographyUnit MapUnit;
            public BackgroundLayer MapBackground = new BackgroundLayer();
            public GeoCollection<LayerOverlay> CustomOverlays = new GeoCollection<LayerOverlay>();
            public RectangleShape CurrentExtent;
            public byte[] Image;
            public Size ImageSize;
        }
    }
}
