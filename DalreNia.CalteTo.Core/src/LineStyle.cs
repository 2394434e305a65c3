using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Draws lines and multilines with up to three pens laid over each other: the outer pen (a
    /// road's casing) on LevelOne, the inner pen (its fill) on LevelTwo and the center pen (a
    /// centerline) on LevelThree. Because the levels stack, the casings of all lines lie under
    /// the fills of all lines, so crossing roads join. A pen left transparent draws nothing.
    /// </summary>
    [Serializable]
    public class LineStyle : Style
    {
        [Obfuscation(Exclude = true)]
        private GeoPen outerPen;
        [Obfuscation(Exclude = true)]
        private GeoPen innerPen;
        [Obfuscation(Exclude = true)]
        private GeoPen centerPen;
        [Obfuscation(Exclude = true)]
        private DrawingLevel outerPenDrawingLevel;
        [Obfuscation(Exclude = true)]
        private DrawingLevel innerPenDrawingLevel;
        [Obfuscation(Exclude = true)]
        private DrawingLevel centerPenDrawingLevel;
        [Obfuscation(Exclude = true)]
        private float xOffsetInPixel;
        [Obfuscation(Exclude = true)]
        private float yOffsetInPixel;

        /// <summary>
        /// Initializes a new instance of the LineStyle class that draws nothing.
        /// </summary>
        public LineStyle()
            : this(new GeoPen(GeoColor.StandardColors.Transparent), new GeoPen(GeoColor.StandardColors.Transparent), new GeoPen(GeoColor.StandardColors.Transparent))
        { }

        /// <summary>
        /// Initializes a new instance of the LineStyle class with one pen.
        /// </summary>
        public LineStyle(GeoPen outerPen)
            : this(outerPen, new GeoPen(GeoColor.StandardColors.Transparent), new GeoPen(GeoColor.StandardColors.Transparent))
        { }

        /// <summary>
        /// Initializes a new instance of the LineStyle class with a casing and a fill.
        /// </summary>
        public LineStyle(GeoPen outerPen, GeoPen innerPen)
            : this(outerPen, innerPen, new GeoPen(GeoColor.StandardColors.Transparent))
        { }

        /// <summary>
        /// Initializes a new instance of the LineStyle class.
        /// </summary>
        /// <param name="outerPen">The pen drawn first, usually the widest.</param>
        /// <param name="innerPen">The pen drawn over the outer pen.</param>
        /// <param name="centerPen">The pen drawn over both.</param>
        public LineStyle(GeoPen outerPen, GeoPen innerPen, GeoPen centerPen)
        {
            this.outerPen = outerPen;
            this.innerPen = innerPen;
            this.centerPen = centerPen;
            outerPenDrawingLevel = DrawingLevel.LevelOne;
            innerPenDrawingLevel = DrawingLevel.LevelTwo;
            centerPenDrawingLevel = DrawingLevel.LevelThree;
        }

        /// <summary>
        /// Gets or sets the pen drawn first.
        /// </summary>
        public GeoPen OuterPen
        {
            get { return outerPen; }
            set { outerPen = value; }
        }

        /// <summary>
        /// Gets or sets the pen drawn over the outer pen.
        /// </summary>
        public GeoPen InnerPen
        {
            get { return innerPen; }
            set { innerPen = value; }
        }

        /// <summary>
        /// Gets or sets the pen drawn over the other two.
        /// </summary>
        public GeoPen CenterPen
        {
            get { return centerPen; }
            set { centerPen = value; }
        }

        /// <summary>
        /// Gets or sets the level of the outer pen; LevelOne unless set.
        /// </summary>
        public DrawingLevel OuterPenDrawingLevel
        {
            get { return outerPenDrawingLevel; }
            set { outerPenDrawingLevel = value; }
        }

        /// <summary>
        /// Gets or sets the level of the inner pen; LevelTwo unless set.
        /// </summary>
        public DrawingLevel InnerPenDrawingLevel
        {
            get { return innerPenDrawingLevel; }
            set { innerPenDrawingLevel = value; }
        }

        /// <summary>
        /// Gets or sets the level of the center pen; LevelThree unless set.
        /// </summary>
        public DrawingLevel CenterPenDrawingLevel
        {
            get { return centerPenDrawingLevel; }
            set { centerPenDrawingLevel = value; }
        }

        /// <summary>
        /// Gets or sets how far right, in pixels, the lines are drawn from their place.
        /// </summary>
        public float XOffsetInPixel
        {
            get { return xOffsetInPixel; }
            set { xOffsetInPixel = value; }
        }

        /// <summary>
        /// Gets or sets how far down, in pixels, the lines are drawn from their place.
        /// </summary>
        public float YOffsetInPixel
        {
            get { return yOffsetInPixel; }
            set { yOffsetInPixel = value; }
        }

        /// <summary>
        /// Gets whether none of the three pens draws anything.
        /// </summary>
        public override bool IsDefault
        {
            get { return !IsVisible(outerPen) && !IsVisible(innerPen) && !IsVisible(centerPen); }
        }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            foreach (Feature feature in features)
            {
                WellKnownType type = feature.GetWellKnownType();
                if (type != WellKnownType.Line && type != WellKnownType.Multiline)
                {
                    continue;
                }

                LineBaseShape shape = (LineBaseShape)feature.GetShape();
                canvas.DrawLine(shape, outerPen, outerPenDrawingLevel, xOffsetInPixel, yOffsetInPixel);
                canvas.DrawLine(shape, innerPen, innerPenDrawingLevel, xOffsetInPixel, yOffsetInPixel);
                canvas.DrawLine(shape, centerPen, centerPenDrawingLevel, xOffsetInPixel, yOffsetInPixel);
            }
        }

        /// <summary>
        /// Draws a line across the middle of the rectangle with the three pens.
        /// </summary>
        protected override void DrawSampleCore(GeoCanvas canvas, DrawingRectangleF drawingExtent)
        {
            ScreenPointF[] line = { new ScreenPointF(drawingExtent.CenterX - drawingExtent.Width / 2, drawingExtent.CenterY), new ScreenPointF(drawingExtent.CenterX + drawingExtent.Width / 2, drawingExtent.CenterY) };
            canvas.DrawLine(line, outerPen, outerPenDrawingLevel);
            canvas.DrawLine(line, innerPen, innerPenDrawingLevel);
            canvas.DrawLine(line, centerPen, centerPenDrawingLevel);
        }
    }
}
