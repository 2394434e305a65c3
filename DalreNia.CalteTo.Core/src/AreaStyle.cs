using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Draws polygons and multipolygons: the inside filled with FillSolidBrush, or with
    /// Advanced.FillCustomBrush when that is set, and the rings outlined with OutlinePen. When
    /// CustomAreaStyles has styles, they draw instead, in order. A new area style has a
    /// transparent brush and pen and draws nothing.
    /// </summary>
    [Serializable]
    public class AreaStyle : Style
    {
        [Obfuscation(Exclude = true)]
        private GeoSolidBrush fillSolidBrush;
        [Obfuscation(Exclude = true)]
        private GeoPen outlinePen;
        [Obfuscation(Exclude = true)]
        private AreaStyleAdvanced advanced;
        [Obfuscation(Exclude = true)]
        private PenBrushDrawingOrder penBrushDrawingOrder;
        [Obfuscation(Exclude = true)]
        private DrawingLevel drawingLevel;
        [Obfuscation(Exclude = true)]
        private float xOffsetInPixel;
        [Obfuscation(Exclude = true)]
        private float yOffsetInPixel;
        [Obfuscation(Exclude = true)]
        private Collection<AreaStyle> customAreaStyles;

        /// <summary>
        /// Initializes a new instance of the AreaStyle class that draws nothing.
        /// </summary>
        public AreaStyle()
            : this(new GeoPen(GeoColor.StandardColors.Transparent), new GeoSolidBrush(), PenBrushDrawingOrder.BrushFirst)
        { }

        /// <summary>
        /// Initializes a new instance of the AreaStyle class that fills and draws no outline.
        /// </summary>
        public AreaStyle(GeoSolidBrush fillSolidBrush)
            : this(new GeoPen(GeoColor.StandardColors.Transparent), fillSolidBrush, PenBrushDrawingOrder.BrushFirst)
        { }

        /// <summary>
        /// Initializes a new instance of the AreaStyle class that outlines and does not fill.
        /// </summary>
        public AreaStyle(GeoPen outlinePen)
            : this(outlinePen, new GeoSolidBrush(), PenBrushDrawingOrder.BrushFirst)
        { }

        /// <summary>
        /// Initializes a new instance of the AreaStyle class that fills, then outlines.
        /// </summary>
        public AreaStyle(GeoPen outlinePen, GeoSolidBrush fillSolidBrush)
            : this(outlinePen, fillSolidBrush, PenBrushDrawingOrder.BrushFirst)
        { }

        /// <summary>
        /// Initializes a new instance of the AreaStyle class.
        /// </summary>
        /// <param name="outlinePen">The pen of the outline.</param>
        /// <param name="fillSolidBrush">The brush of the inside.</param>
        /// <param name="penBrushDrawingOrder">Whether the fill or the outline is drawn first.</param>
        public AreaStyle(GeoPen outlinePen, GeoSolidBrush fillSolidBrush, PenBrushDrawingOrder penBrushDrawingOrder)
        {
            this.outlinePen = outlinePen;
            this.fillSolidBrush = fillSolidBrush;
            this.penBrushDrawingOrder = penBrushDrawingOrder;
            advanced = new AreaStyleAdvanced();
            drawingLevel = DrawingLevel.LevelOne;
            customAreaStyles = new Collection<AreaStyle>();
        }

        /// <summary>
        /// Gets or sets the solid brush of the inside.
        /// </summary>
        public GeoSolidBrush FillSolidBrush
        {
            get { return fillSolidBrush; }
            set { fillSolidBrush = value; }
        }

        /// <summary>
        /// Gets or sets the pen of the outline.
        /// </summary>
        public GeoPen OutlinePen
        {
            get { return outlinePen; }
            set { outlinePen = value; }
        }

        /// <summary>
        /// Gets the advanced settings: a custom brush (hatch, gradient, texture) that fills
        /// instead of FillSolidBrush.
        /// </summary>
        public AreaStyleAdvanced Advanced
        {
            get { return advanced; }
        }

        /// <summary>
        /// Gets or sets whether the fill or the outline is drawn first.
        /// </summary>
        public PenBrushDrawingOrder PenBrushDrawingOrder
        {
            get { return penBrushDrawingOrder; }
            set { penBrushDrawingOrder = value; }
        }

        /// <summary>
        /// Gets or sets the level the areas are drawn on; LevelOne unless set.
        /// </summary>
        public DrawingLevel DrawingLevel
        {
            get { return drawingLevel; }
            set { drawingLevel = value; }
        }

        /// <summary>
        /// Gets or sets how far right, in pixels, the areas are drawn from their place.
        /// </summary>
        public float XOffsetInPixel
        {
            get { return xOffsetInPixel; }
            set { xOffsetInPixel = value; }
        }

        /// <summary>
        /// Gets or sets how far down, in pixels, the areas are drawn from their place.
        /// </summary>
        public float YOffsetInPixel
        {
            get { return yOffsetInPixel; }
            set { yOffsetInPixel = value; }
        }

        /// <summary>
        /// Gets the area styles that draw instead of this one's own brush and pen.
        /// </summary>
        public Collection<AreaStyle> CustomAreaStyles
        {
            get { return customAreaStyles; }
        }

        /// <summary>
        /// Gets whether the style draws nothing: no visible fill, custom brush, outline or custom
        /// styles.
        /// </summary>
        public override bool IsDefault
        {
            get { return !IsVisible(fillSolidBrush) && advanced.FillCustomBrush == null && !IsVisible(outlinePen) && customAreaStyles.Count == 0; }
        }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            if (customAreaStyles.Count > 0)
            {
                foreach (AreaStyle customAreaStyle in customAreaStyles)
                {
                    customAreaStyle.Draw(features, canvas, labelsInThisLayer, labelsInAllLayers);
                }
                return;
            }

            GeoBrush fillBrush = GetFillBrush();
            foreach (Feature feature in features)
            {
                WellKnownType type = feature.GetWellKnownType();
                if (type == WellKnownType.Polygon || type == WellKnownType.Multipolygon)
                {
                    canvas.DrawArea(feature, outlinePen, fillBrush, drawingLevel, xOffsetInPixel, yOffsetInPixel, penBrushDrawingOrder);
                }
            }
        }

        /// <summary>
        /// Draws the rectangle filled and outlined with the style.
        /// </summary>
        protected override void DrawSampleCore(GeoCanvas canvas, DrawingRectangleF drawingExtent)
        {
            if (customAreaStyles.Count > 0)
            {
                foreach (AreaStyle customAreaStyle in customAreaStyles)
                {
                    customAreaStyle.DrawSample(canvas, drawingExtent);
                }
                return;
            }

            canvas.DrawArea(new Collection<ScreenPointF[]> { GetCorners(drawingExtent) }, outlinePen, GetFillBrush(), drawingLevel, 0, 0, penBrushDrawingOrder);
        }

        private GeoBrush GetFillBrush()
        {
            return advanced.FillCustomBrush != null ? advanced.FillCustomBrush : fillSolidBrush;
        }
    }
}
