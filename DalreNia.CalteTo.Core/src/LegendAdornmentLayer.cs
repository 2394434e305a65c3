using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A legend drawn over the map: a box of Width by Height pixels at the adornment's location,
    /// filled by BackgroundMask, with the title at its top, the legend items one below the other
    /// and the footer at its bottom. Items that would run into the footer or past the box are not
    /// drawn.
    /// </summary>
    [Serializable]
    public class LegendAdornmentLayer : AdornmentLayer
    {
        [Obfuscation(Exclude = true)]
        private GeoCollection<LegendItem> legendItems;
        [Obfuscation(Exclude = true)]
        private LegendItem title;
        [Obfuscation(Exclude = true)]
        private LegendItem footer;

        /// <summary>
        /// A box 160 by 200, filled light grey with a black outline of width 1, with no title,
        /// footer or items.
        /// </summary>
        public LegendAdornmentLayer()
        {
            legendItems = new GeoCollection<LegendItem>();
            Width = 160;
            Height = 200;
            BackgroundMask = AreaStyles.CreateSimpleAreaStyle(new GeoColor(255, 230, 230, 230), GeoColor.SimpleColors.Black, 1);
        }

        /// <summary>
        /// Gets the items of the legend, drawn from top to bottom in their order.
        /// </summary>
        public GeoCollection<LegendItem> LegendItems
        {
            get { return legendItems; }
        }

        /// <summary>
        /// Gets or sets the item drawn at the top of the legend.
        /// </summary>
        public LegendItem Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// Gets or sets the item drawn at the bottom of the legend.
        /// </summary>
        public LegendItem Footer
        {
            get { return footer; }
            set { footer = value; }
        }

        /// <summary>
        /// Draws the box, the title, the items that fit and the footer, at one canvas pixel per
        /// item unit.
        /// </summary>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");
            Validators.CheckGeoCanvasIsInDrawing(canvas.IsDrawing);

            ScreenPointF location = GetDrawingLocation(canvas, Width, Height);
            if (BackgroundMask != null)
            {
                BackgroundMask.DrawSample(canvas, new DrawingRectangleF(location.X + Width / 2, location.Y + Height / 2, Width, Height));
            }

            float top = 0;
            if (title != null)
            {
                DrawItem(title, canvas, labelsInAllLayers, location, top);
                top = GetSpace(title);
            }

            float bottom = Height;
            if (footer != null)
            {
                bottom = Height - GetSpace(footer);
                DrawItem(footer, canvas, labelsInAllLayers, location, bottom);
            }

            foreach (LegendItem legendItem in legendItems)
            {
                if (top + GetSpace(legendItem) > bottom)
                {
                    break;
                }
                DrawItem(legendItem, canvas, labelsInAllLayers, location, top);
                top += GetSpace(legendItem);
            }
        }

        private static float GetSpace(LegendItem legendItem)
        {
            return legendItem.TopPadding + legendItem.Height + legendItem.BottomPadding;
        }

        private static void DrawItem(LegendItem legendItem, GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers, ScreenPointF location, float top)
        {
            LegendDrawingParameters parameters = new LegendDrawingParameters();
            parameters.XOffset = location.X;
            parameters.YOffset = location.Y + top;
            legendItem.Ratio = 1;
            legendItem.Draw(canvas, labelsInAllLayers, parameters);
        }
    }
}
